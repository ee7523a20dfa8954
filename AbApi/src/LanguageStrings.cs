/*
 * Holds the AbApi texts for the current language as one shared, bindable object.
 * LanguageFactory.FillInstance sets each text property from the type's attributes under Prefix.
 * ResetInstance refills the shared object and then raises PropertyChanged for every public
 * instance property, so bindings that hold Instance pick up the new language without being
 * rebound. The first read of Instance creates the object and subscribes to language changes, and
 * every later change runs ResetInstance again.
 */
using System;
using System.Linq;
using BelbeTia;
using System.ComponentModel;
using System.Reflection;

namespace AbApi
{
    public class LanguageStrings : INotifyPropertyChanged
    {
        public const string Prefix = "AbCore.AbApi.";

        #region singleton
        static LanguageStrings _instance = null;
        public static LanguageStrings Instance
        {
            get
            {
                // The language-change handler is attached only on the first read. Later
                // ResetInstance calls refill the same instance without adding handlers.
                if (_instance == null)
                {
                    // With no instance yet, ResetInstance builds one; the constructor already
                    // fills it, and ResetInstance fills it a second time before notifying.
                    ResetInstance();
                    G.CurrentLanguageChanged += (e, o) => { ResetInstance(); };
                }
                return _instance;
            }

            // Assigning an instance makes every bound property refresh.
            set
            {
                // value must not be null, because the next line notifies through it right away.
                _instance = value;
                _instance.NotifyAllPropertyChanged();
            }
        }

        /// <summary>
        /// Fills the instance (built on first use) with texts for the current language and notifies
        /// bindings.
        /// </summary>
        public static void ResetInstance()
        {
            // Keeping the existing object rather than building a new one means anything already
            // bound to it keeps seeing the current texts.
            _instance = _instance ?? new LanguageStrings();
            BelbeTia.LanguageFactory.FillInstance(typeof(LanguageStrings), _instance, Prefix);
            _instance.NotifyAllPropertyChanged();
        }
        #endregion


        public LanguageStrings()
        {
            // The constructor itself replaces the singleton, so any new LanguageStrings becomes
            // Instance.
            _instance = this;
            // At this point _instance is this object, so the fill targets the object under
            // construction; the m_properties field initializer has already run.
            BelbeTia.LanguageFactory.FillInstance(typeof(LanguageStrings), _instance, Prefix);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// PropertyChanged is null while nothing is subscribed, hence the check.
        /// </summary>
        void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }


        /// <summary>
        /// The list holds only the public instance properties, because Instance is static and
        /// m_properties is a field. A language switch therefore raises PropertyChanged once for
        /// each of the 13 texts, such as "HardUpdate" and "NetworkIssueText".
        /// </summary>
        void NotifyAllPropertyChanged()
        {
            foreach (var prop in m_properties)
            {
                this.NotifyPropertyChanged(prop);
            }
        }


        /// <summary>
        /// All public instance property names, used to raise change notifications for every text.
        /// </summary>
        public string[] m_properties = typeof(LanguageStrings).GetProperties(BindingFlags.Instance | BindingFlags.Public).Select(item => item.Name).ToArray();

        // LANGUAGE STRINGS BELOW


        #region new

        [German("Ein kritischer Fehler in dem Programm erfordert ein Update. Möchten Sie jetzt updaten?")]
        [DefaultValue("A critical error in the software requires an update. Do you want to update now?")]
        public string HardUpdate { get; set; }

        [German("Wollen Sie diese Update-Nachricht in Zukunft ignorieren?")]
        [DefaultValue("Do you want to ignore this update message in the future?")]
        public string HardUpdateIgnore { get; set; }

        [German("Bitte stellen Sie sicher, dass dieses Programm das Internet erreichen kann, klicken Sie dann auf 'Nochmal versuchen'")]
        [DefaultValue("Ensure that this program can access the internet, then click here to try again.")]
        public string EnsureInternetWorksThenTryAgain { get; set; }

        /// <summary>
        /// Has no German attribute, so German users presumably see this default text.
        /// </summary>
        [DefaultValue("Ignore this type of notification")]
        public string IgnoreThisTypeOfNotification { get; set; }

        [German("Neue Version")]
        [DefaultValue("New Version")]
        public string NeueVersion { get; set; }

        [German("Jetzt das Programm beenden und das Update herunterladen und installieren")]
        [DefaultValue("Close the program, download the update and install it")]
        public string InstallButtonTooltip { get; set; }

        [German("Update installieren")]
        [DefaultValue("Install")]
        public string InstallUpdate { get; set; }

        /// <summary>
        /// Both texts keep {0} as a format placeholder, so a translation that drops it loses the
        /// value formatted into it.
        /// </summary>
        [German("Version {0} ignorieren, wenn automatisch nach Updates gesucht wird")]
        [DefaultValue("Ignore version {0} when automatically looking for updates")]
        public string IgnoreVersionXwhenLookingForAutoUpdates { get; set; }

        [German("Bitte bestätigen Sie")]
        [DefaultValue("Please confirm")]
        public string ConfirmAction { get; set; }

        [German("Browser öffnen, um die Datei aus dem Login-Bereich herunterzuladen")]
        [DefaultValue("Open a browser to download the file from login area")]
        public string DownloadFromLoginAreaTooltip { get; set; }

        [German("Zum Login-Bereich")]
        [DefaultValue("Go to web-login")]
        public string GoToWebLoginArea { get; set; }

        [German("Die Sprachdateien wurde aktualisiert!")]
        [DefaultValue("Language files were updated!")]
        public string LanguageFileUpdated { get; set; }

        /// <summary>
        /// The texts are auto-properties whose setters raise nothing, so a change reaches bindings
        /// only through ResetInstance or the Instance setter.
        /// </summary>
        [German("Problem beim Zugriff auf das Internet. Vielleicht ein Firewall-Problem?")]
        [DefaultValue("Problem accessing the internet - did you prevent access to the internet with a firewall?")]
        public string NetworkIssueText { get; set; }

        #endregion
    }
}
