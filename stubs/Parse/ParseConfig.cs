// Stand-in for Parse.ParseConfig of the Parse .NET/Unity SDK: a snapshot of ParseBackend.Config.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseConfig
    {
        readonly Dictionary<string, object> _values;

        ParseConfig(Dictionary<string, object> values)
        {
            _values = values;
        }

        /// <summary>
        /// Copies ParseBackend.Config, or fails when ConfigFails is set, instead of fetching the
        /// config from a server.
        /// </summary>
        public static Task<ParseConfig> GetAsync()
        {
            return ParseBackend.Run(() => {
                if (ParseBackend.ConfigFails)
                    throw new InvalidOperationException("Config could not be fetched");
                return new ParseConfig(ParseBackend.Config.ToDictionary(kv => kv.Key, kv => ParseBackend.Copy(kv.Value)));
            });
        }

        public bool TryGetValue<T>(string key, out T result)
        {
            result = default(T);
            object value;
            if (!_values.TryGetValue(key, out value))
                return false;
            try
            {
                result = ParseBackend.ConvertTo<T>(value);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public T Get<T>(string key)
        {
            return ParseBackend.ConvertTo<T>(_values[key]);
        }
    }
}
