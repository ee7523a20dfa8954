using System.Collections.Generic;
using TTCommons.Utils;

namespace MalwareTerminator.Entities.System
{
    /// <summary>
    /// Run and RunOnce values of the definition, by value name.
    /// </summary>
    public class UnwantedRunRunOnce : UnwantedStuff
    {
        private static readonly string[] RunKeys =
            {
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Run",
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce",
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Run",
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\RunOnce",
                @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Run",
                @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce"
            };

        private readonly List<string> _valueNames;

        public UnwantedRunRunOnce(List<string> runRunOnceKeys)
        {
            _valueNames = runRunOnceKeys;
        }

        /// <summary>
        /// Deletes the values from all six keys the system scanner looks in.
        /// </summary>
        public override void Remove()
        {
            foreach (var valueName in _valueNames)
            {
                foreach (var key in RunKeys)
                {
                    RegistryHelper.DeleteRegValue(key, valueName);
                }
            }
        }
    }
}
