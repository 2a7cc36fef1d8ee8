// Stand-in for DevToDev.LocationEventParams (devtodev SDK): the details of a progression event.
using System.Collections.Generic;

namespace DevToDev
{
    public class LocationEventParams
    {
        public int Difficulty { get; private set; }
        public IDictionary<string, int> Earned { get; private set; }
        public bool SuccessfulCompletion { get; private set; }

        public void SetDifficulty(int difficulty)
        {
            Difficulty = difficulty;
        }

        public void SetEarned(Dictionary<string, int> earned)
        {
            Earned = earned == null ? null : new Dictionary<string, int>(earned);
        }

        public void SetSuccessfulCompletion(bool successful)
        {
            SuccessfulCompletion = successful;
        }
    }
}
