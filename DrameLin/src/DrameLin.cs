/*
 * Gates a WPF application behind a registration check and shows a modal registration window when
 * that check does not succeed. Both entry points validate their arguments, build a fresh
 * LiteRegistrationManager into the shared static field, call IsRegistered and, on failure, open
 * MainWindow and copy its RegistrationValid back into the static state. The first entry point does
 * this synchronously and returns the result. The second runs the check on a thread-pool thread,
 * marshals the dialog to the UI dispatcher, can shut the application down, and reports completion
 * through RegistrationScreenClosed.
 */
using System;
using System.Threading;
using System.Windows;
using AbFlexTrans;
using AbLiteRegistration;
using ZenviRio;

namespace DrameLin
{
    public class DrameLin
    {
        /// <summary>
        /// Replaced on every call of either entry point, so it always refers to the manager from
        /// the most recent call.
        /// </summary>
        public static LiteRegistrationManager lrm;
        /// <summary>
        /// Nullable so that null means no check has finished yet; the code compares it with "!=
        /// true", which treats null the same as false.
        /// </summary>
        public static Boolean? RegistrationValid;
        /// <summary>
        /// Becomes true only after the dialog has been shown and has reported a valid registration;
        /// an already registered user leaves it at its earlier value.
        /// </summary>
        public static Boolean NewlyRegistered;
        public static Boolean SkipEnabled;
        public static Boolean UserSkippedRegistration;

        /// <summary>
        /// Returns true only when the stored check or the dialog ends with RegistrationValid equal
        /// to true; it blocks until the modal dialog closes.
        /// </summary>
        public static Boolean ShowRegistrationDialogIfNecessary(
            LanguageInfo lang,
            SettingsKeeper settingsKeeper,
            string affiliate,
            string appName,
            bool bckgrCheckNewsletter = true,
            bool bckgrCheckClickedDB = true,
            string usedNonDefaultEmail = null,
            string useDifferentDisplayAppName = null,
            string prefilledEmailAddress = null,
            string differentEmailTemplate = null)
        {
            // A running WPF Application is required because the dialog is a WPF window shown
            // modally.
            if (Application.Current == null)
                throw new ApplicationException("This is not a WPF Application, please make sure you have no Windows Forms Application running!");
            if (lang == null || lang.Entries.Count == 0)
                throw new ApplicationException("lang parameter is null or has no entries!");
            if (settingsKeeper == null)
                throw new ApplicationException("settingKeeper parameter is null!");
            if (String.IsNullOrWhiteSpace(affiliate))
                throw new ApplicationException("affiliate parameter is null or empty!");
            if (String.IsNullOrWhiteSpace(appName))
                throw new ApplicationException("appName parameter is null or empty!");
            
            // Both null and an empty string select the constructor without a display name.
            if (String.IsNullOrEmpty(useDifferentDisplayAppName))
                DrameLin.lrm = new LiteRegistrationManager(lang, settingsKeeper, affiliate, appName);
            else
                DrameLin.lrm = new LiteRegistrationManager(lang, settingsKeeper, affiliate, appName, useDifferentDisplayAppName);
            
            RegistrationValid = lrm.IsRegistered(bckgrCheckNewsletter, usedNonDefaultEmail, bckgrCheckClickedDB);
            if (RegistrationValid != true)
            {
                try
                {
                    DrameLin.NewlyRegistered = false;
                    // The prefilled address is forwarded here; the asynchronous variant passes
                    // null instead.
                    var mw = new MainWindow(lrm, lang, settingsKeeper, appName, prefilledEmailAddress, null);
                    if (differentEmailTemplate != null)
                        mw.DifferentEmailTemplate = differentEmailTemplate;
                    mw.ShowDialog();
                    // ShowDialog returns only after the window closes, so the window's result is
                    // final when read here.
                    DrameLin.NewlyRegistered = mw.RegistrationValid;
                    RegistrationValid = mw.RegistrationValid;
                }
                catch (Exception ex)
                {
                    // After an error the method still returns the current RegistrationValid, which
                    // may be non-true or may already hold the window's result if the failure came
                    // later.
                    MessageBox.Show(ex.Message + ex.StackTrace);
                }
            }
            return RegistrationValid == true;
        }

        public static void ShowRegistrationDialogIfNecessaryAndKillAppIfNotRegisteredAsynch(
            LanguageInfo lang, SettingsKeeper settingsKeeper, string affiliate, string appName, bool bckgrCheckNewsletter = false, bool bckgrCheckClickedDB = false, string usedNonDefaultEmail = null, bool killIfNotRegistered = true, string useDifferentDisplayAppName = null)
        {
            if (Application.Current == null)
                throw new ApplicationException("This is not a WPF Application, please make sure you have no Windows Forms Application running!");
            if (lang == null || lang.Entries.Count == 0)
                throw new ApplicationException("lang parameter is null or has no entries!");
            if (settingsKeeper == null)
                throw new ApplicationException("settingKeeper parameter is null!");
            if (String.IsNullOrWhiteSpace(affiliate))
                throw new ApplicationException("affiliate parameter is null or empty!");
            if (String.IsNullOrWhiteSpace(appName))
                throw new ApplicationException("appName parameter is null or empty!");

            if (String.IsNullOrEmpty(useDifferentDisplayAppName))
                DrameLin.lrm = new LiteRegistrationManager(lang, settingsKeeper, affiliate, appName);
            else
                DrameLin.lrm = new LiteRegistrationManager(lang, settingsKeeper, affiliate, appName, useDifferentDisplayAppName);

            // The check runs off the calling thread, so this method returns before any result
            // exists; callers learn the outcome from RegistrationScreenClosed.
            ThreadPool.QueueUserWorkItem(delegate
            {
                RegistrationValid = lrm.IsRegistered(bckgrCheckNewsletter, usedNonDefaultEmail, bckgrCheckClickedDB);
                if (RegistrationValid != true)
                {
                    // Window creation must happen on the UI thread, so the dialog work is queued
                    // to the application's dispatcher.
                    Application.Current.Dispatcher.BeginInvoke(
                        (ThreadStart)(
                            () =>
                            {
                                try
                                {
                                    DrameLin.NewlyRegistered = false;
                                    MainWindow mw = new MainWindow(lrm, lang, settingsKeeper, appName, null, null);
                                    mw.ShowDialog();
                                    DrameLin.NewlyRegistered = mw.RegistrationValid;
                                    RegistrationValid = mw.RegistrationValid;
                                    if (RegistrationValid != true)
                                    {
                                        // With the default killIfNotRegistered of true, a user who
                                        // closes the window unregistered ends the application.
                                        if (killIfNotRegistered)
                                            Application.Current.Shutdown();
                                    }
                                }
                                catch (Exception)
                                {
                                }
                                finally
                                {
                                    // Raised in finally, so listeners hear about closing even when
                                    // the dialog threw; an exception is swallowed.
                                    InvokeRegistrationScreenClosed(EventArgs.Empty);
                                }
                            }), new object[0]);
                }
                else
                    InvokeRegistrationScreenClosed(EventArgs.Empty);
            });
        }

        public static event EventHandler RegistrationScreenClosed;

        public static void InvokeRegistrationScreenClosed(EventArgs e)
        {
            // Copying to a local keeps the null check and the call on the same delegate even if a
            // handler unsubscribes in between.
            EventHandler handler = RegistrationScreenClosed;
            if (handler != null)
                handler(null, e);
        }
  
    }

    /// <summary>
    /// Keys and a prefix for stored registration settings; none of them is read in the code above.
    /// </summary>
    class Constants
    {
        public const string SETTINGS_LITEREG_CATEGORY = "abcore";
        public const string SETTINGS_LITEREG_KEY = "abcore.literegistration.performed";
        public const string SETTINGS_LITEREG_VALUE_PERFORMED = "performed";
        
        public const String PREFIX = "AbCore.AbLiteRegistrationGUI.";
    }
}
