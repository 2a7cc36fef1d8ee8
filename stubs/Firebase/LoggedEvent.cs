// Part of the Firebase Analytics stand-in: one event as FirebaseAnalytics.LogEvent was given it.
using System.Collections.Generic;

namespace Firebase.Analytics
{
    public class LoggedEvent
    {
        public LoggedEvent(string name, IList<Parameter> parameters)
        {
            Name = name;
            Parameters = parameters;
        }

        public string Name { get; }
        public IList<Parameter> Parameters { get; }
    }
}
