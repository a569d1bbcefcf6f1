// Stand-in for Parse.ParseClassNameAttribute of the Parse .NET/Unity SDK.
using System;

namespace Parse
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ParseClassNameAttribute : Attribute
    {
        public ParseClassNameAttribute(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; private set; }
    }
}
