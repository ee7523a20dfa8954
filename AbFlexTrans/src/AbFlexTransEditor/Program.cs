/*
 * Editor entry point: builds the form from the command-line arguments and runs it, skipping the
 * message loop when no form comes back.
 */
namespace AbFlexTransEditor {
    using System;
    using System.Windows.Forms;

    internal static class Program {
        [STAThread]
        private static void Main(string[] args) {
            Application.EnableVisualStyles();
            EditorForm form = EditorForm.FromArguments(args);
            if (form != null) {
                Application.Run(form);
            }
        }
    }
}
