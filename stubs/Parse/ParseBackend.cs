// Stand-in for the Parse server: the in-process store behind the Parse SDK stand-in, seen by the host and tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse
{
    public static class ParseBackend
    {
        internal class Row
        {
            public string ObjectId;
            public DateTime CreatedAt;
            public DateTime UpdatedAt;
            public Dictionary<string, object> Data = new Dictionary<string, object>();
        }

        // A stored pointer to another row.
        record Ref(string ClassName, string ObjectId);

        static readonly Dictionary<string, List<Row>> _tables = new Dictionary<string, List<Row>>();

        public static Dictionary<string, object> Config = new Dictionary<string, object>();
        public static bool ConfigFails;

        static ParseBackend()
        {
            EngineHost.Resetting += Reset;
        }

        public static void Reset()
        {
            _tables.Clear();
            Config.Clear();
            ConfigFails = false;
        }

        /// <summary>
        /// Fresh objects filled from the stored rows of the class, in creation order.
        /// </summary>
        public static List<ParseObject> Rows(string className)
        {
            return Table(className).Select(r => Load(className, r)).ToList();
        }

        internal static List<Row> Table(string className)
        {
            List<Row> rows;
            if (!_tables.TryGetValue(className, out rows))
                _tables[className] = rows = new List<Row>();
            return rows;
        }

        internal static Row Find(string className, string objectId)
        {
            return Table(className).FirstOrDefault(r => r.ObjectId == objectId);
        }

        /// <summary>
        /// A new row takes every column; an existing one only the columns set since the last save or fetch.
        /// </summary>
        internal static ParseObject Save(ParseObject o)
        {
            DateTime now = DateTime.UtcNow;
            Row row = o.ObjectId == null ? null : Find(o.ClassName, o.ObjectId);
            bool isNew = row == null;
            if (isNew)
            {
                row = new Row { ObjectId = o.ObjectId ?? Guid.NewGuid().ToString("N").Substring(0, 10), CreatedAt = now };
                Table(o.ClassName).Add(row);
                o.ObjectId = row.ObjectId;
            }
            foreach (string key in (isNew ? o.Data.Keys : (IEnumerable<string>)o.Dirty).ToList())
                row.Data[key] = Store(o.Data[key]);
            row.UpdatedAt = now;
            o.Dirty.Clear();
            o.CreatedAt = row.CreatedAt;
            o.UpdatedAt = row.UpdatedAt;
            return o;
        }

        internal static ParseObject Load(string className, Row row)
        {
            return Fill(ParseObject.Create(className), row);
        }

        internal static ParseObject Fill(ParseObject o, Row row)
        {
            o.Data = row.Data.ToDictionary(kv => kv.Key, kv => Restore(kv.Value));
            o.Dirty.Clear();
            o.ObjectId = row.ObjectId;
            o.IsDataAvailable = true;
            o.CreatedAt = row.CreatedAt;
            o.UpdatedAt = row.UpdatedAt;
            return o;
        }

        internal static string RefId(Row row, string key)
        {
            object value;
            row.Data.TryGetValue(key, out value);
            return (value as Ref)?.ObjectId;
        }

        internal static object Copy(object value)
        {
            return Restore(Store(value));
        }

        static object Store(object value)
        {
            switch (value)
            {
                case ParseObject p:
                    if (p.ObjectId == null)
                        Save(p);
                    return new Ref(p.ClassName, p.ObjectId);
                case string _:
                    return value;
                case IDictionary d:
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    foreach (DictionaryEntry e in d)
                        dict[e.Key.ToString()] = Store(e.Value);
                    return dict;
                case IEnumerable list:
                    return list.Cast<object>().Select(Store).ToList();
                default:
                    return value;
            }
        }

        static object Restore(object value)
        {
            switch (value)
            {
                case Ref r:
                    return ParseObject.CreateWithoutData(r.ClassName, r.ObjectId);
                case Dictionary<string, object> d:
                    return d.ToDictionary(kv => kv.Key, kv => Restore(kv.Value));
                case List<object> list:
                    return list.Select(Restore).ToList();
                default:
                    return value;
            }
        }

        internal static T ConvertTo<T>(object value)
        {
            return (T)ConvertTo(value, typeof(T));
        }

        static object ConvertTo(object value, Type type)
        {
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            if (type.IsGenericType && value is IEnumerable && !(value is string))
            {
                Type[] args = type.GetGenericArguments();
                if (value is IDictionary d && args.Length == 2)
                {
                    IDictionary dict = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(args));
                    foreach (DictionaryEntry e in d)
                        dict[ConvertTo(e.Key, args[0])] = ConvertTo(e.Value, args[1]);
                    return dict;
                }
                if (args.Length == 1)
                {
                    IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(args));
                    foreach (object item in (IEnumerable)value)
                        list.Add(ConvertTo(item, args[0]));
                    return list;
                }
            }
            return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }

        internal static bool Same(object stored, object value)
        {
            ParseObject p = stored as ParseObject;
            return p != null ? value is ParseObject other && other.ObjectId == p.ObjectId : Equals(stored, value);
        }

        /// <summary>
        /// Runs the work on the calling thread and returns an already finished task, so
        /// continuations may run inline; the real SDK finishes its tasks after a round trip to the
        /// server.
        /// </summary>
        internal static Task<T> Run<T>(Func<T> work)
        {
            try
            {
                return Task.FromResult(work());
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }
    }
}
