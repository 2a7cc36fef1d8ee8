/*
 * Builds a named analytics event with a key-to-object parameter map; the self-referencing generic
 * lets AddParam return the derived type so calls chain, and the concrete AnalyticsData formats the
 * event as text.
 */
using System.Collections.Generic;

namespace Client.Analytics
{
	public class AnalyticsData<T> where T : AnalyticsData<T>
	{
		public string Name { get; set; }
		public Dictionary<string, object> Params { get; private set; }

		public AnalyticsData(string name)
		{
			Name = name;
			Params = new Dictionary<string, object>();
		}

		public T AddParam(string key, object value)
		{
			// A repeated key overwrites its earlier value instead of throwing.
			Params[key] = value;
			return (T)this;
		}
	}

	public class AnalyticsData : AnalyticsData<AnalyticsData>
	{
		public AnalyticsData(string name) : base(name) {}

		public override string ToString()
		{
			string msg = ("EventName: " + Name);
			foreach (var param in Params)
			{
				// Null parameter values are printed as "null".
				msg = string.Format("{0}\nParamName: {1}, value: {2}", msg, param.Key, param.Value == null ? "null" : param.Value.ToString());
			}

			return msg;
		}
	}
}
