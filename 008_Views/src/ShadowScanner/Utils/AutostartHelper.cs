using System.IO;
using AbStartup.Interfaces;
using TTCommons.Utils;

namespace MalwareTerminator.Utils
{
    public static class AutostartHelper
    {
        /// <summary>
        /// Deletes the entry's Run value or Startup file.
        /// </summary>
        public static void Remove(IAutostartEntry entry)
        {
            if (entry.RegistryKeyPath != null)
            {
                RegistryHelper.DeleteRegValue(entry.RegistryKeyPath, entry.Name);
            }
            else
            {
                File.Delete(entry.FilePath);
            }
        }
    }
}
