using System.Collections.Generic;
using Microsoft.Win32;
using TTCommons.Utils;

namespace MalwareTerminator.Entities.System
{
    /// <summary>
    /// AppCertDlls entries of the definition: string values ending with one of the DLL names.
    /// </summary>
    public class UnwantedDll : UnwantedStuff
    {
        private const string AppCertDllsKey = @"SYSTEM\CurrentControlSet\Control\Session Manager\AppCertDlls";

        private readonly List<string> _dlls;
        private readonly string _appPath;

        public UnwantedDll(List<string> dllToUnregister, string appPath)
        {
            _dlls = dllToUnregister;
            _appPath = appPath;
        }

        public override void Remove()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(AppCertDllsKey, true))
            {
                if (key == null)
                {
                    return;
                }
                foreach (var dll in _dlls)
                {
                    var dllName = VariableHelper.ReplaceVariables(dll, _appPath);
                    if (dllName == null)
                    {
                        continue;
                    }
                    foreach (var valueName in key.GetValueNames())
                    {
                        var value = key.GetValue(valueName) as string;
                        if (value != null && value.EndsWith(dllName))
                        {
                            key.DeleteValue(valueName, false);
                        }
                    }
                }
            }
        }
    }
}
