namespace Client.Game
{
    /// <summary>
    /// Player-like names for bots: a word pair and a number, all picked from the seed, so the
    /// same seed gives the same name on every client.
    /// </summary>
    internal static class RandomUserGenerator
    {
        private static readonly string[] FirstWords =
        {
            "Silent", "Crazy", "Lucky", "Dark", "Swift", "Iron", "Red", "Wild", "Lone", "Brave",
            "Sneaky", "Angry", "Frozen", "Golden", "Rusty", "Shadow"
        };

        private static readonly string[] SecondWords =
        {
            "Wolf", "Fox", "Hunter", "Raven", "Tiger", "Sniper", "Ghost", "Bear", "Viper", "Hawk",
            "Rider", "Ranger", "Bandit", "Shark", "Falcon", "Scout"
        };

        internal static string GenerateRandomUserName(ulong seed)
        {
            RNGState state = default(RNGState);
            RandomXoroshiro.Seed(ref state, seed);
            string first = FirstWords[RandomXoroshiro.NextInt(ref state, FirstWords.Length)];
            string second = SecondWords[RandomXoroshiro.NextInt(ref state, SecondWords.Length)];
            int number = RandomXoroshiro.NextInt(ref state, 100);
            return number < 50 ? first + second + number : first + second;
        }
    }
}
