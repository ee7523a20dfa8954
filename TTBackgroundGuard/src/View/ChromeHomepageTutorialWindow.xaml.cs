/*
 * Shows a tutorial window that can be dragged by its header and closes on its OK button.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace TTBackgroundGuard.View
{
    public partial class ChromeHomepageTutorialWindow : Window
    {
        public ChromeHomepageTutorialWindow()
        {
            InitializeComponent();
            Activate();

            // Only the header element starts a window drag.
            HeaderBackground.MouseLeftButtonDown += OnMoveWindow;
        }

        private void OnMoveWindow(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove is only valid while the left button is held, so the drag is attempted
                // only in the normal state and while the window is active.
                if (WindowState == WindowState.Normal && IsActive &&
                    (e.LeftButton == MouseButtonState.Pressed))
                {
                    DragMove();
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
                // Any DragMove failure is rethrown as InvalidOperationException with a fixed
                // message, and the caught exception is not attached as an inner exception.
                throw new InvalidOperationException("DragMoveFail");
            }
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
