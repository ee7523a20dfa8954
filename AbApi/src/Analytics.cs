using System;
using System.Collections.Generic;
using System.Linq;
using BelbeTia;

namespace AbApi
{
    /// <summary>
    /// Usage counters kept in the settings store until an API call has sent them.
    /// </summary>
    public static class Analytics
    {
        public const string CounterPrefix = "Analytics.Counter.";
        public const string OncePrefix = "Analytics.CountedOnce.";

        static readonly object s_lock = new object();
        static Dictionary<string, int> s_sent = new Dictionary<string, int>();

        /// <summary>
        /// Adds value to the key's counter, once only: later calls for the same key count nothing.
        /// </summary>
        public static void IncrementOnce(string key, int value)
        {
            lock (s_lock)
            {
                if (G.Store.Get<bool>(OncePrefix + key, false))
                {
                    return;
                }
                G.Store.Set<int>(CounterPrefix + key, G.Store.Get<int>(CounterPrefix + key, 0) + value);
                G.Store.Set<bool>(OncePrefix + key, true);
            }
        }

        /// <summary>
        /// The counters not yet sent, by key, or none when they are not due; what is returned counts
        /// as sent until AnalyticsSentSuccessfully.
        /// </summary>
        internal static Dictionary<string, int> TakePending(bool due)
        {
            lock (s_lock)
            {
                s_sent = !due ? new Dictionary<string, int>() : G.Store.GetEntriesThatStartWith(CounterPrefix)
                    .ToDictionary(entry => entry.Key.Substring(CounterPrefix.Length), entry => G.Store.Get<int>(entry.Key, 0));
                return s_sent;
            }
        }

        /// <summary>
        /// Takes the sent counts off the counters; what was counted since the call stays pending.
        /// </summary>
        public static void AnalyticsSentSuccessfully()
        {
            lock (s_lock)
            {
                foreach (var sent in s_sent)
                {
                    int left = G.Store.Get<int>(CounterPrefix + sent.Key, 0) - sent.Value;
                    if (left == 0)
                    {
                        G.Store.RemoveEntry(CounterPrefix + sent.Key);
                    }
                    else
                    {
                        G.Store.Set<int>(CounterPrefix + sent.Key, left);
                    }
                }
                s_sent = new Dictionary<string, int>();
            }
        }
    }
}
