// Part of the devtodev stand-in: one call made to DevToDev.Analytics, kept for reading back.
using System.Collections.Generic;

namespace DevToDev
{
    public class LoggedEvent
    {
        public LoggedEvent(string kind, string name, IDictionary<string, object> values)
        {
            Kind = kind;
            Name = name;
            Values = values;
        }

        /// <summary>The Analytics method that was called, e.g. "CustomEvent" or "LevelUp".</summary>
        public string Kind { get; }

        /// <summary>The custom event name or the progression location; null for the other kinds.</summary>
        public string Name { get; }

        /// <summary>The arguments, by parameter name (a custom event's own parameters for CustomEvent).</summary>
        public IDictionary<string, object> Values { get; }

        public override string ToString()
        {
            return Kind + (Name == null ? "" : " " + Name) + " " + Describe(new Dictionary<string, object>(Values));
        }

        private static string Describe(System.Collections.IDictionary values)
        {
            var parts = new List<string>();
            foreach (System.Collections.DictionaryEntry pair in values)
            {
                var nested = pair.Value as System.Collections.IDictionary;
                parts.Add(pair.Key + "=" + (nested != null ? "{" + Describe(nested) + "}" : pair.Value));
            }
            return string.Join(", ", parts);
        }
    }
}
