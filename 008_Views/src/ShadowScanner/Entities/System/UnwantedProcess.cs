using System.Collections.Generic;
using System.Diagnostics;

namespace MalwareTerminator.Entities.System
{
    /// <summary>
    /// Running processes of the definition, by their names without ".exe".
    /// </summary>
    public class UnwantedProcess : UnwantedStuff
    {
        private readonly List<string> _processes;

        public UnwantedProcess(List<string> processesToKill)
        {
            _processes = processesToKill;
        }

        public override void Remove()
        {
            foreach (var process in Process.GetProcesses())
            {
                if (_processes.Contains(process.ProcessName))
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
                process.Dispose();
            }
        }
    }
}
