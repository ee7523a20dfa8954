/*
 * Handles command-line arguments at startup: when an uninstall switch is present, it records an
 * uninstall analytics event, sends a final API call flagged as uninstalling, waits for that call
 * and then shuts the WPF application down.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace AbApi
{
    public class CommandLineApi
    {
        public static Exception ExecuteCommandLineCommandsAndShutdownIfNecessary(string[] args)
        {
            return ExecuteCommandLineCommandsAndShutdownIfNecessary(AlbeLix.Collections.DictionaryHelper.CommandLineArgsToDictionary(args, new List<string>() { "-uninstall" }));
        }

        private static Exception ExecuteCommandLineCommandsAndShutdownIfNecessary(Dictionary<string, string> commandLineArguments)
        {
            try
            {
                // UNINSTALL
                if (commandLineArguments.ContainsKey("-uninstall"))
                {
                    Analytics.IncrementOnce("UNINSTALLED", 1);

                    var resetEvent = new ManualResetEvent(false);
                    var api = new AbApiCall();
                    api.SendAnalyticsWithoutTimeRestrictions = true;
                    api.ApiCallFinished += (o, x) =>
                        {
                            resetEvent.Set();
                        };
                    api.UiNotifications = false;
                    api.data.Add("uninstalling", "true");
                    // The call runs on a pool thread while this thread blocks on the event, which
                    // the ApiCallFinished handler sets.
                    ThreadPool.QueueUserWorkItem(o =>
                        {
                            api.Call(false);
                        });
                    // Waits at most 15 seconds; after a timeout, shutdown goes ahead whether or
                    // not the call has finished.
                    resetEvent.WaitOne(15000);

                    System.Windows.Application.Current.Shutdown();
                }
            }

            catch (Exception ex)
            {
                // Failures are returned rather than thrown; null means no error, whether or not
                // the uninstall path ran.
                return ex;
            }

            return null;
        }

    }
}
