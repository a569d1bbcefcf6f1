// Stand-in for Parse.ParseQuery<T> of the Parse .NET/Unity SDK, run over the rows of ParseBackend.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseQuery<T> where T : ParseObject
    {
        readonly string _className;
        readonly List<Func<ParseObject, bool>> _filters = new List<Func<ParseObject, bool>>();

        public ParseQuery(string className)
        {
            _className = className;
        }

        ParseQuery(ParseQuery<T> source, Func<ParseObject, bool> filter)
        {
            _className = source._className;
            _filters.AddRange(source._filters);
            _filters.Add(filter);
        }

        public ParseQuery<T> WhereEqualTo(string key, object value)
        {
            return new ParseQuery<T>(this, o => ParseBackend.Same(o[key], value));
        }

        public ParseQuery<T> WhereContainedIn<TIn>(string key, IEnumerable<TIn> values)
        {
            return new ParseQuery<T>(this, o => values.Any(v => ParseBackend.Same(o[key], v)));
        }

        public Task<IEnumerable<T>> FindAsync()
        {
            return ParseBackend.Run<IEnumerable<T>>(() => Find().ToList());
        }

        public Task<T> FirstOrDefaultAsync()
        {
            return ParseBackend.Run(() => Find().FirstOrDefault());
        }

        /// <summary>
        /// A missing objectId fails the task with InvalidOperationException from First, where the
        /// Parse SDK fails it with a ParseException.
        /// </summary>
        public Task<T> GetAsync(string objectId)
        {
            return ParseBackend.Run(() => Find().First(o => o.ObjectId == objectId));
        }

        IEnumerable<T> Find()
        {
            return ParseBackend.Rows(_className).Where(o => _filters.All(f => f(o))).Cast<T>();
        }
    }
}
