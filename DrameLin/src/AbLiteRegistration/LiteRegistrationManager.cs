using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Xml.Linq;
using AbFlexTrans;
using AlbeLix.Internet;
using DrameLin;
using ZenviRio;

namespace AbLiteRegistration
{
    /// <summary>
    /// The free registration of a program: the state kept in the program's settings and the requests
    /// to the registration service. The service's address is the setting "RegistrationServiceUrl";
    /// it answers &lt;Registration success="true|false" qualifier="…"/&gt;, and only success="true"
    /// counts.
    /// </summary>
    public class LiteRegistrationManager
    {
        public const string SETTINGS_SERVICE_URL_KEY = "RegistrationServiceUrl";
        public const string DEFAULT_SERVICE_URL = "http://127.0.0.1:8089/registration/";

        private readonly LanguageInfo m_lang;
        private readonly SettingsKeeper m_settingsKeeper;
        private readonly string m_affiliate;
        private readonly string m_appName;
        private readonly string m_displayAppName;

        public LiteRegistrationManager(LanguageInfo lang, SettingsKeeper settingsKeeper, string affiliate, string appName)
            : this(lang, settingsKeeper, affiliate, appName, appName)
        {
        }

        /// <summary>
        /// displayAppName is the name the activation email shows.
        /// </summary>
        public LiteRegistrationManager(LanguageInfo lang, SettingsKeeper settingsKeeper, string affiliate, string appName, string displayAppName)
        {
            m_lang = lang;
            m_settingsKeeper = settingsKeeper;
            m_affiliate = affiliate;
            m_appName = appName;
            m_displayAppName = displayAppName;
            UserInfo = UserInfoHelper.SetAndReturnUserInfoFromObrotiaFolderFile(null, true, null);
        }

        /// <summary>
        /// The stored details of the user.
        /// </summary>
        public AbUserInfo UserInfo { get; set; }

        /// <summary>
        /// True when a registration was stored in the settings, or when the service confirms the
        /// email (usedNonDefaultEmail, else the user's) in the newsletter or as registered for this
        /// program, for the checks asked for.
        /// </summary>
        public bool IsRegistered(bool bckgrCheckNewsletter, string usedNonDefaultEmail, bool bckgrCheckClickedDB)
        {
            if (m_settingsKeeper.GetValue(Constants.SETTINGS_LITEREG_KEY, "") == Constants.SETTINGS_LITEREG_VALUE_PERFORMED)
                return true;

            var email = usedNonDefaultEmail ?? UserInfo.email;
            if (String.IsNullOrWhiteSpace(email))
                return false;
            return (bckgrCheckNewsletter && IsRegisteredInNewsletter(email)) || (bckgrCheckClickedDB && CallCheckRegPhp(email, m_appName));
        }

        public bool IsRegisteredInNewsletter(string email)
        {
            return Succeeded(Ask("newsletter", "email", email));
        }

        /// <summary>
        /// Whether the email is registered for appName (its activation link was clicked).
        /// </summary>
        public bool CallCheckRegPhp(string email, string appName)
        {
            return Succeeded(Ask("check", "email", email, "app", appName));
        }

        /// <summary>
        /// Asks the service to send the user the activation email, written from emailTemplate when
        /// given.
        /// </summary>
        public RegistrationCodeQualifier RequestRegistrationEmailWithActivationLink(AbUserInfo user, string emailTemplate)
        {
            var answer = Ask("request", "email", user.email, "firstName", user.firstName, "lastName", user.lastName, "abid", user.abid,
                "app", m_appName, "displayApp", m_displayAppName, "language", m_lang.LanguageCultureString, "template", emailTemplate);
            if (answer == null)
                return RegistrationCodeQualifier.NO_INTERNET_ACCESS;

            RegistrationCodeQualifier qualifier;
            if (Succeeded(answer) && Enum.TryParse((string)answer.Attribute("qualifier"), out qualifier)
                && (qualifier == RegistrationCodeQualifier.KNOWN_APP_REQUEST || qualifier == RegistrationCodeQualifier.UP_LEVEL_APP_REQUEST))
                return qualifier;
            return RegistrationCodeQualifier.INVALID_REQUEST;
        }

        /// <summary>
        /// Whether the service accepts the unlock code for this program.
        /// </summary>
        public bool Register(string code)
        {
            return Succeeded(Ask("register", "code", code, "email", UserInfo.email, "app", m_appName));
        }

        /// <summary>
        /// Stores that the registration was performed.
        /// </summary>
        public void DoRegisterInSettingsKeeper()
        {
            m_settingsKeeper.SetEntry(Constants.SETTINGS_LITEREG_KEY, Constants.SETTINGS_LITEREG_VALUE_PERFORMED);
        }

        /// <summary>
        /// "" for a usable address; otherwise the text telling the user so.
        /// </summary>
        public string EmailInvalidFeedback(string email)
        {
            if (InternetTools.IsEmailValidRegex(email) && !InternetTools.IsEmailSpam(email))
                return "";
            return m_lang.GetEntry("AbCore.AbNewsletterAbo.InvalidEmail") ?? "Please enter a valid email address.";
        }

        /// <summary>
        /// Posts the names and values (and the affiliate) to the service's action. The answer's root
        /// element; an empty one for an answer that is no such XML; null when no answer came.
        /// </summary>
        private XElement Ask(string action, params string[] namesAndValues)
        {
            var data = new NameValueCollection { { "affiliate", m_affiliate ?? "" } };
            for (int i = 0; i < namesAndValues.Length; i += 2)
                data.Add(namesAndValues[i], namesAndValues[i + 1] ?? "");
            var url = m_settingsKeeper.GetValue(SETTINGS_SERVICE_URL_KEY, DEFAULT_SERVICE_URL).TrimEnd('/') + "/" + action;
            try
            {
                using (var webClient = new WebClient())
                {
                    return XDocument.Parse(Encoding.UTF8.GetString(webClient.UploadValues(url, data))).Root;
                }
            }
            catch (WebException ex) when (ex.Response == null)
            {
                return null;
            }
            catch (Exception)
            {
                return new XElement("Registration");
            }
        }

        private static bool Succeeded(XElement answer)
        {
            return answer != null && (string)answer.Attribute("success") == "true";
        }
    }
}
