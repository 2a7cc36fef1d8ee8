// Stand-in for GameSparks.Core.GSData (GameSparks SDK): a JSON-like object of named values, as
// requests carry and responses return them.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameSparks.Core
{
    public class GSData
    {
        private readonly Dictionary<string, object> data;

        public GSData(IDictionary<string, object> values)
        {
            data = new Dictionary<string, object>(values);
        }

        public IDictionary<string, object> BaseData => data;

        public string GetString(string name) => data.TryGetValue(name, out var value) ? value?.ToString() : null;

        public long? GetLong(string name) => data.TryGetValue(name, out var value) && value != null ? System.Convert.ToInt64(value) : (long?)null;

        public int? GetInt(string name) => data.TryGetValue(name, out var value) && value != null ? System.Convert.ToInt32(value) : (int?)null;

        public GSData GetGSData(string name) => data.TryGetValue(name, out var value) ? value as GSData : null;

        public string JSON => JsonConvert.SerializeObject(ToPlain(this));

        private static object ToPlain(object value)
        {
            if (value is GSData gsData)
            {
                var plain = new Dictionary<string, object>();
                foreach (var pair in gsData.data)
                    plain[pair.Key] = ToPlain(pair.Value);
                return plain;
            }
            return value;
        }
    }
}
