using System;
using System.Collections.Generic;

namespace AlbeLix.Collections
{
    public static class DictionaryHelper
    {
        /// <summary>
        /// Turns "-key value" pairs into dictionary entries; keys keep their leading "-". A switch in
        /// switchesWithoutValue, or one followed by another switch or by nothing, gets an empty value.
        /// </summary>
        public static Dictionary<string, string> CommandLineArgsToDictionary(string[] args, List<string> switchesWithoutValue)
        {
            var result = new Dictionary<string, string>();
            if (args == null)
                return result;
            for (int i = 0; i < args.Length; i++)
            {
                var key = args[i];
                var value = string.Empty;
                bool hasValue = !switchesWithoutValue.Contains(key) && i + 1 < args.Length && !args[i + 1].StartsWith("-");
                if (hasValue)
                    value = args[++i];
                result[key] = value;
            }
            return result;
        }
    }
}
