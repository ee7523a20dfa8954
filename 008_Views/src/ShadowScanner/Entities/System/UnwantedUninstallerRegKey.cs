using System.Collections.Generic;
using TTCommons.Utils;

namespace MalwareTerminator.Entities.System
{
    /// <summary>
    /// Uninstaller entries of the definition, by display name.
    /// </summary>
    public class UnwantedUninstallerRegKey : UnwantedStuff
    {
        private readonly List<string> _appNames;

        public UnwantedUninstallerRegKey(List<string> uninstallerAppName)
        {
            _appNames = uninstallerAppName;
        }

        public override void Remove()
        {
            foreach (var appName in _appNames)
            {
                foreach (var key in RegistryHelper.GetAppInstallerRegKeys(appName))
                {
                    var keyName = key.Name;
                    key.Close();
                    RegistryHelper.DeleteRegKey(keyName);
                }
            }
        }
    }
}
