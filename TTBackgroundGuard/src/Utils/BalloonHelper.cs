/*
 * Turns watcher detections into tray balloons that offer to undo a change. Each public Notify
 * method builds a GenericRevertModel subtype whose ButtonCommand runs the given revert action and
 * then closes the balloon. The action runs at once, or, when the browser must be closed first and
 * is running, it is handed to a WaitSingleBrowserWindow that runs it later. ShowBalloon moves the
 * work onto the WPF dispatcher, and GetBalloonByModel picks the view by the model's exact type.
 * Shortcut notices are deduplicated per file path through a shared static list, and an entry
 * leaves that list when its balloon's revert or close command runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using AbGui.Commands;
using TTBackgroundGuard.Balloons;
using TTBackgroundGuard.Balloons.Models;
using TTBackgroundGuard.View;
using TTCommons;
using TTCommons.Utils;

namespace TTBackgroundGuard.Utils
{
    class BalloonHelper
    {
        /// <summary>
        /// Paths of shortcuts whose balloon is still pending. The list is static, so it is shared
        /// by every call, and each access locks on the list itself.
        /// </summary>
        private static List<string> _shortcuts = new List<string>();

        public static void NotifyHomepageChanged(BrowserType browserType, string homepage, bool requireBrowserClose, Action revertDelegate)
        {
            ShowBalloon(new HomepageChangedModel(browserType, homepage)
            {
                ButtonCommand = new DelegateCommand(o =>
                {
                    // The browser is checked when the button is clicked, not when the change was
                    // found. A browser that was closed in between therefore gets its revert at
                    // once.
                    if (requireBrowserClose && InstallManager.IsBrowserActive(browserType))
                    {
                        // From here the wait window owns the revert and invokes revertDelegate
                        // once the browser has gone.
                        new WaitSingleBrowserWindow(browserType, revertDelegate).Show();
                    }
                    else
                    {
                        revertDelegate.Invoke();                        
                    }
                    // This runs in both branches, so with the wait window open the balloon
                    // disappears while the revert is still pending.
                    MalwareTerminator.TrayManager.Singleton.CloseBalloon();
                })
            });
        }

        public static void NotifySearchProviderAdded(BrowserType browserType, string searchProviderName, bool requireBrowserClose, Action revertDelegate)
        {
            ShowBalloon(new SearchProviderAddedModel(browserType, searchProviderName)
            {
                ButtonCommand = new DelegateCommand(o =>
                {
                    // This is the same click-time check as for homepages. When requireBrowserClose
                    // is false, the revert always runs straight away.
                    if (requireBrowserClose && InstallManager.IsBrowserActive(browserType))
                    {
                        new WaitSingleBrowserWindow(browserType, revertDelegate).Show();
                    }
                    else
                    {
                        revertDelegate.Invoke();
                    }
                    
                    MalwareTerminator.TrayManager.Singleton.CloseBalloon();
                })
            });
        }

        public static void NotifyShortcutChanged(BrowserType browserType, string file, string arguments, Action revertDelegate)
        {
            // Also guards against the several Changed events one shortcut write can raise. Locked,
            // since watcher threads add while the UI thread removes.
            lock (_shortcuts)
            {
                if (_shortcuts.Contains(file))
                {
                    return;
                }
                _shortcuts.Add(file);
            }
            var model = new ShortcutChangedModel(browserType, file, arguments)
            {
                ButtonCommand = new DelegateCommand(o =>
                {
                    // The path is freed before the revert runs, so a later change to the same file
                    // can raise a new balloon.
                    lock (_shortcuts) _shortcuts.Remove(file);
                    revertDelegate.Invoke();
                    MalwareTerminator.TrayManager.Singleton.CloseBalloon();
                })
            };

            // Wraps the model's existing close command so that dismissing the balloon also frees
            // the path. The old command still runs afterwards, so the model must already supply a
            // CloseCommand.
            var OldCommand = model.CloseCommand;
            model.CloseCommand = new DelegateCommand(o =>
            {
                lock (_shortcuts) _shortcuts.Remove(file);
                OldCommand.Execute(o);
            });
            
            ShowBalloon(model);
        }

        private static void ShowBalloon(GenericRevertModel model)
        {
            // BeginInvoke queues the UI work and returns at once, so the calling thread is not
            // blocked. The balloon control is then created on the dispatcher thread, where WPF
            // controls must live.
            Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
            {
                var balloon = GetBalloonByModel(model);
                if (balloon != null)
                {
                    // The balloon is shown through the shared tray manager with a slide animation.
                    MalwareTerminator.TrayManager.Singleton.Balloon(balloon, 0, System.Windows.Controls.Primitives.PopupAnimation.Slide, false);
                }
            }));
            
        }

        private static System.Windows.Controls.UserControl GetBalloonByModel(GenericRevertModel model)
        {
            // Matching uses exact type equality, not "is". A subclass of one of these models
            // therefore gets no view.
            if (model.GetType() == typeof(HomepageChangedModel))
                return new HomepageChangedBalloon
                {
                    DataContext = model
                };

            if (model.GetType() == typeof(SearchProviderAddedModel))
                return new SearchProviderAddedBalloon
                {
                    DataContext = model
                };

            if (model.GetType() == typeof(ShortcutChangedModel))
                return new ShortcutArgumentBalloon
                {
                    DataContext = model
                };
            // Any other model type gets null, and ShowBalloon then shows nothing.
            return null;
        }
    }
}
