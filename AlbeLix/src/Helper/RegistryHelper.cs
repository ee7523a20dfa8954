/*
 * Reads the Windows registry using a path made of a hive abbreviation followed by
 * backslash-separated steps. Middle steps containing "*" act as patterns over subkey names, and
 * the last step is always a regex over value names. GetRegistryEntry resolves the hive and splits
 * the path; RecursivelyFollowPath then walks one step per level, fanning out through
 * GetMatchingSubkeys, and collects matches as RegistryValue records, of which
 * GetSingleRegistryEntry takes the first. GetRegistryValue separately does a depth-first search
 * for an exact value name, and GetInstalledNetVersions turns the .NET Framework setup keys into
 * version strings. Most failures are swallowed, so callers get null or empty results.
 */
namespace AlbeLix.Helper
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    using Microsoft.Win32;

    /// <summary>
    /// supports a programmer by registry related features
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// get the first RegistryEntry Content 
        /// </summary>
        /// <param name="entry">the registry entry and its filters</param>
        /// <param name="valueMatchCondition">the wanted content</param>
        /// <returns>a RegistryEntry Content of search results</returns>
        public static string GetSingleRegistryEntry(string entry, string valueMatchCondition)
        {
            // The ?? covers a rejected path. The loop returns the first match's content, so null
            // means either that nothing matched or that the path could not be used.
            foreach (var rv in GetRegistryEntry(entry, valueMatchCondition) ?? new List<RegistryValue>())
            {
                return rv.ValueContent;
            }

            return null;
        }

        /// <summary>
        /// get all matching RegistryEntry Contents 
        /// </summary>
        /// <param name="entry">the registry entry and its filters</param>
        /// <param name="valueMatchCondition">the wanted content</param>
        /// <returns>a List of RegistryEntry with Content of search results</returns>
        public static List<RegistryValue> GetRegistryEntry(string entry, string valueMatchCondition)
        {
            // Null means the input could not be used (it was empty or had an unknown hive prefix);
            // an empty list means the path was valid but nothing matched.
            if (string.IsNullOrEmpty(entry))
            {
                return null;
            }

            RegistryKey baseKey;

            // Prefixes are matched case-sensitively and must include the backslash, so "hklm\..."
            // or a bare "HKLM" returns null.
            if (entry.StartsWith("HKCR\\"))
            {
                baseKey = Registry.ClassesRoot;
            }
            else if (entry.StartsWith("HKCU\\"))
            {
                baseKey = Registry.CurrentUser;
            }
            else if (entry.StartsWith("HKLM\\"))
            {
                baseKey = Registry.LocalMachine;
            }
            else if (entry.StartsWith("HKU\\"))
            {
                baseKey = Registry.Users;
            }
            else if (entry.StartsWith("HKCC\\"))
            {
                baseKey = Registry.CurrentConfig;
            }
            else
            {
                return null;
            }

            var firstIndex = entry.IndexOf('\\');
            if (firstIndex <= 0)
            {
                return null;
            }

            try
            {
                // Strips the hive prefix: "HKLM\SOFTWARE\A\B" becomes "SOFTWARE\A\B", which splits
                // into the steps SOFTWARE, A and B. A trailing backslash yields an empty last
                // step, and as a regex that matches every value name.
                entry = entry.Substring(firstIndex + 1, entry.Length - firstIndex - 1);
            }
            catch
            {
                return null;
            }

            var pathParts = entry.Split('\\');
            var pathSteps = new List<string>();
            foreach (var step in pathParts)
            {
                pathSteps.Add(step);
            }

            return RecursivelyFollowPath(baseKey, pathSteps, valueMatchCondition);
        }

        /// <summary>
        /// recursive call to find the matching RegistryEntry Content 
        /// </summary>
        /// <param name="key">the registry key with path</param>
        /// <param name="stepsParam">the remaining path steps</param>
        /// <param name="valueMatchCondition">the wanted content</param>
        /// <returns>a List of Registry Values to parse</returns>
        private static List<RegistryValue> RecursivelyFollowPath(
            RegistryKey key, 
            IEnumerable<string> stepsParam, 
            string valueMatchCondition)
        {
            // The steps are copied because this method removes the first one; since each call
            // copies, the sibling branches of a wildcard loop all see the same remaining steps.
            var steps = new List<string>();

            foreach (var step in stepsParam)
            {
                steps.Add(step);
            }

            var results = new List<RegistryValue>();
            try
            {
                if (steps.Count == 0)
                {
                    return results;
                }

                // nextMask is this level's step: if more steps remain it selects subkeys,
                // otherwise it is the pattern for value names.
                var nextMask = steps[0];
                steps.RemoveAt(0);
                if (steps.Count > 0)
                {
                    // Only a step containing "*" is treated as a pattern; any other step is opened
                    // as a literal subkey name, so a middle step "Ver[0-9]" looks for a subkey
                    // with exactly that name.
                    if (nextMask.Contains("*"))
                    {
                        // follow all subkeys
                        foreach (var subkey in GetMatchingSubkeys(key, nextMask))
                        {
                            // If OpenSubKey returns null, the recursive call throws on the null
                            // key inside its own try and contributes an empty list, so one
                            // unreadable branch does not stop its siblings.
                            var nextLevel = key.OpenSubKey(subkey);
                            results.AddRange(RecursivelyFollowPath(nextLevel, steps, valueMatchCondition));
                        }
                    }
                    else
                    {
                        var nextLevel = key.OpenSubKey(nextMask);
                        if (nextLevel != null)
                        {
                            results.AddRange(RecursivelyFollowPath(nextLevel, steps, valueMatchCondition));
                        }
                    }
                }
                else
                {
                    // follow only matching values
                    var regex = new Regex(nextMask, RegexOptions.IgnoreCase);
                    // A null, empty or "*" condition turns off content filtering, so every value
                    // whose name matches is returned.
                    var isValueMatchConditionCompare = !string.IsNullOrEmpty(valueMatchCondition);
                    if (isValueMatchConditionCompare && valueMatchCondition.Equals("*") == true)
                    {
                        isValueMatchConditionCompare = false;
                    }

                    foreach (var valueName in key.GetValueNames())
                    {
                        if (regex.IsMatch(valueName))
                        {
                            var value = key.GetValue(valueName);
                            if (value != null)
                            {
                                var valueString = value.ToString();
                                // Starts as true when no filter applies and as false otherwise, so
                                // when a filter is set only the content regex decides. That regex
                                // is case-sensitive, unlike the name patterns, and it sees
                                // value.ToString(), which for a multi-string or binary value is
                                // the array type name rather than the data.
                                var isValueMatchesCondition = !isValueMatchConditionCompare;

                                if (isValueMatchConditionCompare)
                                {
                                    // apply filter to value
                                    if (new Regex(valueMatchCondition).IsMatch(valueString))
                                    {
                                        isValueMatchesCondition = true;
                                    }
                                }

                                if (isValueMatchesCondition)
                                {
                                    // key is the RegistryKey this level received, so matches found
                                    // in different subkeys carry different ParentKey instances.
                                    results.Add(new RegistryValue(key, valueName, valueString, key.GetValueKind(valueName)));
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Exceptions such as a null key, denied access or an invalid regex fall into the empty
            // catch, and whatever had already been added to results is still returned.
            return results;
        }

        /// <summary>
        /// determines the subkeys matching the given step
        /// </summary>
        /// <param name="key">the registry key with path</param>
        /// <param name="step">the path step (pattern)</param>
        /// <returns>a List of SubKeys to parse</returns>
        private static IEnumerable<string> GetMatchingSubkeys(RegistryKey key, string step)
        {
            var results = new List<string>();
            // A bare "*" short-circuits to all subkey names; as a regex it would be invalid, and
            // the Regex constructor would throw.
            if (step.Equals("*") == true)
            {
                foreach (var name in key.GetSubKeyNames())
                {
                    results.Add(name);
                }

                return results;
            }

            // Other steps are case-insensitive regular expressions searched anywhere in the name,
            // so "v4*" matches every name containing "v" because "4*" can match nothing. An
            // invalid pattern throws into the caller's catch.
            var regex = new Regex(step, RegexOptions.IgnoreCase);
            foreach (var name in key.GetSubKeyNames())
            {
                if (regex.IsMatch(name))
                {
                    results.Add(name);
                }
            }

            return results;
        }

        /// <summary>
        /// a simple method to find the wanted registry entry and parse its content
        /// </summary>
        /// <param name="key">the registry key with path</param>
        /// <param name="valueName">the wanted registry entry name</param>
        /// <returns>the registry entry content</returns>
        public static object GetRegistryValue(RegistryKey key, string valueName)
        {
            return GetRegistryValue(key, valueName, null);
        }

        /// <summary>
        /// method to find the wanted registry entry (optional with content param) and parse its content
        /// </summary>
        /// <param name="key">the registry key with path</param>
        /// <param name="valueName">the wanted registry entry name</param>
        /// <param name="valueContains">the text the registry entry content has to contain</param>
        /// <returns>the registry entry content</returns>
        public static object GetRegistryValue(RegistryKey key, string valueName, string valueContains)
        {
            // Searches depth-first: first this key's own values, then each subkey in the order
            // GetSubKeyNames gives, stopping at the first hit. A null key, including a subkey that
            // could not be opened, ends that branch with null.
            if (key == null)
            {
                return null;
            }

            foreach (var name in key.GetValueNames())
            {
                // Names are compared with string.Equals, which is exact and case-sensitive, so
                // "Version" does not match "version".
                if (name.Equals(valueName))
                {
                    var value = key.GetValue(name);
                    // When valueContains is set, a matching name whose content lacks that text
                    // (checked case-sensitively) does not end the search; the loop and the subkey
                    // walk carry on.
                    if (!string.IsNullOrEmpty(valueContains))
                    {
                        if (value.ToString().Contains(valueContains))
                        {
                            return value;
                        }
                    }
                    else
                    {
                        return value;
                    }
                }
            }

            foreach (var subKeyName in key.GetSubKeyNames())
            {
                // Each opened subkey is disposed once its branch is done, and a value found deeper
                // is passed back unchanged through every level. Nothing here catches exceptions,
                // so an access error while opening a subkey reaches the caller.
                using (var subKey = key.OpenSubKey(subKeyName))
                {
                    var foundValue = GetRegistryValue(subKey, valueName, valueContains);
                    if (foundValue != null)
                    {
                        return foundValue;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets all installed versions of the .Net Framework
        /// </summary>
        /// <returns>List of Versions like 4.5.1</returns>
        public static List<string> GetInstalledNetVersions()
        {
            var netVersions = new List<string>();
            try
            {
                // If the NDP key is missing, ndpKey is null and the call below throws into the
                // outer catch, so the method returns an empty list.
                var ndpKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP");
                foreach (var versionKeyName in ndpKey.GetSubKeyNames())
                {
                    try
                        {
                            // Example: "v2.0.50727" loses its "v" to give "2.0.50727", then its
                            // last segment to give "2.0", which parses to 2 and is listed as "2".
                            // Names without a leading "v" are skipped.
                            var versionToParse = versionKeyName;
                            if (!versionToParse.StartsWith("v"))
                            {
                                continue;
                            }

                            // remove v at the begin
                            if (versionKeyName.StartsWith("v"))
                            {
                                versionToParse = versionKeyName.Remove(0, 1);
                            }

                            // remove last .99999 (could be present or not)
                            if (versionToParse.IndexOf('.') != versionToParse.LastIndexOf('.'))
                            {
                                // Only the last segment is removed, so a name with three dots
                                // keeps two of them, fails to parse, and is skipped through the
                                // inner catch.
                                versionToParse = versionToParse.Remove(versionToParse.LastIndexOf('.'));
                            }

                            double version = Convert.ToDouble(
                                                                versionToParse, 
                                                                CultureInfo.InvariantCulture);
                            // Versions 4 and above read the precise version from each child subkey
                            // in addition to listing the parsed number; for example, "v4" yields
                            // entries such as "4.8" and "4.8C" as well as "4".
                            if (version >= 4)
                            {
                                // 4.0 and above check for the Client and Full separatly
                                // the Version is always in the SubKey version as Value (even in Client), but the
                                // subkeyname is the important version: 4.c = Client, 4 = Full
                                var clientOrFullKey = ndpKey.OpenSubKey(versionKeyName);
                                foreach (var clientOrFullKeyName in clientOrFullKey.GetSubKeyNames())
                                {
                                    try
                                    {
                                        string versionString;
                                        using (var versionKey = clientOrFullKey.OpenSubKey(clientOrFullKeyName))
                                        {
                                            // GetValue's default is the int 0, so a missing
                                            // "version" value makes the string cast throw and that
                                            // subkey is skipped. Remove(3) keeps the first three
                                            // characters, turning "4.8.04084" into "4.8", and
                                            // throws for shorter strings.
                                            versionString = ((string)versionKey.GetValue("version", 0)).Remove(3);
                                        }
                                        // Only a subkey named exactly "Client" gets the C suffix,
                                        // so the Full and Client installs of the same release
                                        // appear as "4.8" and "4.8C".
                                        if (!string.IsNullOrEmpty(versionString) && clientOrFullKeyName == "Client") 
                                        {
                                            // mark Clients with a c
                                            versionString += "C";
                                        }

                                        // Duplicates are skipped, so a version reported by several
                                        // keys is listed once.
                                        if (!string.IsNullOrEmpty(versionString) && 
                                            netVersions.Contains(versionString) == false)
                                        {
                                            netVersions.Add(versionString);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }

                                clientOrFullKey.Close();
                            }

                            // The parsed number is listed in invariant form after any entries from
                            // its subkeys, so the list follows key enumeration order and "v4.0"
                            // adds "4".
                            if (netVersions.Contains(version.ToString(CultureInfo.InvariantCulture)) == false)
                            {
                                netVersions.Add(version.ToString(CultureInfo.InvariantCulture));
                            }
                        }
                    catch (Exception)
                    {
                    }
                }

                ndpKey.Close();
            }
            catch (Exception)
            {
            }

            return netVersions;
        }

        /// <summary>
        /// Helper class to create a RegistryKey Value with more infos than the RegistryValue provides
        /// </summary>
        public class RegistryValue
        {
            /// <summary>
            /// Key
            /// </summary>
            private readonly RegistryKey parentKey;

            /// <summary>
            /// content
            /// </summary>
            private readonly string valueContent;

            /// <summary>
            /// kind
            /// </summary>
            private readonly RegistryValueKind valueKind;

            /// <summary>
            /// name
            /// </summary>
            private readonly string valueName;

            /// <summary>
            /// Initializes a new instance of the <see cref="RegistryValue"/> class. 
            /// </summary>
            /// <param name="parentKey">
            /// the key
            /// </param>
            /// <param name="valueName">
            /// the name
            /// </param>
            /// <param name="valueContent">
            /// the content
            /// </param>
            /// <param name="valueKind">
            /// the kind
            /// </param>
            internal RegistryValue(RegistryKey parentKey, string valueName, string valueContent, RegistryValueKind valueKind)
            {
                // The key is stored by reference, so ParentKey is the same RegistryKey instance
                // the search used; the content is the text captured when the search ran and does
                // not follow later registry changes.
                this.parentKey = parentKey;
                this.valueName = valueName;
                this.valueContent = valueContent;
                this.valueKind = valueKind;
            }
            
            /// <summary>
            /// Gets ParentKey.
            /// </summary>
            public RegistryKey ParentKey
            {
                get
                {
                    return this.parentKey;
                }
            }

            /// <summary>
            /// Gets ValueName.
            /// </summary>
            public string ValueName
            {
                get
                {
                    return this.valueName;
                }
            }

            /// <summary>
            /// Gets ValueContent.
            /// </summary>
            public string ValueContent
            {
                get
                {
                    return this.valueContent;
                }
            }

            /// <summary>
            /// Gets ValueKind.
            /// </summary>
            public RegistryValueKind ValueKind
            {
                get
                {
                    return this.valueKind;
                }
            }
        }
    }
}
