using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;

namespace MalwareTerminator.Entities.System
{
    /// <summary>
    /// Services of the definition, by their short names.
    /// </summary>
    public class UnwantedService : UnwantedStuff
    {
        private readonly List<string> _services;

        public UnwantedService(List<string> servicesToKill)
        {
            _services = servicesToKill;
        }

        /// <summary>
        /// Stops each installed service and deletes it.
        /// </summary>
        public override void Remove()
        {
            foreach (var name in _services)
            {
                using (var service = new ServiceController(name))
                {
                    try
                    {
                        if (service.Status != ServiceControllerStatus.Stopped)
                        {
                            service.Stop();
                            service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // Not installed.
                        continue;
                    }
                }
                using (var sc = Process.Start(new ProcessStartInfo("sc.exe", "delete \"" + name + "\"") {CreateNoWindow = true, UseShellExecute = false}))
                {
                    sc.WaitForExit();
                }
            }
        }
    }
}
