using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MalwareTerminator.Entities;
using MalwareTerminator.Sources;
using MalwareTerminator.Views.ViewModel;
using AbGui;
using MalwareTerminator.Views.Forms;
using BelbeTia;

namespace MalwareTerminator.Views
{
	/// <summary>
	/// Interaction logic for Overview.xaml
	/// </summary>
	public partial class Overview : UserControl
	{
		private readonly OverviewModel _model = OverviewModel.Instance;
		
		public Overview()
		{
			this.InitializeComponent();
			this.DataContext = _model;
		}

		private void RescanClick(object sender, RoutedEventArgs e)
		{
			CrapSource.Instance.Scan();
		}

		private void RemoveSelectedClick(object sender, RoutedEventArgs e)
		{
			// This does not remove anything itself; the flag change makes BrowserWaitControl start
			// its wait model.
			_model.ShouldRemove = true;
		}

		private void SelectAllClick(object sender, RoutedEventArgs e)
		{
			foreach (KeyValuePair<CrapDefinition, CrapListItem> item in CrapSource.Instance.List)
			{
				// This only sets the flag, so pressing it again cannot unselect anything.
				item.Value.ShouldBeRemoved = true;
			}
		}

        private void Link_Ignore_Toolbar(object sender, RoutedEventArgs e)
        {
            // The button's DataContext must be a list entry of type KeyValuePair<CrapDefinition,
            // CrapListItem>; anything else throws InvalidCastException.
            KeyValuePair<CrapDefinition, CrapListItem> item = (KeyValuePair<CrapDefinition, CrapListItem>)((Button)sender).DataContext;
            CrapDefinition d = item.Key;
            OverviewModel.Instance.IgnoreToolbarDef = d;
        }
     
        void ToolbarCantBeFound(object sender, RoutedEventArgs e)
        {
            new MissingToolbarForm().ShowDialog();
        }
    }
}
