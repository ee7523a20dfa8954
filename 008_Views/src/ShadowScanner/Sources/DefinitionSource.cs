using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BelbeTia;
using MalwareTerminator.Entities;

namespace MalwareTerminator.Sources
{
    /// <summary>
    /// The definitions of unwanted programs, read once from the definitions file beside the
    /// program. Definitions the user chose to ignore are left out; that choice is kept in the
    /// settings store.
    /// </summary>
    public static class DefinitionSource
    {
        private const string IgnoredKeyPrefix = "IgnoredDefinition.";

        private static readonly object Lock = new object();
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<CrapDefinition>), new XmlRootAttribute("Definitions"));
        private static string _definitionsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Definitions.xml");
        private static List<CrapDefinition> _definitions;

        /// <summary>
        /// The definitions file; after a change the next read loads the new file.
        /// </summary>
        public static string DefinitionsFile
        {
            get { return _definitionsFile; }
            set
            {
                lock (Lock)
                {
                    _definitionsFile = value;
                    _definitions = null;
                }
            }
        }

        /// <summary>
        /// The definitions that are not ignored. The objects stay the same from scan to scan.
        /// </summary>
        public static IEnumerable<CrapDefinition> Definitions
        {
            get
            {
                lock (Lock)
                {
                    if (_definitions == null)
                    {
                        using (var stream = File.OpenRead(_definitionsFile))
                        {
                            _definitions = (List<CrapDefinition>)Serializer.Deserialize(stream);
                        }
                    }
                    return _definitions.Where(d => !G.Store.Get(IgnoredKeyPrefix + d.Name, false)).ToList();
                }
            }
        }

        /// <summary>
        /// Leaves the definition out of the following scans.
        /// </summary>
        public static void IgnoreDefinition(CrapDefinition definition)
        {
            G.Store.Set(IgnoredKeyPrefix + definition.Name, true);
        }

        /// <summary>
        /// Makes every ignored definition count again; true when there was one.
        /// </summary>
        public static bool ResetIgnoredDefinitions()
        {
            var ignored = G.Store.GetEntriesThatStartWith(IgnoredKeyPrefix);
            foreach (var entry in ignored)
            {
                G.Store.RemoveEntry(entry.Key);
            }
            return ignored.Count > 0;
        }
    }
}
