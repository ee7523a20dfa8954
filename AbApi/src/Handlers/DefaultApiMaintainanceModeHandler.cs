/*
 * Shows a maintenance notification from an API reply element as a balloon popup on the UI thread,
 * optionally with a button that opens a URL and with a per-key cap on how often it appears. The
 * element's attributes drive everything: showUi gates display, hard or force override disabled UI
 * notifications, url plus buttontext add the button, and ignorekey and timeskey become prefixed
 * storage keys. When nothing is shown, the text is only logged.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using AbGui;
using AlbeLix.Internet;
using System.Windows;
using System.Windows.Controls;
using AbFlexTrans;
using AlbeLix.Collections;
using AbGui.Commands;
using BelbeTia;
using AbGui.Controls.NotifyIcon;
using AbGui.NotifyIcon;
using System.Threading;
using System.Windows.Threading;

namespace AbApi.Handlers
{
    public class DefaultApiMaintainanceModeHandler
    {
        #region virtual methods: HANDLESTUFF
        /// <summary>
        /// Called for MaintainanceMode element, override for custom handling
        /// </summary>
        public virtual void HandleElementMaintainanceMode(object sender, XElement xml)
        {
            AbApiCall api = sender as AbApiCall;


            // Only the presence of showUi is checked; its value is ignored.
            if (xml.Attribute("showUi") != null)
            {
                if (api.UiNotifications || xml.Attribute("hard") != null || xml.Attribute("force") != null)
                {
                    string msg = xml.Value;
                    if (string.IsNullOrWhiteSpace(msg))
                    {
                        msg = AbGui.LanguageStrings.Instance.MaintainanceMessage;
                    }

                    // display popup
                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                        try
                        {
                            var ctrl = new DefaultNotificationPopup();
                            var model = new BalloonModel();
                            model.Text = msg;
                            model.IsMainButtonVisible = false;
                            if (xml.Attribute("url") != null)
                            {
                                var url = xml.Attribute("url").Value;
                                var validurl = true;
                                // The Uri constructor decides validity; a relative or malformed
                                // string throws, and the popup is then shown without a button.
                                try
                                {
                                    var uri = new Uri(url);
                                }
                                catch (Exception)
                                {
                                    validurl = false;
                                }

                                if (validurl && (xml.Attribute("buttontext") != null))
                                {
                                    model.IsMainButtonVisible = true;
                                    model.ButtonText = xml.Attribute("buttontext").Value;
                                    model.ButtonCommand = new DelegateCommand(e =>
                                    {
                                        InternetTools.OpenURL(url);
                                        NotificationScheduler.Instance.CloseBalloon();
                                    });
                                }
                            }

                            if ((xml.Attribute("ignorekey") != null) && (!string.IsNullOrEmpty(xml.Attribute("ignorekey").Value)))
                            {
                                model.UniqueIgnoreKey = "TextMessageIgnore." + xml.Attribute("ignorekey").Value;
                            }

                            // show popup? - check how often shown before (for ignore after x shown)
                            int showTimes = -2;
                            string showTimesKey = null;
                            if (xml.Attribute("timeskey") != null)
                            {
                                showTimesKey = "TextMessageTimesKey." + xml.Attribute("timeskey").Value;
                                if (!string.IsNullOrEmpty(xml.Attribute("timeskey").Value) &&
                                    (xml.Attribute("showOnlyTimes") != null)
                                    && (!string.IsNullOrEmpty(xml.Attribute("showOnlyTimes").Value)))
                                {
                                    #region count how often the popup was shown
                                    // An unparsable showOnlyTimes leaves -1, which turns off the
                                    // cap while shows are still counted.
                                    var onlyTimes = -1;
                                    try { onlyTimes = int.Parse(xml.Attribute("showOnlyTimes").Value); }
                                    catch (Exception) { }

                                    showTimes = G.Store.Get<int>(showTimesKey, -2);
                                    // Example: showOnlyTimes="3" with a stored count of 3 returns
                                    // here without showing anything; a stored count of 2 becomes 3
                                    // and the popup appears.
                                    if ((onlyTimes >= 0) && (showTimes >= onlyTimes))
                                    {
                                        // times countr reached for default notification - exit!
                                        return;
                                    }
                                    if (showTimes < 0)
                                        showTimes = 0;

                                    showTimes++;
                                    #endregion
                                }
                            }

                            ctrl.DataContext = model;
                            NotificationScheduler.Instance.Balloon(ctrl, 0, System.Windows.Controls.Primitives.PopupAnimation.Slide, false);

                            // The new count is stored only after Balloon returns without throwing,
                            // so a failed display does not use up a show.
                            if ((showTimesKey != null) && (showTimes > 0))
                            {
                                G.Store.Set<int>(showTimesKey, showTimes);
                            }
                        }
                        catch (Exception)
                        {
                            // If building or showing the balloon fails, the message falls back to
                            // a plain message box, and then the exception is rethrown on the
                            // dispatcher.
                            MessageBox.Show(msg, G.S.AppName);
                            throw;
                        }
                    }));
                    return;
                }
            }

            // Reached when showUi is absent, or when UI notifications are off and neither hard nor
            // force is set.
            BelbeTia.G.log("UINotifications off: TextMessage from API: " + xml.Value);
        }
        #endregion
    }
}
