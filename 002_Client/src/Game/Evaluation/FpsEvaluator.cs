using System.Collections.Generic;

namespace Client.Game.Evaluation
{
    /// <summary>
    /// Counts frames per whole second of unscaled time and averages the last seconds counted,
    /// for the match analytics.
    /// </summary>
    internal class FpsEvaluator
    {
        private readonly int windowSeconds;
        private readonly Queue<int> secondCounts = new Queue<int>();
        private float secondStart = -1f;
        private int frames;

        internal FpsEvaluator(int windowSeconds)
        {
            this.windowSeconds = windowSeconds;
        }

        /// <summary>
        /// The average frames per second over the last full seconds (at most the window), or 0
        /// before the first second ends.
        /// </summary>
        internal float Average
        {
            get
            {
                if (secondCounts.Count == 0)
                {
                    return 0f;
                }

                int sum = 0;
                foreach (int count in secondCounts)
                {
                    sum += count;
                }

                return (float)sum / secondCounts.Count;
            }
        }

        /// <summary>
        /// Counts one frame at the given time (seconds).
        /// </summary>
        internal void Frame(float time)
        {
            if (secondStart < 0f)
            {
                secondStart = time;
            }

            while (time - secondStart >= 1f)
            {
                secondCounts.Enqueue(frames);
                if (secondCounts.Count > windowSeconds)
                {
                    secondCounts.Dequeue();
                }

                frames = 0;
                secondStart += 1f;
            }

            frames++;
        }
    }
}
