// Stand-in for java.util's HashMap, java.util.regex and java.util.concurrent's executors of Mono.Android.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Java.Util
{
    /// <summary>
    /// Imitates a Java HashMap over a .NET Dictionary, Java regex over .NET Regex with Matches
    /// anchoring the whole input, and an executor that posts to the main looper.
    /// </summary>
    public class HashMap : Java.Lang.Object, IMap
    {
        private readonly Dictionary<Java.Lang.Object, Java.Lang.Object> entries = new Dictionary<Java.Lang.Object, Java.Lang.Object>();

        public int Size() => entries.Count;

        public Java.Lang.Object Get(Java.Lang.Object key) => key != null && entries.TryGetValue(key, out var v) ? v : null;

        /// <summary>
        /// A null key throws ArgumentNullException here from the Dictionary, whereas Java's HashMap
        /// accepts null keys.
        /// </summary>
        public Java.Lang.Object Put(Java.Lang.Object key, Java.Lang.Object value)
        {
            var old = Get(key);
            entries[key] = value;
            return old;
        }

        public bool ContainsKey(Java.Lang.Object key) => entries.ContainsKey(key);

        public ICollection KeySet() => new KeyCollection(entries.Keys.ToList());

        private sealed class KeyCollection : Java.Lang.Object, ICollection
        {
            private readonly List<Java.Lang.Object> keys;
            public KeyCollection(List<Java.Lang.Object> keys) { this.keys = keys; }
            public int Size() => keys.Count;
            public IEnumerator GetEnumerator() => keys.Select(k => k is Java.Lang.String s ? (object)s.ToString() : k).GetEnumerator();
        }
    }
}

namespace Java.Util.Concurrent
{
    public interface IExecutor : Android.Runtime.IJavaObject
    {
        void Execute(Java.Lang.IRunnable command);
    }

    /// <summary>An executor that runs each task on the UI thread (the main executor).</summary>
    internal sealed class MainThreadExecutor : Java.Lang.Object, IExecutor
    {
        public void Execute(Java.Lang.IRunnable command) => new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(command);
    }
}

namespace Java.Util.Regex
{
    /// <summary>A compiled regular expression (.NET's engine; the patterns used are common to both).</summary>
    public sealed class Pattern : Java.Lang.Object
    {
        private readonly System.Text.RegularExpressions.Regex regex;

        private Pattern(string pattern) { regex = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.CultureInvariant); }

        public static Pattern Compile(string regex) => new Pattern(regex);

        public Matcher Matcher(string input) => new Matcher(regex, input);
    }

    public sealed class Matcher : Java.Lang.Object
    {
        private readonly System.Text.RegularExpressions.Regex regex;
        private readonly string input;

        internal Matcher(System.Text.RegularExpressions.Regex regex, string input)
        {
            this.regex = regex;
            this.input = input;
        }

        /// <summary>Whether the whole input matches.</summary>
        public bool Matches() => System.Text.RegularExpressions.Regex.IsMatch(input, @"\A(?:" + regex + @")\z", regex.Options);
    }
}
