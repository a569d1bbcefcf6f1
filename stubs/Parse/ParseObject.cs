// Stand-in for Parse.ParseObject of the Parse .NET/Unity SDK; rows live in the in-process ParseBackend.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseObject
    {
        static readonly Dictionary<string, Func<ParseObject>> _subclasses = new Dictionary<string, Func<ParseObject>>();

        internal Dictionary<string, object> Data = new Dictionary<string, object>();
        internal readonly HashSet<string> Dirty = new HashSet<string>();

        public ParseObject(string className)
        {
            ClassName = className;
            IsDataAvailable = true;
        }

        protected ParseObject()
        {
            ClassName = GetType().GetCustomAttribute<ParseClassNameAttribute>().ClassName;
            IsDataAvailable = true;
        }

        public string ClassName { get; private set; }
        public string ObjectId { get; internal set; }
        public bool IsDataAvailable { get; internal set; }
        public DateTime? CreatedAt { get; internal set; }
        public DateTime? UpdatedAt { get; internal set; }

        public object this[string key]
        {
            // A missing key gives null here, unlike the Parse SDK, which throws
            // KeyNotFoundException; Get<T> then gives default(T) instead of throwing.
            get
            {
                object value;
                Data.TryGetValue(key, out value);
                return value;
            }
            set
            {
                Data[key] = value;
                Dirty.Add(key);
            }
        }

        public bool ContainsKey(string key)
        {
            return Data.ContainsKey(key);
        }

        public T Get<T>(string key)
        {
            return ParseBackend.ConvertTo<T>(this[key]);
        }

        public Task SaveAsync()
        {
            return ParseBackend.Run(() => ParseBackend.Save(this));
        }

        public static Task SaveAllAsync<T>(IEnumerable<T> objects) where T : ParseObject
        {
            return ParseBackend.Run(() => {
                foreach (T o in objects)
                    ParseBackend.Save(o);
                return true;
            });
        }

        public Task<ParseObject> FetchAsync()
        {
            return ParseBackend.Run(() => ParseBackend.Fill(this, ParseBackend.Find(ClassName, ObjectId) ?? throw new InvalidOperationException("Object not found: " + ClassName + " " + ObjectId)));
        }

        public static void RegisterSubclass<T>() where T : ParseObject, new()
        {
            _subclasses[typeof(T).GetCustomAttribute<ParseClassNameAttribute>().ClassName] = () => new T();
        }

        public static ParseObject CreateWithoutData(string className, string objectId)
        {
            ParseObject o = Create(className);
            o.Data.Clear();
            o.Dirty.Clear();
            o.ObjectId = objectId;
            o.IsDataAvailable = false;
            return o;
        }

        internal static ParseObject Create(string className)
        {
            Func<ParseObject> make;
            return _subclasses.TryGetValue(className, out make) ? make() : new ParseObject(className);
        }
    }
}
