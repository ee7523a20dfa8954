/*
 * Recognises crashes caused by a missing system font and tries to repair them by downloading a
 * font setup into a fresh temporary folder and running it. IsFontError inspects a crash record.
 * HandleFontError starts an asynchronous download, and its completion handler either deletes the
 * file or launches it; once the download has started, every outcome ends by raising
 * FinishedDownloadingAndExecutingFont. The setup path is a static field written by HandleFontError
 * and read by the handler.
 */
namespace AlbeLix.Tools
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Net;

    using AlbeLix.BugReports;
    using AlbeLix.Internet;

    /// <summary>
    /// Tools for Handling Exceptions
    /// </summary>
    public class ExceptionTools : GloballyIgnoreExceptions
    {
        /// <summary>
        /// the font url to check for downloading
        /// </summary>
        private static string _fontSetupUrl = "https://www.obrotia.example/fonts/SeltaBex.exe";

        /// <summary>
        /// the font setup name
        /// </summary>
        private static string _fontSetupName = "SeltaBex.exe";

        /// <summary>
        /// the font setup path to check the downloaded setup
        /// </summary>
        private static string _fontSetupPath;

        /// <summary>
        /// Event to Subscribe to know if the Font Setup finished (Downloading AND Executing)
        /// </summary>
        public static EventHandler FinishedDownloadingAndExecutingFont;

        /// <summary>
        /// checks if the BugReport Exception Information is pointing to a Missing Font
        /// uses the Info from CrashLogs or something else (has to be an exception or an crashlog)
        /// </summary>
        /// <param name="e">
        /// the ExceptionInformation
        /// </param>
        /// <param name="fontName">
        /// the font name to out
        /// </param>
        /// <returns>
        /// true or false
        /// </returns>
        public static bool IsFontError(ExceptionInfo e, ref string fontName)
        {
            try
            {
                // Only records whose Type equals "ArgumentException" qualify. The message is then
                // searched case-insensitively for font names in a fixed order, so a message
                // mentioning both Tahoma and Arial reports "arial".
                if (e.Type == "ArgumentException")
                {
                    // font error. check for missing arial font (e.g.)
                    var logCrashMsg = e.Message;
                    if (!string.IsNullOrEmpty(logCrashMsg))
                    {
                        // check arial
                        if (logCrashMsg.IndexOf("arial", StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            fontName = "arial";
                            return true;
                        }

                        // check segoe ui
                        if (logCrashMsg.IndexOf("segoe ui", StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            fontName = "segoe ui";
                            return true;
                        }

                        // check tahoma
                        if (logCrashMsg.IndexOf("tahoma", StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            fontName = "tahoma";
                            return true;
                        }

                        // check verdana
                        if (logCrashMsg.IndexOf("verdana", StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            fontName = "verdana";
                            return true;
                        }

                        // check trebuchet
                        if (logCrashMsg.IndexOf("trebuchet", StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            fontName = "trebuchet";
                            return true;
                        }
                    }
                }

                // No known font name means false, with fontName left untouched; a null e throws
                // inside the try and also yields false.
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// handles the font error: try to download and run the official Obrotia Font Setup
        /// </summary>
        /// <param name="webClient">the webclient you wish to use to download the needed file</param>
        /// <returns>true if the download could be started otherwise false</returns>
        public static bool HandleFontError(WebClient webClient = null)
        {
            try
            {
                if (webClient == null)
                {
                    // When no client is passed, a WebClientGzip is created. Either way the
                    // completion handler is attached here and detaches itself when it runs.
                    webClient = new WebClientGzip();
                }

                webClient.DownloadFileCompleted += wc_DownloadFileCompleted;
                // GetRandomFileName returns a new name on each call, so the setup lands in a fresh
                // directory and the existence check below only matters if that name already
                // exists.
                var setupDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(setupDirectory);
                _fontSetupPath = Path.Combine(setupDirectory, _fontSetupName);

                if (File.Exists(_fontSetupPath))
                {
                    File.Delete(_fontSetupPath);
                }

                // DownloadFileAsync returns at once, so true only means the download started; the
                // outcome arrives later in wc_DownloadFileCompleted. Any exception up to this
                // point yields false and raises no event.
                webClient.DownloadFileAsync(new Uri(_fontSetupUrl), _fontSetupPath);
                return true;
            }
            catch (Exception)
            {
            }
            
            return false;
        }

        /// <summary>
        /// Invokes the Finished Downloading and executing Event
        /// </summary>
        /// <param name="e">
        /// the event args
        /// </param>
        public static void InvokeFinishedDownloadingAndExecutingFont(EventArgs e)
        {
            // Copying the delegate to a local means an unsubscribe on another thread between the
            // check and the call cannot lead to a null invocation. The sender is null, and
            // subscribers receive the AsyncCompletedEventArgs, which they can cast to inspect
            // Cancelled or Error.
            EventHandler handler = FinishedDownloadingAndExecutingFont;
            if (handler != null)
            {
                handler(null, e);
            }
        }

        /// <summary>
        /// Event Subscribtion on download complete
        /// </summary>
        /// <param name="sender">
        /// the webclient
        /// </param>
        /// <param name="e">
        /// the async event args
        /// </param>
        private static void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).DownloadFileCompleted -= wc_DownloadFileCompleted;
            // Cancellation, a download error or a missing file all count as failure: any partial
            // file is deleted and subscribers are notified right away.
            if (e.Cancelled || e.Error != null || !File.Exists(_fontSetupPath))
            {
                try
                {
                    // Deletion errors are ignored so that the event is still raised.
                    if (File.Exists(_fontSetupPath))
                    {
                        File.Delete(_fontSetupPath);
                    }
                }
                catch (Exception)
                {
                }

                InvokeFinishedDownloadingAndExecutingFont(e);
                return;
            }

            // UseShellExecute has the shell open the file as it would when the user opens it.
            using (var process = new Process { StartInfo = { UseShellExecute = true, FileName = _fontSetupPath, CreateNoWindow = true } })
            {
                try
                {
                    process.Start();
                }
                catch (Exception)
                {
                    // a declined elevation prompt or a blocked file: nothing runs, but the caller is told
                    InvokeFinishedDownloadingAndExecutingFont(e);
                    return;
                }

                // The event fires as soon as the setup starts, not when it exits, so subscribers
                // hear about it before installation finishes.
                InvokeFinishedDownloadingAndExecutingFont(e);

                // Blocks the thread running this completion handler until the setup exits; only
                // then does disposal release the Process handle.
                process.WaitForExit();
            }
        }
    }
}
