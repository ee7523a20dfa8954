namespace AbFlexTransEditor {
    using System.ComponentModel;
    using System.IO;
    using System.Windows.Forms;

    using AbFlexTrans;

    /// <summary>
    /// The editor window: a property grid over the language file's language and program, and a
    /// button that writes the file back.
    /// </summary>
    public class EditorForm : Form {
        public EditorForm(LanguageInfo language, string fileName, string appName, bool showInstructions) {
            this.Text = "AbFlexTrans Editor - " + (appName ?? fileName);
            this.Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = new LanguageFile(language) });
            Button save = new Button { Text = "Save", Dock = DockStyle.Bottom };
            save.Click += (sender, e) => AbFlexTrans.WriteToFile(language, fileName);
            this.Controls.Add(save);
            if (showInstructions) {
                this.Controls.Add(new Label { Text = "Choose language and program, then Save.", Dock = DockStyle.Top });
            }
        }

        /// <summary>
        /// Takes the arguments the settings view passes: "default" (a new default.lang in the
        /// working folder) or filepath="…" appName="…" showinstructions=true. Null when the file
        /// cannot be read; the reason is shown.
        /// </summary>
        public static EditorForm FromArguments(string[] args) {
            string fileName = "default.lang";
            string appName = null;
            bool showInstructions = false;
            foreach (string arg in args) {
                int equals = arg.IndexOf('=');
                string name = equals < 0 ? arg : arg.Substring(0, equals).ToLower();
                string value = equals < 0 ? "" : arg.Substring(equals + 1).Trim('"');
                if (name == "filepath") {
                    fileName = value;
                } else if (name == "appname") {
                    appName = value;
                } else if (name == "showinstructions") {
                    showInstructions = value == "true";
                }
            }

            LanguageInfo language = new LanguageInfo();
            if (File.Exists(fileName)) {
                string errorMessage = "";
                language = AbFlexTrans.LoadFromFile(fileName, ref errorMessage);
                if (language == null) {
                    MessageBox.Show(errorMessage, fileName);
                    return null;
                }
            }

            return new EditorForm(language, fileName, appName, showInstructions);
        }

        /// <summary>
        /// What the grid shows: the language and the program, each a choice from its list.
        /// </summary>
        private class LanguageFile {
            private readonly LanguageInfo language;

            public LanguageFile(LanguageInfo language) {
                this.language = language;
            }

            [TypeConverter(typeof(LanguageSelectionConverter))]
            public string Language {
                get { return this.language.LanguageName; }

                set { this.language.LanguageName = value; }
            }

            [TypeConverter(typeof(ProgramSelectionConverter))]
            public string Program {
                get { return this.language.Program; }

                set { this.language.Program = value; }
            }
        }
    }
}
