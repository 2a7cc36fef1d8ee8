// Stand-in for the devtodev SDK's active user (DevToDev.Analytics.ActiveUser): keeps the user data
// it is given; Increment adds to the numbers kept.
using System;
using System.Collections.Generic;

namespace DevToDev
{
    public class ActiveUser
    {
        private readonly object sync = new object();
        private readonly Dictionary<string, object> data = new Dictionary<string, object>();

        public void SetUserData(Dictionary<string, object> values)
        {
            lock (sync)
            {
                foreach (var pair in values)
                    data[pair.Key] = pair.Value;
            }
            Console.WriteLine("[devtodev] SetUserData " + Describe(values));
        }

        /// <summary>
        /// Adds each value to the one kept under its key (a missing key counts as 0). Whole numbers
        /// add up as long, others as double.
        /// </summary>
        public void Increment(Dictionary<string, object> values)
        {
            lock (sync)
            {
                foreach (var pair in values)
                {
                    object current;
                    data.TryGetValue(pair.Key, out current);
                    data[pair.Key] = Add(current ?? 0L, pair.Value);
                }
            }
            Console.WriteLine("[devtodev] Increment " + Describe(values));
        }

        internal void Clear()
        {
            lock (sync)
                data.Clear();
        }

        private static object Add(object a, object b)
        {
            if (IsWhole(a) && IsWhole(b))
                return Convert.ToInt64(a) + Convert.ToInt64(b);
            return Convert.ToDouble(a) + Convert.ToDouble(b);
        }

        private static bool IsWhole(object value)
        {
            return value is int || value is long || value is short || value is byte
                || value is uint || value is ushort || value is sbyte;
        }

        private static string Describe(Dictionary<string, object> values)
        {
            var parts = new List<string>();
            foreach (var pair in values)
                parts.Add(pair.Key + "=" + pair.Value);
            return string.Join(", ", parts);
        }
    }
}
