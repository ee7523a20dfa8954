/*
 * Maps between language entries of the form "Name - Region [code]" and their culture and region
 * codes, and lets a property grid offer those entries as a fixed drop-down.
 * LanguageSelectionConverter2 turns a chosen string into a LanguageSelection through its
 * single-string constructor, and turns a LanguageSelection back into its Language text.
 * LanguageSelection keeps three linked strings: the entry text, the bare culture code and the
 * region code. ExtractCulture and ExtractSubCulture parse both bracketed entries and plain culture
 * names such as "de-DE". GetLanguageFor runs that parsing over possibleLanguages to find the entry
 * for a code pair.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;

namespace AlbeLix.Language
{
    /// <summary>
    /// Type converter that presents LanguageSelection values as strings and limits editing to the
    /// entries returned by GetStandardValues.
    /// </summary>
    public class LanguageSelectionConverter2 : StringConverter
    {
        /// <summary>
        /// Returning true makes a property grid ask GetStandardValues for a list to show.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Accepts every source type, because ConvertFrom uses only ToString, so any non-null value
        /// can be turned into a LanguageSelection.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // The string is parsed by the LanguageSelection(string) constructor, and a null value
            // throws here because ToString is called on it. Text outside the standard list is
            // still parsed: "fr-CA" gives culture "fr" and subculture "CA", and keeps "fr-CA" as
            // Language.
            return new LanguageSelection(value.ToString());
        }

        /// <summary>
        /// Accepts every destination type; ConvertTo ignores destinationType, so a given value
        /// always converts to the same result.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return true;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // A null value passes through as null instead of reaching the cast below.
            if (value == null)
            {
                return null;
            }

            try
            {
                // For a LanguageSelection the entry text is returned, which is null when
                // GetLanguageFor found no match.
                return ((LanguageSelection) value).Language;
            }
            catch (Exception)
            {
                // Any other type makes the cast throw InvalidCastException, and the value is
                // handed back unchanged.
                return value;
            }
        }

        /// <summary>
        /// Entries use the same "Name [code]" and "Name - Region [code]" forms as
        /// possibleLanguages, so a picked entry parses back into a culture and a subculture in
        /// ConvertFrom.
        /// </summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(new[]
                {
                    "Afrikaans [af]",
                    "Afrikaans - South Africa [af-ZA]",
                    "Albanian [sq]",
                    "Albanian - Albania [sq-AL]",
                    "Arabic [ar]",
                    "Arabic - Algeria [ar-DZ]",
                    "Arabic - Bahrain [ar-BH]",
                    "Arabic - Egypt [ar-EG]",
                    "Arabic - Iraq [ar-IQ]",
                    "Arabic - Jordan [ar-JO]",
                    "Arabic - Kuwait [ar-KW]",
                    "Arabic - Lebanon [ar-LB]",
                    "Arabic - Libya [ar-LY]",
                    "Arabic - Morocco [ar-MA]",
                    "Arabic - Oman [ar-OM]",
                    "Arabic - Qatar [ar-QA]",
                    "Arabic - Saudi Arabia [ar-SA]",
                    "Arabic - Syria [ar-SY]",
                    "Arabic - Tunisia [ar-TN]",
                    "Arabic - United Arab Emirates [ar-AE]",
                    "Arabic - Yemen [ar-YE]",
                    "Armenian [hy]",
                    "Armenian - Armenia [hy-AM]",
                    "Azeri [az]",
                    "Azeri (Cyrillic) - Azerbaijan [az-AZ-Cyrl]",
                    "Azeri (Latin) - Azerbaijan [az-AZ-Latn]",
                    "Basque [eu]",
                    "Basque - Basque [eu-ES]",
                    "Belarusian [be]",
                    "Belarusian - Belarus [be-BY]",
                    "Bulgarian [bg]",
                    "Bulgarian - Bulgaria [bg-BG]",
                    "Catalan [ca]",
                    "Catalan - Catalan [ca-ES]",
                    "Chinese - Hong Kong SAR [zh-HK]",
                    "Chinese - Macao SAR [zh-MO]",
                    "Chinese - China [zh-CN]",
                    "Chinese (Simplified) [zh-CHS]",
                    "Chinese - Singapore [zh-SG]",
                    "Chinese - Taiwan [zh-TW]",
                    "Chinese (Traditional) [zh-CHT]",
                    "Croatian [hr]",
                    "Croatian - Croatia [hr-HR]",
                    "Czech [cs]",
                    "Czech - Czech Republic [cs-CZ]",
                    "Danish [da]",
                    "Danish - Denmark [da-DK]",
                    "Dhivehi [div]",
                    "Dhivehi - Maldives [div-MV]",
                    "Dutch [nl]",
                    "Dutch - Belgium [nl-BE]",
                    "Dutch - The Netherlands [nl-NL]",
                    "English [en]",
                    "English - Australia [en-AU]",
                    "English - Belize [en-BZ]",
                    "English - Canada [en-CA]",
                    "English - Caribbean [en-CB]",
                    "English - Ireland [en-IE]",
                    "English - Jamaica [en-JM]",
                    "English - New Zealand [en-NZ]",
                    "English - Philippines [en-PH]",
                    "English - South Africa [en-ZA]",
                    "English - Trinidad and Tobago [en-TT]",
                    "English - United Kingdom [en-GB]",
                    "English - United States [en-US]",
                    "English - Zimbabwe [en-ZW]",
                    "Estonian [et]",
                    "Estonian - Estonia [et-EE]",
                    "Faroese [fo]",
                    "Faroese - Faroe Islands [fo-FO]",
                    "Farsi [fa]",
                    "Farsi - Iran [fa-IR]",
                    "Finnish [fi]",
                    "Finnish - Finland [fi-FI]",
                    "French [fr]",
                    "French - Belgium [fr-BE]",
                    "French - Canada [fr-CA]",
                    "French - France [fr-FR]",
                    "French - Luxembourg [fr-LU]",
                    "French - Monaco [fr-MC]",
                    "French - Switzerland [fr-CH]",
                    "Galician [gl]",
                    "Galician - Galician [gl-ES]",
                    "Georgian [ka]",
                    "Georgian - Georgia [ka-GE]",
                    "German [de]",
                    "German - Austria [de-AT]",
                    "German - Germany [de-DE]",
                    "German - Liechtenstein [de-LI]",
                    "German - Luxembourg [de-LU]",
                    "German - Switzerland [de-CH]",
                    "Greek [el]",
                    "Greek - Greece [el-GR]",
                    "Gujarati [gu]",
                    "Gujarati - India [gu-IN]",
                    "Hebrew [he]",
                    "Hebrew - Israel [he-IL]",
                    "Hindi [hi]",
                    "Hindi - India [hi-IN]",
                    "Hungarian [hu]",
                    "Hungarian - Hungary [hu-HU]",
                    "Icelandic [is]",
                    "Icelandic - Iceland [is-IS]",
                    "Indonesian [id]",
                    "Indonesian - Indonesia [id-ID]",
                    "Italian [it]",
                    "Italian - Italy [it-IT]",
                    "Italian - Switzerland [it-CH]",
                    "Japanese [ja]",
                    "Japanese - Japan [ja-JP]",
                    "Kannada [kn]",
                    "Kannada - India [kn-IN]",
                    "Kazakh [kk]",
                    "Kazakh - Kazakhstan [kk-KZ]",
                    "Konkani [kok]",
                    "Konkani - India [kok-IN]",
                    "Korean [ko]",
                    "Korean - Korea [ko-KR]",
                    "Kyrgyz [ky]",
                    "Kyrgyz - Kyrgyzstan [ky-KG]",
                    "Latvian [lv]",
                    "Latvian - Latvia [lv-LV]",
                    "Lithuanian [lt]",
                    "Lithuanian - Lithuania [lt-LT]",
                    "Macedonian [mk]",
                    "Macedonian - Former Yugoslav Republic of Macedonia [mk-MK]",
                    "Malay [ms]",
                    "Malay - Brunei [ms-BN]",
                    "Malay - Malaysia [ms-MY]",
                    "Marathi [mr]",
                    "Marathi - India [mr-IN]",
                    "Mongolian [mn]",
                    "Mongolian - Mongolia [mn-MN]",
                    "Norwegian [no]",
                    "Norwegian (Bokm�l) - Norway [nb-NO]",
                    "Norwegian (Nynorsk) - Norway [nn-NO]",
                    "Polish [pl]",
                    "Polish - Poland [pl-PL]",
                    "Portuguese [pt]",
                    "Portuguese - Brazil [pt-BR]",
                    "Portuguese - Portugal [pt-PT]",
                    "Punjabi [pa]",
                    "Punjabi - India [pa-IN]",
                    "Romanian [ro]",
                    "Romanian - Romania [ro-RO]",
                    "Russian [ru]",
                    "Russian - Russia [ru-RU]",
                    "Sanskrit [sa]",
                    "Sanskrit - India [sa-IN]",
                    "Serbian (Cyrillic) - Serbia [sr-SP-Cyrl]",
                    "Serbian (Latin) - Serbia [sr-SP-Latn]",
                    "Slovak [sk]",
                    "Slovak - Slovakia [sk-SK]",
                    "Slovenian [sl]",
                    "Slovenian - Slovenia [sl-SI]",
                    "Spanish [es]",
                    "Spanish - Argentina [es-AR]",
                    "Spanish - Bolivia [es-BO]",
                    "Spanish - Chile [es-CL]",
                    "Spanish - Colombia [es-CO]",
                    "Spanish - Costa Rica [es-CR]",
                    "Spanish - Dominican Republic [es-DO]",
                    "Spanish - Ecuador [es-EC]",
                    "Spanish - El Salvador [es-SV]",
                    "Spanish - Guatemala [es-GT]",
                    "Spanish - Honduras [es-HN]",
                    "Spanish - Mexico [es-MX]",
                    "Spanish - Nicaragua [es-NI]",
                    "Spanish - Panama [es-PA]",
                    "Spanish - Paraguay [es-PY]",
                    "Spanish - Peru [es-PE]",
                    "Spanish - Puerto Rico [es-PR]",
                    "Spanish - Spain [es-ES]",
                    "Spanish - Uruguay [es-UY]",
                    "Spanish - Venezuela [es-VE]",
                    "Swahili [sw]",
                    "Swahili - Kenya [sw-KE]",
                    "Swedish [sv]",
                    "Swedish - Finland [sv-FI]",
                    "Swedish - Sweden [sv-SE]",
                    "Syriac [syr]",
                    "Syriac - Syria [syr-SY]",
                    "Tamil [ta]",
                    "Tamil - India [ta-IN]",
                    "Tatar [tt]",
                    "Tatar - Russia [tt-RU]",
                    "Telugu [te]",
                    "Telugu - India [te-IN]",
                    "Thai [th]",
                    "Thai - Thailand [th-TH]",
                    "Turkish [tr]",
                    "Turkish - Turkey [tr-TR]",
                    "Ukrainian [uk]",
                    "Ukrainian - Ukraine [uk-UA]",
                    "Urdu [ur]",
                    "Urdu - Pakistan [ur-PK]",
                    "Uzbek [uz]",
                    "Uzbek (Cyrillic) - Uzbekistan [uz-UZ-Cyrl]",
                    "Uzbek (Latin) - Uzbekistan [uz-UZ-Latn]",
                    "Vietnamese [vi]",
                    "Vietnamese - Vietnam [vi-VN]"
                });
        }

        /// <summary>
        /// True limits the grid to the listed entries, so a user cannot type free text into the
        /// property.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
    }

    /// <summary>
    /// Language choice held as three strings, which each constructor sets together: the display
    /// entry, the culture code and the region code. The setters of Culture, Language and Subculture
    /// change only their own field, so assigning one property directly leaves the other two as they
    /// were.
    /// </summary>
    public class LanguageSelection
    {
        /// <summary>
        /// Entry text that matches CULTURE_DEFAULT and SUBCULTURE_DEFAULT below.
        /// </summary>
        public const string LANGUAGE_DEFAULT = "English - United States [en-US]";
        public const string CULTURE_DEFAULT = "en";
        public const string SUBCULTURE_DEFAULT = "US";

        /// <summary>
        /// Lookup table that GetLanguageFor searches in order. Entry order decides which entry
        /// becomes the culture-only fallback, so "English [en]" is found before the regional
        /// English entries. The array is public, static and not readonly, so replacing or editing
        /// it changes lookups for every instance.
        /// </summary>
        public static string[] possibleLanguages = new[]{
            "Afrikaans [af]",
            "Afrikaans - South Africa [af-ZA]",
            "Albanian [sq]",
            "Albanian - Albania [sq-AL]",
            "Arabic [ar]",
            "Arabic - Algeria [ar-DZ]",
            "Arabic - Bahrain [ar-BH]",
            "Arabic - Egypt [ar-EG]",
            "Arabic - Iraq [ar-IQ]",
            "Arabic - Jordan [ar-JO]",
            "Arabic - Kuwait [ar-KW]",
            "Arabic - Lebanon [ar-LB]",
            "Arabic - Libya [ar-LY]",
            "Arabic - Morocco [ar-MA]",
            "Arabic - Oman [ar-OM]",
            "Arabic - Qatar [ar-QA]",
            "Arabic - Saudi Arabia [ar-SA]",
            "Arabic - Syria [ar-SY]",
            "Arabic - Tunisia [ar-TN]",
            "Arabic - United Arab Emirates [ar-AE]",
            "Arabic - Yemen [ar-YE]",
            "Armenian [hy]",
            "Armenian - Armenia [hy-AM]",
            "Azeri [az]",
            "Azeri (Cyrillic) - Azerbaijan [az-AZ-Cyrl]",
            "Azeri (Latin) - Azerbaijan [az-AZ-Latn]",
            "Basque [eu]",
            "Basque - Basque [eu-ES]",
            "Belarusian [be]",
            "Belarusian - Belarus [be-BY]",
            "Bulgarian [bg]",
            "Bulgarian - Bulgaria [bg-BG]",
            "Catalan [ca]",
            "Catalan - Catalan [ca-ES]",
            "Chinese - Hong Kong SAR [zh-HK]",
            "Chinese - Macao SAR [zh-MO]",
            "Chinese - China [zh-CN]",
            "Chinese (Simplified) [zh-CHS]",
            "Chinese - Singapore [zh-SG]",
            "Chinese - Taiwan [zh-TW]",
            "Chinese (Traditional) [zh-CHT]",
            "Croatian [hr]",
            "Croatian - Croatia [hr-HR]",
            "Czech [cs]",
            "Czech - Czech Republic [cs-CZ]",
            "Danish [da]",
            "Danish - Denmark [da-DK]",
            "Dhivehi [div]",
            "Dhivehi - Maldives [div-MV]",
            "Dutch [nl]",
            "Dutch - Belgium [nl-BE]",
            "Dutch - The Netherlands [nl-NL]",
            "English [en]",
            "English - Australia [en-AU]",
            "English - Belize [en-BZ]",
            "English - Canada [en-CA]",
            "English - Caribbean [en-CB]",
            "English - Ireland [en-IE]",
            "English - Jamaica [en-JM]",
            "English - New Zealand [en-NZ]",
            "English - Philippines [en-PH]",
            "English - South Africa [en-ZA]",
            "English - Trinidad and Tobago [en-TT]",
            "English - United Kingdom [en-GB]",
            "English - United States [en-US]",
            "English - Zimbabwe [en-ZW]",
            "Estonian [et]",
            "Estonian - Estonia [et-EE]",
            "Faroese [fo]",
            "Faroese - Faroe Islands [fo-FO]",
            "Farsi [fa]",
            "Farsi - Iran [fa-IR]",
            "Finnish [fi]",
            "Finnish - Finland [fi-FI]",
            "French [fr]",
            "French - Belgium [fr-BE]",
            "French - Canada [fr-CA]",
            "French - France [fr-FR]",
            "French - Luxembourg [fr-LU]",
            "French - Monaco [fr-MC]",
            "French - Switzerland [fr-CH]",
            "Galician [gl]",
            "Galician - Galician [gl-ES]",
            "Georgian [ka]",
            "Georgian - Georgia [ka-GE]",
            "German [de]",
            "German - Austria [de-AT]",
            "German - Germany [de-DE]",
            "German - Liechtenstein [de-LI]",
            "German - Luxembourg [de-LU]",
            "German - Switzerland [de-CH]",
            "Greek [el]",
            "Greek - Greece [el-GR]",
            "Gujarati [gu]",
            "Gujarati - India [gu-IN]",
            "Hebrew [he]",
            "Hebrew - Israel [he-IL]",
            "Hindi [hi]",
            "Hindi - India [hi-IN]",
            "Hungarian [hu]",
            "Hungarian - Hungary [hu-HU]",
            "Icelandic [is]",
            "Icelandic - Iceland [is-IS]",
            "Indonesian [id]",
            "Indonesian - Indonesia [id-ID]",
            "Italian [it]",
            "Italian - Italy [it-IT]",
            "Italian - Switzerland [it-CH]",
            "Japanese [ja]",
            "Japanese - Japan [ja-JP]",
            "Kannada [kn]",
            "Kannada - India [kn-IN]",
            "Kazakh [kk]",
            "Kazakh - Kazakhstan [kk-KZ]",
            "Konkani [kok]",
            "Konkani - India [kok-IN]",
            "Korean [ko]",
            "Korean - Korea [ko-KR]",
            "Kyrgyz [ky]",
            "Kyrgyz - Kyrgyzstan [ky-KG]",
            "Latvian [lv]",
            "Latvian - Latvia [lv-LV]",
            "Lithuanian [lt]",
            "Lithuanian - Lithuania [lt-LT]",
            "Macedonian [mk]",
            "Macedonian - Former Yugoslav Republic of Macedonia [mk-MK]",
            "Malay [ms]",
            "Malay - Brunei [ms-BN]",
            "Malay - Malaysia [ms-MY]",
            "Marathi [mr]",
            "Marathi - India [mr-IN]",
            "Mongolian [mn]",
            "Mongolian - Mongolia [mn-MN]",
            "Norwegian [no]",
            "Norwegian (Bokm�l) - Norway [nb-NO]",
            "Norwegian (Nynorsk) - Norway [nn-NO]",
            "Polish [pl]",
            "Polish - Poland [pl-PL]",
            "Portuguese [pt]",
            "Portuguese - Brazil [pt-BR]",
            "Portuguese - Portugal [pt-PT]",
            "Punjabi [pa]",
            "Punjabi - India [pa-IN]",
            "Romanian [ro]",
            "Romanian - Romania [ro-RO]",
            "Russian [ru]",
            "Russian - Russia [ru-RU]",
            "Sanskrit [sa]",
            "Sanskrit - India [sa-IN]",
            "Serbian (Cyrillic) - Serbia [sr-SP-Cyrl]",
            "Serbian (Latin) - Serbia [sr-SP-Latn]",
            "Slovak [sk]",
            "Slovak - Slovakia [sk-SK]",
            "Slovenian [sl]",
            "Slovenian - Slovenia [sl-SI]",
            "Spanish [es]",
            "Spanish - Argentina [es-AR]",
            "Spanish - Bolivia [es-BO]",
            "Spanish - Chile [es-CL]",
            "Spanish - Colombia [es-CO]",
            "Spanish - Costa Rica [es-CR]",
            "Spanish - Dominican Republic [es-DO]",
            "Spanish - Ecuador [es-EC]",
            "Spanish - El Salvador [es-SV]",
            "Spanish - Guatemala [es-GT]",
            "Spanish - Honduras [es-HN]",
            "Spanish - Mexico [es-MX]",
            "Spanish - Nicaragua [es-NI]",
            "Spanish - Panama [es-PA]",
            "Spanish - Paraguay [es-PY]",
            "Spanish - Peru [es-PE]",
            "Spanish - Puerto Rico [es-PR]",
            "Spanish - Spain [es-ES]",
            "Spanish - Uruguay [es-UY]",
            "Spanish - Venezuela [es-VE]",
            "Swahili [sw]",
            "Swahili - Kenya [sw-KE]",
            "Swedish [sv]",
            "Swedish - Finland [sv-FI]",
            "Swedish - Sweden [sv-SE]",
            "Syriac [syr]",
            "Syriac - Syria [syr-SY]",
            "Tamil [ta]",
            "Tamil - India [ta-IN]",
            "Tatar [tt]",
            "Tatar - Russia [tt-RU]",
            "Telugu [te]",
            "Telugu - India [te-IN]",
            "Thai [th]",
            "Thai - Thailand [th-TH]",
            "Turkish [tr]",
            "Turkish - Turkey [tr-TR]",
            "Ukrainian [uk]",
            "Ukrainian - Ukraine [uk-UA]",
            "Urdu [ur]",
            "Urdu - Pakistan [ur-PK]",
            "Uzbek [uz]",
            "Uzbek (Cyrillic) - Uzbekistan [uz-UZ-Cyrl]",
            "Uzbek (Latin) - Uzbekistan [uz-UZ-Latn]",
            "Vietnamese [vi]",
            "Vietnamese - Vietnam [vi-VN]" };

        /// <summary>
        /// Returns the shared static array itself, so changes made to its elements through this
        /// property affect every LanguageSelection.
        /// </summary>
        public string[] PossibleLanguages
        {
            get
            {
                return LanguageSelection.possibleLanguages;
            }
        }

        private string culture = CULTURE_DEFAULT;
        private string language = LANGUAGE_DEFAULT;
        private string subculture = SUBCULTURE_DEFAULT;

        public string Culture
        {
            get { return culture; }
            set { culture = value; }
        }

        public string Language
        {
            get { return language; }
            set { language = value; }
        }

        /// <summary>
        /// Two-letter region code, or "" when the source had no dash; GetLanguageFor treats "" as a
        /// request to match on culture only.
        /// </summary>
        public string Subculture
        {
            get { return subculture; }
            set { subculture = value; }
        }

        public LanguageSelection()
        {
            // Fills all three fields from the calling thread's UI culture, so the result depends
            // on which thread constructs the object.
            SetLanguageFromCurrentUserSetting();
        }

        /// <summary>
        /// Stores the three values as given, with no parsing and no check that they agree.
        /// </summary>
        public LanguageSelection(string culture, string language, string subculture)
        {
            this.culture = culture;
            this.language = language;
            this.subculture = subculture;
        }

        /// <summary>
        /// Parses culture and subculture out of the entry and keeps the text as Language even if it
        /// is not in possibleLanguages. Example: "German - Austria [de-AT]" gives "de" and "AT".
        /// </summary>
        public LanguageSelection(string language)
        {
            this.language = language;
            culture = ExtractCulture(language);
            subculture = ExtractSubCulture(language);
        }

        /// <summary>
        /// Looks up the entry for a code pair. subculture must not be null, because GetLanguageFor
        /// reads its Length, and a culture that is not in the list leaves Language null.
        /// </summary>
        public LanguageSelection(string culture, string subculture)
        {
            this.culture = culture;
            this.subculture = subculture;
            language = GetLanguageFor(culture, subculture);
        }

        /// <summary>
        /// Example: a UI culture named "de-DE" gives culture "de", subculture "DE" and Language
        /// "German - Germany [de-DE]". The invariant culture has the name "", for which
        /// ExtractCulture falls back to "en" and ExtractSubCulture returns "", so Language becomes
        /// "English [en]".
        /// </summary>
        public void SetLanguageFromCurrentUserSetting()
        {
            culture = ExtractCulture(Thread.CurrentThread.CurrentUICulture.Name);
            subculture = ExtractSubCulture(Thread.CurrentThread.CurrentUICulture.Name);

            // A UI culture whose code is absent from possibleLanguages, for example "ga-IE",
            // leaves language null, and ToString then returns null.
            language = GetLanguageFor(culture, subculture);
        }

        /// <summary>
        /// Returns the culture code from either a bare culture name or a list entry. Any exception
        /// inside, including one from a null or too-short input, yields CULTURE_DEFAULT ("en").
        /// </summary>
        public static string ExtractCulture(string language)
        {
            try
            {
                // Bare culture name: the code before the first dash, so "en-US" gives "en" and
                // "kok-IN" gives "kok". A name shorter than two characters throws.
                if (!language.Contains("[")) return language.Substring(0, 2) + language.Split('-')[0].Substring(2);
                // In "English [en]" the text after '[' is "en]", which loses its ']'.
                if (!language.Contains("-")) return language.Split('[')[1].TrimEnd(']');

                // A bracketed entry that contains a dash: the piece holding '[' carries the code
                // that comes before the code's first dash.
                var split = language.Split('-');
                // Four pieces come from an entry with a dash in the name and a three-part code.
                // For example, "Azeri (Cyrillic) - Azerbaijan [az-AZ-Cyrl]" splits into "Azeri
                // (Cyrillic) ", " Azerbaijan [az", "AZ" and "Cyrl]", so index 1 holds "[az".
                if (split.Length == 4)
                {
                    return split[split.Length - 3].Split('[')[1];
                }
                else
                {
                    // With three pieces, "English - United States [en-US]" gives index 1, " United
                    // States [en", and so "en". With two pieces, "Chinese (Simplified) [zh-CHS]"
                    // gives index 0, "Chinese (Simplified) [zh", and so "zh".
                    return split[split.Length - 2].Split('[')[1];
                }
            }
            catch (Exception)
            {
            }
            // Reached only when parsing threw, for example for "", "e" or null.
            return CULTURE_DEFAULT;
        }

        /// <summary>
        /// Takes the first two characters after the last dash, so "en-US" and "... [en-US]" both
        /// give "US"; a list entry with a script suffix, "... [sr-SP-Latn]", gives the region
        /// "SP" before it. No dash, a null input or a piece shorter than two characters gives "".
        /// </summary>
        private string ExtractSubCulture(string language)
        {
            try
            {
                if (!language.Contains("-")) return "";
                var split = language.Split('-');
                return split[split.Length == 4 ? 2 : split.Length - 1].Substring(0, 2);
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Returns the entry that matches both codes, else the first entry that matches the culture
        /// alone, else null. Example: ("en", "GB") first keeps "English [en]" as the fallback and
        /// then replaces it with "English - United Kingdom [en-GB]"; ("en", "") returns "English
        /// [en]"; ("de", "XX") returns "German [de]".
        /// </summary>
        private string GetLanguageFor(string culture, string subculture)
        {
            string possibleLanguage = null;
            // Every entry is parsed on each call, and the loop never stops early, so every lookup
            // scans the whole list.
            foreach (var lang in possibleLanguages)
            {
                string extractedCulture = "";
                string extractedSubCulture = "";
                extractedCulture = ExtractCulture(lang);
                extractedSubCulture = ExtractSubCulture(lang);

                // The fallback is set once, by the first culture match in list order.
                if (possibleLanguage == null && extractedCulture.Equals(culture)) possibleLanguage = lang;

                // subculture is read before the culture test, so a null subculture throws on the
                // first entry. When several entries match both codes, the later one wins.
                if (subculture.Length > 0 && extractedCulture.Equals(culture) && extractedSubCulture.Equals(subculture)) possibleLanguage = lang;
            }
            return possibleLanguage;
        }

        /// <summary>
        /// Returns the entry text, which is null when GetLanguageFor found no match.
        /// </summary>
        public override string ToString()
        {
            return language;
        }
    }
}
