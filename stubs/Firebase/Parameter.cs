// Stand-in for Firebase.Analytics.Parameter (Firebase SDK): a named event parameter holding a
// string, long or double value.
namespace Firebase.Analytics
{
    public class Parameter
    {
        public Parameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public Parameter(string name, long value)
        {
            Name = name;
            Value = value;
        }

        public Parameter(string name, double value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        /// <summary>A string, long or double.</summary>
        public object Value { get; }

        public override string ToString()
        {
            return Name + "=" + Value;
        }
    }
}
