// Stand-in for the native registry change notification (RegNotifyChangeKeyValue, Windows only):
// watches one key by polling it and raises RegChanged when its values or subkeys change. The key is
// opened by its path on each poll: under Mono a handle held open goes stale once another handle to
// the same key is closed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using TTCommons.Utils;

namespace RegistryUtils
{
    public class RegistryMonitor : IDisposable
    {
        private readonly string _path;
        private Timer _timer;
        private string _lastState;

        public RegistryMonitor(RegistryKey key)
        {
            _path = key.Name;
            RegChangeNotifyFilter = RegChangeNotifyFilter.Key | RegChangeNotifyFilter.Value;
        }

        /// <summary>
        /// How often the key is read, in milliseconds.
        /// </summary>
        public static int PollInterval = 1000;

        public RegChangeNotifyFilter RegChangeNotifyFilter { get; set; }

        public event EventHandler<RegChangedEventArgs> RegChanged;

        public event ErrorEventHandler Error;

        public void Start()
        {
            _lastState = ReadState();
            _timer = new Timer(Poll, null, PollInterval, PollInterval);
        }

        public void Stop()
        {
            if (_timer != null)
                _timer.Dispose();
            _timer = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void Poll(object state)
        {
            try
            {
                var current = ReadState();
                if (current == _lastState)
                    return;
                _lastState = current;
                var handler = RegChanged;
                if (handler != null)
                    handler(this, new RegChangedEventArgs(_path));
            }
            catch (Exception ex)
            {
                var handler = Error;
                if (handler != null)
                    handler(this, new ErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// The watched part of the key as text: subkey names for Key, value names and values for Value.
        /// </summary>
        private string ReadState()
        {
            var parts = new List<string>();
            using (var key = RegistryHelper.OpenRegKey(_path, false))
            {
                if ((RegChangeNotifyFilter & RegChangeNotifyFilter.Key) != 0)
                    parts.AddRange(key.GetSubKeyNames().OrderBy(n => n));
                if ((RegChangeNotifyFilter & RegChangeNotifyFilter.Value) != 0)
                    parts.AddRange(key.GetValueNames().OrderBy(n => n).Select(n => n + "=" + key.GetValue(n)));
            }
            return string.Join("\n", parts);
        }

        public class RegChangedEventArgs : EventArgs
        {
            public RegChangedEventArgs(string regKey)
            {
                RegKey = regKey;
            }

            /// <summary>
            /// The full path of the watched key.
            /// </summary>
            public string RegKey { get; private set; }
        }
    }
}
