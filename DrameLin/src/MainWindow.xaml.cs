/*
 * Runs a registration window that fills in stored user details and checks in the background
 * whether the address is already known or already registered for the product. The user can then
 * request an activation email, enter an unlock code or skip. Network calls run on thread-pool
 * threads and post UI changes back through the application dispatcher. A static cancel flag is
 * shared by the UI, the worker delegates and the polling timer. After an activation request, the
 * timer repeats the product check until it succeeds, and ShowRegisteredSuccessfully then records
 * the registration and closes the window four seconds later.
 */
using AlbeLix.Internet;
using AbFlexTrans;
using AbLiteRegistration;
using ZenviRio;
using System;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace DrameLin
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region Fields

        /// <summary>
        /// Supplies every visible text; entries are looked up by key on each use.
        /// </summary>
        private LanguageInfo m_lang;
        private SettingsKeeper m_settingsKeeper;
        /// <summary>
        /// Holds the user info that is edited and saved, and performs all server checks and code
        /// validation.
        /// </summary>
        private LiteRegistrationManager m_lrm;

        string m_appName;

        /// <summary>
        /// Created only after the activation request returns UP_LEVEL_APP_REQUEST; stopped with
        /// Change(Infinite) on success or cancel.
        /// </summary>
        private Timer pollingTimer;
        /// <summary>
        /// Created by each ShowRegisteredSuccessfully call; its first tick closes the window.
        /// </summary>
        private Timer closeMeTimer;

        /// <summary>
        /// Starts false in the constructor and turns true on any successful path, including skip
        /// and a valid unlock code.
        /// </summary>
        public bool RegistrationValid { get; set; }

        /// <summary>
        /// Built by appending the script name to AbApiUrl; because AbApiUrl is const, the fact that
        /// it is declared after this field does not matter.
        /// </summary>
        public string ApiUrl = AbApiUrl + "/checkreg.php";

        private const string AbApiUrl = "https://www.obrotia.de/";

        /// <summary>
        /// Taken from the manager at construction and replaced on each register click with the
        /// current field values plus the stored id.
        /// </summary>
        private AbUserInfo CurrentUser;

        /// <summary>
        /// Static, so one flag is shared by every instance of this window. It is set by DoCancel
        /// and CloseCommand, cleared at each register click, and also cleared by the first
        /// CallCheckRegPhp that sees it.
        /// </summary>
        private static bool cancel;

        /// <summary>
        /// Once true, every later edit of the email box also runs the email check.
        /// </summary>
        private bool m_emailTextLostFocusFirstTime;

        /// <summary>
        /// Set by any edit of the email box; the background lookup reads it so that results for an
        /// address the user has since changed are dropped.
        /// </summary>
        private bool textHasChanged;

        /// <summary>
        /// The German link is used when the language culture starts with "de" and the En variant
        /// otherwise; both click handlers test reachability against the German link.
        /// </summary>
        private string AgbLink = "https://www.obrotia.de/agb";
        private string AgbLinkEn = "https://shop.obrotia.net/agb";
        private string PrivacyLink = "https://www.obrotia.de/privacy";
        private string PrivacyLinkEn = "https://shop.obrotia.net/privacy";
        /// <summary>
        /// When not null, this replaces m_appName in the big heading.
        /// </summary>
        string _differentApplicationTitle;
        #endregion

        /// <summary>
        /// InitializeComponent must run before InitLanguage and the visibility changes, because
        /// both touch named controls. The progress ring, unlock grid, check icon and cancel button
        /// stay hidden until a flow needs them.
        /// </summary>
        public MainWindow(LiteRegistrationManager lrm, LanguageInfo lang, SettingsKeeper settingsKeeper, string appName, string prefilledEmailAddress = null, string differentApplicationTitle = null)
        {
            _differentApplicationTitle = differentApplicationTitle;

            m_appName = appName;

            RegistrationValid = false;
            m_lrm = lrm;
            m_lang = lang;
            m_settingsKeeper = settingsKeeper;

            CurrentUser = m_lrm.UserInfo;

            InitializeComponent();
            InitLanguage();

            circularProgressBar.Visibility = Visibility.Hidden;
            gridUnlockCode.Visibility = Visibility.Hidden;
            imageCheckIcon.Visibility = Visibility.Hidden;
            buttonCancel.Visibility = Visibility.Hidden;

            // if we already got an email address we should pre-fill it to get some data initially
            if (!string.IsNullOrEmpty(prefilledEmailAddress))
            {
                // Setting Text raises m_email_TextChanged, which sets textHasChanged; Grid_Loaded
                // clears it again. A stored email in the user info later overwrites this value.
                m_email.Text = prefilledEmailAddress;
            }

            // Move Window with LMB
            MouseMove += (b, e) => Cursor = ((System.Windows.Controls.UserControl)Resources["CursorSmallHand"]).Cursor;

            // DragMove only works while the left button is down, so it is called from the press
            // handler; the cursor switches to the grab hand for the drag.
            MouseLeftButtonDown += (b, e) =>
            {
                Cursor = ((System.Windows.Controls.UserControl)Resources["CursorGrabHand"]).Cursor;
                DragMove();
            };

            MouseLeftButtonUp += (b, e) => Cursor = ((System.Windows.Controls.UserControl)Resources["CursorSmallHand"]).Cursor;
        }

        /// <summary>
        /// Stored user values win over a prefilled address. textHasChanged is reset after the
        /// fields are filled because filling them raised TextChanged, which would otherwise
        /// suppress the lookup. The email text is then focused and fully selected so typing
        /// replaces it.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(CurrentUser.email))
            {
                m_email.Text = CurrentUser.email;
            }

            if (!string.IsNullOrEmpty(CurrentUser.firstName))
            {
                m_firstName.Text = CurrentUser.firstName;
            }

            if (!string.IsNullOrEmpty(CurrentUser.lastName))
            {
                m_lastName.Text = CurrentUser.lastName;
            }

            textBlockFeedback.Text = string.Empty;

            // With m_appName "X" and no different title, the heading becomes the window-title
            // entry, a space, then "X".
            var application = _differentApplicationTitle ?? m_appName;
            m_headingRegisterBig.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Window.Title") + " " + application;
            m_infoText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.Intro");
            textHasChanged = false;

            // Uses the stored address, not a prefilled one; if no address is stored, the lookup
            // only restores the intro text.
            LookForPreviousRegistration(CurrentUser.email);

            m_email.Focus();
            m_email.SelectAll();
        }

        /// <summary>
        /// The lookup runs only for an unedited, non-blank address that passes the regex and is not
        /// flagged as spam. On a worker thread it first asks about newsletter membership; a known
        /// address counts as success and is recorded in settings. Otherwise it runs the product
        /// check. textHasChanged is re-read after each network call so that stale results are not
        /// shown.
        /// </summary>
        private void LookForPreviousRegistration(string email)
        {
            if (!textHasChanged && !string.IsNullOrWhiteSpace(email) && InternetTools.IsEmailValidRegex(email) && !InternetTools.IsEmailSpam(email))
            {
                ThreadPool.QueueUserWorkItem(delegate
                {
                    if (m_lrm.IsRegisteredInNewsletter(email))
                    {
                        if(textHasChanged)
                        { return; }
                        Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate ()
                        {
                            if (m_infoText != null)
                            {
                                m_infoText.Visibility = Visibility.Visible;
                                m_infoText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Success.KnownCustomer");
                            }
                            ShowRegisteredSuccessfully(true, false);
                        }, null);
                    }
                    else
                    {
                        // A true result has already posted ShowRegisteredSuccessfully from inside
                        // CallCheckRegPhp; the texts posted below arrive later and replace its
                        // thanks message.
                        if (!textHasChanged && this.CallCheckRegPhp(true))
                        {
                            if(textHasChanged)
                            { return; }
                            Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate ()
                            {
                                if (m_infoText == null || textBlockFeedback == null)
                                {
                                    return;
                                }
                                m_infoText.Visibility = Visibility.Visible;
                                m_infoText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Success.AlreadyRegisteredForProduct");
                                textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Success.AlreadyRegisteredForProduct");
                            }, null);
                            return;
                        }
                    }
                });
            }
            else
            {
                // Reached when the lookup is skipped; it replaces the "checking" intro that
                // InitLanguage set.
                if (m_infoText == null)
                {
                    return;
                }
                m_infoText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.Intro");
            }
        }

        /// <summary>
        /// Runs once from the constructor. The intro text set here says a check is in progress, and
        /// Grid_Loaded or the lookup replaces it.
        /// </summary>
        private void InitLanguage()
        {
            Title = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Window.Title");
            m_infoText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.Intro.CheckingForAutomaticInternetActivation");
            m_emailText.Text = m_lang.GetEntry("AbCore.AbNewsletterAbo.EmailText");
            m_registerButtonNew.Content = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Button.Register");
            buttonCode.Content = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Button.RegisterUsingKey");
            textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.WaitingUntilOpenMailClick");
            m_unlockCodeText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.Code");

            m_unlockingText.Inlines.Clear();
            m_unlockingText.Inlines.Add(m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.UnlockingTextRequestSupport"));
            m_firstNameText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.FirstName");
            m_lastNameText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.LastName");
            buttonCancel.Content = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Button.Cancel");

            hyperlink_NoInternetConnection.Inlines.Clear();
            hyperlink_NoInternetConnection.Inlines.Add(m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Link.NoInternetConnection"));

            AgbTextBlock.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Checkbox.Terms");

            var runAgb = new Run(m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Link.Terms"));
            hyperlink_AGB.Inlines.Clear();
            hyperlink_AGB.Inlines.Add(runAgb);
            var runPrivacy = new Run(m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Link.PrivacyPolicy"));
            hyperlink_Privacy.Inlines.Clear();
            hyperlink_Privacy.Inlines.Add(runPrivacy);

            // The skip link is only shown when the static SkipEnabled flag is set.
            if (DrameLin.SkipEnabled)
            {
                var runSkip = new Run(m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Link.Skip"));
                m_skipRegText.Inlines.Clear();
                m_skipRegText.Inlines.Add(runSkip);
                m_skipRegTextBlock.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Passes fixed arguments straight to the manager; the window state is not consulted.
        /// </summary>
        public bool IsRegistered()
        {
            return m_lrm.IsRegistered(true, null, true);
        }

        /// <summary>
        /// The checks run in this order: the email check (shows feedback and focuses the box), then
        /// the terms checkbox, then the button state that m_email_TextChanged maintains. A worker
        /// then tries three steps in turn, stopping at the first that succeeds: the service's
        /// isActive query, the product check, and finally the activation-email request. cancel is
        /// only checked between steps, so a running network call is not interrupted.
        /// </summary>
        private void m_registerButton_Click(object sender, RoutedEventArgs e)
        {
            cancel = false;
            if (!CheckIsEmailOkayAndSetFeedback(true))
            { return; }

            if (!AgbCheckBox.IsChecked.HasValue || !AgbCheckBox.IsChecked.Value)
            {
                textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.TermsWarning");
                return;
            }

            if (m_registerButtonNew.IsEnabled)
            {
                // The id comes from the stored user info; email and names are taken from the input.
                CurrentUser = new AbUserInfo()
                {
                    abid = m_lrm.UserInfo.abid,
                    firstName = m_firstName.Text,
                    lastName = m_lastName.Text,
                    email = m_email.Text
                };

                // DoCancel is the only shown path that re-enables these controls.
                disableControls();

                buttonCancel.Visibility = Visibility.Visible;
                Cursor = Cursors.Wait;
                circularProgressBar.Visibility = Visibility.Visible;
                gridUnlockCode.Visibility = Visibility.Hidden;
                m_unlockCode.Visibility = Visibility.Visible;
                m_infoText.Visibility = Visibility.Hidden;

                ThreadPool.QueueUserWorkItem(delegate
                {
                    if (cancel)
                    { return; }
                    // The service base URL comes from settings or the default. The trailing slash
                    // is trimmed so exactly one slash precedes isActive. The email is
                    // percent-encoded, and a null email is sent as an empty value.
                    string ret = InternetTools.DownloadURL(m_settingsKeeper.GetValue(LiteRegistrationManager.SETTINGS_SERVICE_URL_KEY, LiteRegistrationManager.DEFAULT_SERVICE_URL).TrimEnd('/') + "/isActive?email=" + Uri.EscapeDataString(CurrentUser.email ?? string.Empty));
                    // An empty reply is treated as a failure, and the same cleanup as the cancel
                    // button is run on the UI thread.
                    if(string.IsNullOrEmpty(ret))
                    {
                        Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate ()
                        {
                            textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbBugReporter.failure");
                            DoCancel();
                        }, null);
                        return;
                    }
                    else
                    {
                        // The reply is trimmed and lowercased, so "True" or any longer reply
                        // containing "true" counts as an active address.
                        if(ret.Trim().ToLower().Contains("true"))
                        {
                            Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate ()
                            {
                                SaveUpdatedUserInfoToFile();

                                ShowRegisteredSuccessfully(true, false);

                                m_infoText.Visibility = Visibility.Visible;
                                m_infoText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Success.KnownCustomer");
                            }, null);
                            return;
                        }
                    }

                    if(cancel) { return; }

                    var isRegisteredProduct = CallCheckRegPhp(true);
                    if(isRegisteredProduct)
                    {
                        Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate ()
                        {
                            m_infoText.Visibility = Visibility.Visible;
                            m_infoText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Success.AlreadyRegisteredForProduct");
                            textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Success.AlreadyRegisteredForProduct");
                        }, null);
                        return;
                    }

                    if (cancel)
                    { return; }

                    // DifferentEmailTemplate is passed through unchanged.
                    var result = m_lrm.RequestRegistrationEmailWithActivationLink(CurrentUser, DifferentEmailTemplate);
                    Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate ()
                    {
                        // Only UP_LEVEL_APP_REQUEST falls through to saving and polling; every
                        // other result returns inside its branch.
                        if (result == RegistrationCodeQualifier.KNOWN_APP_REQUEST)
                        {
                            ShowRegisteredSuccessfully(true, false);
                            SaveUpdatedUserInfoToFile();
                            return;
                        }
                        else if (result == RegistrationCodeQualifier.UP_LEVEL_APP_REQUEST)
                        {
                            MessageBox.Show(m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.RequestValid.Notify"));
                            m_infoText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.RequestValid.Notify");
                        }
                        else if (result == RegistrationCodeQualifier.NO_INTERNET_ACCESS)
                        {
                            textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbNewsletterAbo.NeedInternetAccessToRegister");
                            SaveUpdatedUserInfoToFile();
                            return;
                        }
                        else
                        {
                            SaveUpdatedUserInfoToFile();
                            MessageBox.Show(m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.RequestInvalid") + "\n" + m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.SupportEmail"));
                            return;
                        }

                        // save user info
                        SaveUpdatedUserInfoToFile();
                        // The first poll runs after 2 seconds and then every 2 seconds, on a
                        // thread-pool thread through the object overload.
                        pollingTimer = new Timer(CallCheckRegPhp, null, 2000, 2000);
                    }, null);
                });
            }
            else
            {
                MessageBox.Show(m_lang.GetEntry("AbCore.AbNewsletterAbo.InvalidEmail"));
            }
            Cursor = Cursors.Arrow;
        }

        private void disableControls()
        {
            m_registerButtonNew.IsEnabled = false;
            innerGrid.IsEnabled = false;
            AgbCheckBox.IsEnabled = false;
        }

        private void enableControls()
        {
            m_registerButtonNew.IsEnabled = true;
            innerGrid.IsEnabled = true;
            AgbCheckBox.IsEnabled = true;
        }

        /// <summary>
        /// It reads text boxes, so it must run on the UI thread; every shown caller invokes it
        /// inside a dispatcher delegate. With no argument, the fields are copied into the manager's
        /// user info; otherwise that info is replaced. Either way the result is written through
        /// UserInfoHelper.
        /// </summary>
        private void SaveUpdatedUserInfoToFile(AbUserInfo ui = null)
        {
            if (ui == null)
            {
                m_lrm.UserInfo.email = m_email.Text;
                m_lrm.UserInfo.firstName = m_firstName.Text;
                m_lrm.UserInfo.lastName = m_lastName.Text;
            }
            else
            {
                m_lrm.UserInfo = ui;
            }
            UserInfoHelper.SetAndReturnUserInfoFromObrotiaFolderFile(m_lrm.UserInfo, false, null);
        }

        /// <summary>
        /// Has the TimerCallback signature so the polling timer can call it; it runs the check with
        /// firstCall false.
        /// </summary>
        public void CallCheckRegPhp(object firstCall)
        {
            CallCheckRegPhp(false);
        }

        /// <summary>
        /// Called from worker threads and from the timer, so every UI change is posted through the
        /// dispatcher. If cancel is set, the timer is stopped and cancel is cleared on the UI
        /// thread, and false is returned without a server call. A null CurrentUser also gives
        /// false. A valid result stops polling and posts success with the newsletter flag set.
        /// </summary>
        public bool CallCheckRegPhp(bool firstCall)
        {
            if (cancel)
            {
                Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate ()
                {
                    if (pollingTimer != null)
                    {
                        pollingTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                    cancel = false;
                }, null);
                return false;
            }

            var wasValid = false;
            if (CurrentUser != null)
            {
                wasValid = m_lrm.CallCheckRegPhp(CurrentUser.email, m_appName);
            }

            if (wasValid)
            {
                Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate ()
                {
                    if (pollingTimer != null)
                    {
                        pollingTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                    ShowRegisteredSuccessfully(true, true);
                }, null);
            }
            return wasValid;
        }

        /// <summary>
        /// Hides the progress UI. The check icon and thanks text appear only when the user did not
        /// skip; a skip shows the please-register text instead. Registration is recorded in
        /// settings when the first flag is true. Every call starts a new close timer of 4000 ms.
        /// </summary>
        private void ShowRegisteredSuccessfully(bool setRegisteredInSettingsKeeper, bool addToNewsletter)
        {
            RegistrationValid = true;

            if (buttonCancel != null)
            {
                buttonCancel.Visibility = Visibility.Hidden;
            }
            if (circularProgressBar != null)
            {
                circularProgressBar.Visibility = Visibility.Hidden;
            }
            if (gridUnlockCode != null)
            {
                gridUnlockCode.Visibility = Visibility.Hidden;
            }
            if (imageCheckIcon != null && DrameLin.UserSkippedRegistration == false)
            {
                imageCheckIcon.Visibility = Visibility.Visible;
            }

            if (textBlockFeedback != null && DrameLin.UserSkippedRegistration == false)
            {
                textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.ThanksForActivating");
            }

            if (textBlockFeedback != null && DrameLin.UserSkippedRegistration == true)
            {
                textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.PleaseRegister");
            }

            if (setRegisteredInSettingsKeeper)
            {
                if (m_lrm != null)
                {
                    m_lrm.DoRegisterInSettingsKeeper();
                }
            }

            if (gridUnlockCode != null)
            {
                gridUnlockCode.Visibility = Visibility.Hidden;
            }

            closeMeTimer = new Timer(closeMeTimerTick, null, 4000, 4000);
        }

        /// <summary>
        /// Timer callbacks run off the UI thread, so stopping the timer and Close are marshalled to
        /// the dispatcher.
        /// </summary>
        private void closeMeTimerTick(object state)
        {
            Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate ()
            {
                closeMeTimer.Change(Timeout.Infinite, Timeout.Infinite);
                Close();
            }, null);
        }

        /// <summary>
        /// The code is trimmed before validation. On success the window closes at once, without the
        /// close timer.
        /// </summary>
        private void m_unlockButton_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;

            if (m_lrm.Register(m_unlockCode.Text.Trim()) == false)
            {
                MessageBox.Show(m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Message.Code.Invalid"));
            }
            else
            {
                MessageBox.Show(m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Message.Code.Valid"));
                RegistrationValid = true;
                Close();
            }
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// The register button is enabled when the text matches the email regex or is empty; the
        /// empty case is caught later by the click's email check.
        /// </summary>
        private void m_email_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            textHasChanged = true;
            if (m_emailTextLostFocusFirstTime == true)
            {
                CheckIsEmailOkayAndSetFeedback();
            }
            m_registerButtonNew.IsEnabled = InternetTools.IsEmailValidRegex(m_email.Text) || string.IsNullOrEmpty(m_email.Text);

        }

        /// <summary>
        /// An empty or whitespace feedback string from the manager means the address is acceptable.
        /// Only a call from the register button writes the feedback and moves keyboard focus back
        /// to the box.
        /// </summary>
        private bool CheckIsEmailOkayAndSetFeedback(bool whileButtonPressed = false)
        {
            var strInvalidFeedback = m_lrm.EmailInvalidFeedback(m_email.Text);
            var isOkay = string.IsNullOrWhiteSpace(strInvalidFeedback);

            if (whileButtonPressed)
            {
                textBlockFeedback.Text = strInvalidFeedback;
                if (!isOkay)
                {
                    Keyboard.Focus(m_email);
                }
            }

            return isOkay;
        }

        /// <summary>
        /// Swaps the link and progress ring for the unlock-code grid, so a code can be entered
        /// without network access.
        /// </summary>
        private void hyperlink_NoInternetConnection_Click(object sender, RoutedEventArgs e)
        {
            m_link.Visibility = Visibility.Hidden;
            circularProgressBar.Visibility = Visibility.Hidden;
            gridUnlockCode.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The terms must be accepted first. A valid code records the registration in settings and
        /// closes the window after the usual four-second delay.
        /// </summary>
        private void buttonCode_Click(object sender, RoutedEventArgs e)
        {
            if (!AgbCheckBox.IsChecked.HasValue || !AgbCheckBox.IsChecked.Value)
            {
                textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.TermsWarning");
                return;
            }
            if (m_lrm.Register(m_unlockCode.Text))
            {
                textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.UnlockingText");
                ShowRegisteredSuccessfully(true, false);
            }
            else
            {
                textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Message.Code.Invalid");
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DoCancel();
        }

        /// <summary>
        /// Sets the shared cancel flag that workers check between steps, stops polling, and
        /// restores the controls that the register click disabled.
        /// </summary>
        private void DoCancel()
        {
            cancel = true;
            if (pollingTimer != null)
            {
                pollingTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
            enableControls();
            buttonCancel.Visibility = Visibility.Hidden;
            Cursor = Cursors.Arrow;
            circularProgressBar.Visibility = Visibility.Hidden;
            m_link.Visibility = Visibility.Visible;
        }

        private void m_email_LostFocus(object sender, RoutedEventArgs e)
        {
            m_emailTextLostFocusFirstTime = true;
        }

        /// <summary>
        /// Opens the German contact page when the culture string starts with "de" and the other
        /// page otherwise.
        /// </summary>
        private void m_unlockingText_Click(object sender, EventArgs e)
        {
            if (m_lang.LanguageCultureString.StartsWith("de"))
            {
                InternetTools.OpenURL("https://www.obrotia.de/kontakt.php");
            }
            else
            {
                InternetTools.OpenURL("https://www.obrotia.net/kontakt.php");
            }
        }

        /// <summary>
        /// Each read returns a new command. Setting cancel before Close lets pending worker steps
        /// and the polling timer stop at their next check.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return new InternalDelegateCommand(arg =>
                {
                    cancel = true;
                    Close();
                });
            }
        }

        public string DifferentEmailTemplate { get; set; }

        /// <summary>
        /// Reachability is tested with a 1000 ms limit before the browser is opened; otherwise a
        /// localized no-internet message is shown.
        /// </summary>
        private void hyperlink_AGB_Click(object sender, RoutedEventArgs e)
        {
            if(InternetTools.IsReachable(AgbLink, 1000, quietMode: false) == true)
            {
                InternetTools.OpenURL(m_lang.LanguageCultureString.StartsWith("de") ? AgbLink : AgbLinkEn);
            }
            else
            {
                MessageBox.Show(m_lang.GetEntry("AbCore.LiteReg.NoInternet.Agb"));
            }
        }

        private void hyperlink_Privacy_Click(object sender, RoutedEventArgs e)
        {
            if(InternetTools.IsReachable(PrivacyLink, 1000, quietMode: false))
            {
                InternetTools.OpenURL(m_lang.LanguageCultureString.StartsWith("de") ? PrivacyLink : PrivacyLinkEn);
            }
            else
            {
                MessageBox.Show(m_lang.GetEntry("AbCore.LiteReg.NoInternet.Privacy"));
            }
        }

        /// <summary>
        /// The static flag is set before ShowRegisteredSuccessfully, so that call shows the
        /// please-register text and no check icon. It still records the registration in settings
        /// and closes the window after four seconds.
        /// </summary>
        private void skipClick(object sender, RoutedEventArgs e)
        {
            DrameLin.UserSkippedRegistration = true;
            ShowRegisteredSuccessfully(true, false);
        }
    }

    /// <summary>
    /// Wraps a delegate as an ICommand; without a predicate, CanExecute always returns true.
    /// </summary>
    public class InternalDelegateCommand : ICommand
    {
        #region Fields

        readonly Action<object> _execute;
        readonly Predicate<object> _canExecute;

        #endregion // Fields

        #region Constructors

        public InternalDelegateCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public InternalDelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        #endregion // Constructors

        #region ICommand Members

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null ? true : _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
        /// <summary>
        /// Command sources re-query CanExecute only when this is called.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            // notify command source to relay-query of state
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }
        #endregion // ICommand Members
    }
}
