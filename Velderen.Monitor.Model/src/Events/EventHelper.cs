/*
 * Turns any object into an EventData tree by reflection. GetEventData adds public instance fields
 * first, then public properties, handing each value with its member name to AppendObject.
 * AppendObject stores null, primitives, decimal, string and DateTime as they are, stores enums as
 * their text, turns other enumerables into an object array, and wraps any other object in a nested
 * EventData by calling GetEventData again. Converting an object therefore walks its whole public
 * object graph recursively.
 */
using System;
using System.Collections;
using System.Reflection;

using Velderen.Common.Logging;
using Velderen.Monitor.Common.EventData;

namespace Velderen.Monitor.Model.Events
{
    public class EventHelper
    {
        /// <summary>
        /// Fields are added before properties, so with a field and a property of the same name, the
        /// field's entry goes in first.
        /// </summary>
        public static EventData GetEventData(object o)
        {
            EventData ed = new EventData();
            AppendFields(o, ed);
            AppendProperties(o, ed);
            return ed;
        }


        private static void AppendObject(string name, object o, EventData ed)
        {
            // Strings are tested here before the IEnumerable branch, so a string is stored whole
            // rather than as characters.
            if (o == null || o.GetType().IsPrimitive || o is decimal || o is string || o is DateTime)
            {
                ed.Add(name, o);
            }
            else if (o is IEnumerable)
            {
                // Strings were handled above, so they are not split into characters. Null and
                // simple elements are kept as they are; any other element becomes its own EventData.
                ArrayList ar = new ArrayList();
                foreach (object no in ((IEnumerable) o))
                {
                    if (no == null || no.GetType().IsPrimitive || no is decimal || no is string || no is DateTime)
                    {
                        ar.Add(no);
                    }
                    else
                    {
                        ar.Add(GetEventData(no));
                    }
                }
                ed.Add(name, ar.ToArray());
            }
            else if (o is Enum)
            {
                // An enum is stored as its ToString text, so a value such as Warning is stored as
                // "Warning" rather than as its number.
                ed.Add(name, o.ToString());
            }
            else
            {
                ed.Add(name, GetEventData(o));
            }
        }

        private static void AppendFields(object o, EventData ed)
        {
            Type t = o.GetType();

            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object po = f.GetValue(o);
                AppendObject(f.Name, po, ed);
            }
        }

        private static void AppendProperties(object o, EventData ed)
        {
            Type t = o.GetType();

            foreach (PropertyInfo p in t.GetProperties())
            {
                // Indexers are skipped because GetValue with a null index list cannot read a
                // property that needs arguments.
                if (p.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                object po = p.GetValue(o, null);
                AppendObject(p.Name, po, ed);
            }
        }
    }
}
