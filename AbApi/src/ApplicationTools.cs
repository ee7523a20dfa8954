/*
 * Reads the entry assembly's manifest resource "<assembly name>.g.resources", the compiled WPF
 * resource table, and returns all of its keys as a string array.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using System.Reflection;
using System.Resources;

namespace AbApi
{
    public class ApplicationTools
    {
        public static string[] GetResourceNames(string differentProject = null)
        {
            Assembly asm = Assembly.GetEntryAssembly();
            string resourceName = asm.GetName().Name + ".g.resources";
            using (var stream = asm.GetManifestResourceStream(resourceName))
            {
                using (var reader = new ResourceReader(stream))
                {
                    // ToArray builds the keys before the reader and the stream are disposed by the
                    // using blocks.
                    return reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToArray();
                }
            }
        }
    }
}
