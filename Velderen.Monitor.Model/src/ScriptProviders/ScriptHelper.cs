using System.Collections;
using Velderen.Scripting;

namespace Velderen.Monitor.Model.ScriptProviders
{
    public static class ScriptHelper
    {
        /// <summary>
        /// Evaluates a Python expression with obj given to it as the variable varName.
        /// </summary>
        public static T Evaluate<T>(string varName, object obj, string expression)
        {
            return ScriptingManager.Evaluate<T>(varName, obj, expression);
        }

        /// <summary>
        /// Turns a script result into a value that can travel with an event (remoting, offline
        /// queue): Python dictionaries become EventData, other sequences arrays, and any other
        /// value that can't be serialized its text.
        /// </summary>
        public static object AvoidUnserializable(object value)
        {
            if (value == null || value is string) return value;

            IDictionary dictionary = value as IDictionary;
            if (dictionary != null)
            {
                Velderen.Monitor.Common.EventData.EventData data = new Velderen.Monitor.Common.EventData.EventData();
                foreach (DictionaryEntry entry in dictionary)
                    data.Add(entry.Key.ToString(), AvoidUnserializable(entry.Value));
                return data;
            }

            IEnumerable sequence = value as IEnumerable;
            if (sequence != null)
            {
                ArrayList items = new ArrayList();
                foreach (object item in sequence)
                    items.Add(AvoidUnserializable(item));
                return items.ToArray();
            }

            return value.GetType().IsSerializable ? value : value.ToString();
        }
    }
}
