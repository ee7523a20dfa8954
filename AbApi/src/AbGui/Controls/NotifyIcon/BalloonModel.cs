using System.ComponentModel;
using System.Windows.Input;

namespace AbGui.Controls.NotifyIcon
{
    /// <summary>
    /// The data a notification balloon shows: its text, an optional main button and the key under
    /// which the user can ignore this kind of notification.
    /// </summary>
    public class BalloonModel : INotifyPropertyChanged
    {
        string _text;
        bool _isMainButtonVisible;
        string _buttonText;
        ICommand _buttonCommand;
        ICommand _closeCommand;
        string _uniqueIgnoreKey;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Text { get { return _text; } set { _text = value; NotifyPropertyChanged("Text"); } }

        public bool IsMainButtonVisible { get { return _isMainButtonVisible; } set { _isMainButtonVisible = value; NotifyPropertyChanged("IsMainButtonVisible"); } }

        public string ButtonText { get { return _buttonText; } set { _buttonText = value; NotifyPropertyChanged("ButtonText"); } }

        public ICommand ButtonCommand { get { return _buttonCommand; } set { _buttonCommand = value; NotifyPropertyChanged("ButtonCommand"); } }

        /// <summary>
        /// Run when the balloon is closed; null closes it through NotificationScheduler.
        /// </summary>
        public ICommand CloseCommand { get { return _closeCommand; } set { _closeCommand = value; NotifyPropertyChanged("CloseCommand"); } }

        /// <summary>
        /// The settings key that marks this kind of notification as ignored; null offers no ignoring.
        /// </summary>
        public string UniqueIgnoreKey { get { return _uniqueIgnoreKey; } set { _uniqueIgnoreKey = value; NotifyPropertyChanged("UniqueIgnoreKey"); } }

        void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
