using System.ComponentModel;
using BelbeTia;

namespace AbGui
{
    /// <summary>
    /// Texts of the AbGui notifications, filled for the current language like AbApi.LanguageStrings.
    /// </summary>
    public class LanguageStrings
    {
        public const string Prefix = "AbCore.AbGui.";

        static LanguageStrings _instance = null;

        static LanguageStrings()
        {
            // Built anew for the next reader after the language changes.
            G.CurrentLanguageChanged += (e, o) => { _instance = null; };
        }

        public static LanguageStrings Instance
        {
            get
            {
                if (_instance == null)
                {
                    var instance = new LanguageStrings();
                    LanguageFactory.FillInstance(typeof(LanguageStrings), instance, Prefix);
                    _instance = instance;
                }
                return _instance;
            }
        }

        // LANGUAGE STRINGS BELOW

        [German("Das Programm wird gerade gewartet. Einige Funktionen stehen vorübergehend nicht zur Verfügung.")]
        [DefaultValue("The program is being maintained. Some functions are not available for a while.")]
        public string MaintainanceMessage { get; set; }
    }
}
