using System;
using System.Threading;
using BelbeTia;

namespace MalwareTerminator.Scanner
{
    public delegate void ScannerCompletedEventHandler(CrapScanner sender);

    /// <summary>
    /// Base of the scanners: Scan runs ScanAction on a background thread and raises
    /// ScannerCompleted when it has ended, also when it failed.
    /// </summary>
    public abstract class CrapScanner
    {
        public event ScannerCompletedEventHandler ScannerCompleted;

        protected abstract void ScanAction();

        public void Scan()
        {
            new Thread(() =>
            {
                try
                {
                    ScanAction();
                }
                catch (Exception e)
                {
                    G.log(GetType().Name + " failed: " + e);
                }
                var handler = ScannerCompleted;
                if (handler != null)
                {
                    handler(this);
                }
            }) {IsBackground = true}.Start();
        }
    }
}
