// Stand-in for DevToDev.CustomEventParams (devtodev SDK): the named values of a custom event.
using System.Collections.Generic;

namespace DevToDev
{
    public class CustomEventParams
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>The values added so far, by name.</summary>
        public IDictionary<string, object> Values
        {
            get { return values; }
        }

        public void AddParam(string name, int value)
        {
            values[name] = value;
        }

        public void AddParam(string name, long value)
        {
            values[name] = value;
        }

        public void AddParam(string name, float value)
        {
            values[name] = value;
        }

        public void AddParam(string name, double value)
        {
            values[name] = value;
        }

        public void AddParam(string name, string value)
        {
            values[name] = value;
        }
    }
}
