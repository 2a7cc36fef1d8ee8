/*
 * Carries a progression result (success flag, difficulty and earned reward counts) through fluent
 * setters and plain getters, and renders it as text.
 */
using System.Collections.Generic;

namespace Client.Analytics
{
	/// <summary>
	/// Being a struct, each setter changes the variable it is called on and returns a copy, so a
	/// chain must start from a variable or keep the returned value.
	/// </summary>
	public struct ProgressionEventParams
	{
		private bool successfulCompletion;
		private Dictionary<string, int> earnedRewards;
		private int difficulty;

		public ProgressionEventParams SetEarned(Dictionary<string, int> rewards)
		{
			earnedRewards = rewards;
			return this;
		}

		public ProgressionEventParams SetSuccessfulCompletion(bool successful)
		{
			successfulCompletion = successful;
			return this;
		}

		public ProgressionEventParams SetDifficulty(int difficulty)
		{
			this.difficulty = difficulty;
			return this;
		}

		public bool GetSucessfulCompletion()
		{
			return successfulCompletion;
		}

		public Dictionary<string, int> GetEarnedRewards()
		{
			// Returns a fresh empty dictionary when no rewards were set, so callers never get
			// null.
			if (earnedRewards == null)
				return new Dictionary<string, int>();

			return earnedRewards;
		}

		public int GetDifficulty()
		{
			return difficulty;
		}

		public override string ToString()
		{
			var msg = string.Format("Successful completion: {0}\n" +
			                         "Difficulty: {1}\n" +
			                         "Earned rewards:\n",
				successfulCompletion.ToString(),
				difficulty.ToString());

			if (earnedRewards != null)
			{
				foreach (var reward in earnedRewards)
				{
					msg = string.Format("{0} {1}: {2}\n", msg, reward.Key, reward.Value.ToString());
				}
			}

			return msg;
		}
	}
}
