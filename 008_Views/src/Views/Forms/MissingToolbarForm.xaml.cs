using System.Windows;

namespace MalwareTerminator.Views.Forms
{
    /// <summary>
    /// Tells the user what to do when a toolbar is not found.
    /// </summary>
    public partial class MissingToolbarForm : Window
    {
        public MissingToolbarForm()
        {
            InitializeComponent();
        }
    }
}
