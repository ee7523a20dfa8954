using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Diagnostics;
using BelbeTia;
using System.IO;
using ZenviRio;
using MalwareTerminator.Sources;

namespace MalwareTerminator.Views
{
	/// <summary>
	/// Interaction logic for SettingsView.xaml
	/// </summary>
	public partial class SettingsView : UserControl
	{
		public SettingsView()
		{
			this.InitializeComponent();
		}

		private void Link_Click(object sender, EventArgs e)
		{ 
			this.Cursor = Cursors.Wait;
			// The wait cursor is shown for the whole CheckForUpdates call.
			App.CheckForUpdates(false);
			this.Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Opens the folder holding the log file.
		/// </summary>
		private void Link_Click_1(object sender, EventArgs e)
		{
			// Open logdate folder
			AbGui.Helper.CreateProcess(System.IO.Path.GetDirectoryName(BelbeTia.G.GetLogFilePath()));	
		}

		private void Link_Click_Language_Missing(object sender, EventArgs e)
		{
			this.Cursor = Cursors.Wait;
			
			// Open editor
			string editor = System.IO.Path.Combine(BelbeTia.G.GetAppDirectory(), "AbFlexTransEditor.exe");
			try
			{
				// Open an empty editor
				if (!File.Exists(G.GetLocalAppDataLangPath() + "default.lang"))
				{
					// With no default.lang yet, the editor starts with just the "default" argument
					// instead of a file path.
					Process.Start(editor, "default");
				}
				else // Open an editor with the current language
				{
					Process.Start(editor, "filepath=\"" + G.GetLocalAppDataLangPath() + "default.lang\" appName=\"" + G.S.AppName + "\" showinstructions=true");
				}
			}
			catch (System.ComponentModel.Win32Exception)
			{ 
				// User cancele UAC pop-up. DO NOTHING
			}
			
			this.Cursor = Cursors.Arrow;
		}

        private void Link_Reset_Ignored_Definitions(object sender, RoutedEventArgs e)
        {
            // Rescans only when the reset reports true, so previously ignored items appear in the
            // list again.
            if (DefinitionSource.ResetIgnoredDefinitions())
            {
                CrapSource.Instance.Scan();
            }
        }
	}
}
