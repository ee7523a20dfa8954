using System;
using TTCommons.Utils;

namespace MalwareTerminator.Entities.IE
{
    /// <summary>
    /// An Internet Explorer class registration, extension, helper object or toolbar, by its CLSID.
    /// </summary>
    public class IEExtension : UnwantedStuff
    {
        private static readonly string[] KeysWithSubkey =
            {
                @"HKEY_CURRENT_USER\Software\Classes\CLSID",
                @"HKEY_LOCAL_MACHINE\Software\Classes\CLSID",
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Internet Explorer\Extensions",
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects",
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Internet Explorer\Extensions",
                @"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects"
            };

        private static readonly string[] KeysWithValue =
            {
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Internet Explorer\Toolbar",
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Internet Explorer\Toolbar"
            };

        private readonly string _clsid;

        public IEExtension(string clsid)
        {
            _clsid = clsid;
        }

        /// <summary>
        /// Removes the CLSID from every place the IE scanner looks for it.
        /// </summary>
        public override void Remove()
        {
            // An empty name would delete the parent keys themselves.
            if (String.IsNullOrEmpty(_clsid))
            {
                return;
            }
            foreach (var key in KeysWithSubkey)
            {
                RegistryHelper.DeleteRegKey(key + "\\" + _clsid);
            }
            foreach (var key in KeysWithValue)
            {
                RegistryHelper.DeleteRegValue(key, _clsid);
            }
        }
    }
}
