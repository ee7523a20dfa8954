/*
 * Supplies a fixed, closed list of language choices for a string property edited through a
 * TypeDescriptor-based editor such as a property grid. Each choice is a display name followed by
 * its culture tag in square brackets. A choice is either a neutral language, like "German [de]",
 * or a language with a region, like "German - Germany [de-DE]". The property receives the whole
 * chosen string, bracketed tag included.
 */
using System.ComponentModel;

namespace AbFlexTransEditor {
    /// <summary>
    /// Derives from StringConverter, so text converts to and from the property unchanged and only
    /// the list of standard values is added.
    /// </summary>
    internal class LanguageSelectionConverter : StringConverter {
        /// <summary>
        /// Returning true tells the editor to offer the values from GetStandardValues as a
        /// drop-down.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
            return true;
        }

        /// <summary>
        /// Builds a new array on each call. The editor shows the entries in this order, grouped by
        /// language and usually with the neutral entry first. Some tags carry a script or an older
        /// form, such as az-AZ-Latn, sr-SP-Cyrl or zh-CHS, so splitting such a tag on dashes gives
        /// more than two parts or an unusual second part.
        /// </summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
            return new StandardValuesCollection(new string[] { "Afrikaans [af]", "Afrikaans - South Africa [af-ZA]", "Albanian [sq]", "Albanian - Albania [sq-AL]", "Arabic [ar]", "Arabic - Algeria [ar-DZ]", "Arabic - Bahrain [ar-BH]", "Arabic - Egypt [ar-EG]", "Arabic - Iraq [ar-IQ]", "Arabic - Jordan [ar-JO]", "Arabic - Kuwait [ar-KW]", "Arabic - Lebanon [ar-LB]", "Arabic - Libya [ar-LY]", "Arabic - Morocco [ar-MA]", "Arabic - Oman [ar-OM]", "Arabic - Qatar [ar-QA]", "Arabic - Saudi Arabia [ar-SA]", "Arabic - Syria [ar-SY]", "Arabic - Tunisia [ar-TN]", "Arabic - United Arab Emirates [ar-AE]", "Arabic - Yemen [ar-YE]", "Armenian [hy]", "Armenian - Armenia [hy-AM]", "Azeri [az]", "Azeri (Cyrillic) - Azerbaijan [az-AZ-Cyrl]", "Azeri (Latin) - Azerbaijan [az-AZ-Latn]", "Basque [eu]", "Basque - Basque [eu-ES]", "Belarusian [be]", "Belarusian - Belarus [be-BY]", "Bulgarian [bg]", "Bulgarian - Bulgaria [bg-BG]", "Catalan [ca]", "Catalan - Catalan [ca-ES]", "Chinese - Hong Kong SAR [zh-HK]", "Chinese - Macao SAR [zh-MO]", "Chinese - China [zh-CN]", "Chinese (Simplified) [zh-CHS]", "Chinese - Singapore [zh-SG]", "Chinese - Taiwan [zh-TW]", "Chinese (Traditional) [zh-CHT]", "Croatian [hr]", "Croatian - Croatia [hr-HR]", "Czech [cs]", "Czech - Czech Republic [cs-CZ]", "Danish [da]", "Danish - Denmark [da-DK]", "Dhivehi [div]", "Dhivehi - Maldives [div-MV]", "Dutch [nl]", "Dutch - Belgium [nl-BE]", "Dutch - The Netherlands [nl-NL]", "English [en]", "English - Australia [en-AU]", "English - Belize [en-BZ]", "English - Canada [en-CA]", "English - Caribbean [en-CB]", "English - Ireland [en-IE]", "English - Jamaica [en-JM]", "English - New Zealand [en-NZ]", "English - Philippines [en-PH]", "English - South Africa [en-ZA]", "English - Trinidad and Tobago [en-TT]", "English - United Kingdom [en-GB]", "English - United States [en-US]", "English - Zimbabwe [en-ZW]", "Estonian [et]", "Estonian - Estonia [et-EE]", "Faroese [fo]", "Faroese - Faroe Islands [fo-FO]", "Farsi [fa]", "Farsi - Iran [fa-IR]", "Finnish [fi]", "Finnish - Finland [fi-FI]", "French [fr]", "French - Belgium [fr-BE]", "French - Canada [fr-CA]", "French - France [fr-FR]", "French - Luxembourg [fr-LU]", "French - Monaco [fr-MC]", "French - Switzerland [fr-CH]", "Galician [gl]", "Galician - Galician [gl-ES]", "Georgian [ka]", "Georgian - Georgia [ka-GE]", "German [de]", "German - Austria [de-AT]", "German - Germany [de-DE]", "German - Liechtenstein [de-LI]", "German - Luxembourg [de-LU]", "German - Switzerland [de-CH]", "Greek [el]", "Greek - Greece [el-GR]", "Gujarati [gu]", "Gujarati - India [gu-IN]", "Hebrew [he]", "Hebrew - Israel [he-IL]", "Hindi [hi]", "Hindi - India [hi-IN]", "Hungarian [hu]", "Hungarian - Hungary [hu-HU]", "Icelandic [is]", "Icelandic - Iceland [is-IS]", "Indonesian [id]", "Indonesian - Indonesia [id-ID]", "Italian [it]", "Italian - Italy [it-IT]", "Italian - Switzerland [it-CH]", "Japanese [ja]", "Japanese - Japan [ja-JP]", "Kannada [kn]", "Kannada - India [kn-IN]", "Kazakh [kk]", "Kazakh - Kazakhstan [kk-KZ]", "Konkani [kok]", "Konkani - India [kok-IN]", "Korean [ko]", "Korean - Korea [ko-KR]", "Kyrgyz [ky]", "Kyrgyz - Kyrgyzstan [ky-KG]", "Latvian [lv]", "Latvian - Latvia [lv-LV]", "Lithuanian [lt]", "Lithuanian - Lithuania [lt-LT]", "Macedonian [mk]", "Macedonian - Former Yugoslav Republic of Macedonia [mk-MK]", "Malay [ms]", "Malay - Brunei [ms-BN]", "Malay - Malaysia [ms-MY]", "Marathi [mr]", "Marathi - India [mr-IN]", "Mongolian [mn]", "Mongolian - Mongolia [mn-MN]", "Norwegian [no]", "Norwegian (BokmÃ¥l) - Norway [nb-NO]", "Norwegian (Nynorsk) - Norway [nn-NO]", "Polish [pl]", "Polish - Poland [pl-PL]", "Portuguese [pt]", "Portuguese - Brazil [pt-BR]", "Portuguese - Portugal [pt-PT]", "Punjabi [pa]", "Punjabi - India [pa-IN]", "Romanian [ro]", "Romanian - Romania [ro-RO]", "Russian [ru]", "Russian - Russia [ru-RU]", "Sanskrit [sa]", "Sanskrit - India [sa-IN]", "Serbian (Cyrillic) - Serbia [sr-SP-Cyrl]", "Serbian (Latin) - Serbia [sr-SP-Latn]", "Slovak [sk]", "Slovak - Slovakia [sk-SK]", "Slovenian [sl]", "Slovenian - Slovenia [sl-SI]", "Spanish [es]", "Spanish - Argentina [es-AR]", "Spanish - Bolivia [es-BO]", "Spanish - Chile [es-CL]", "Spanish - Colombia [es-CO]", "Spanish - Costa Rica [es-CR]", "Spanish - Dominican Republic [es-DO]", "Spanish - Ecuador [es-EC]", "Spanish - El Salvador [es-SV]", "Spanish - Guatemala [es-GT]", "Spanish - Honduras [es-HN]", "Spanish - Mexico [es-MX]", "Spanish - Nicaragua [es-NI]", "Spanish - Panama [es-PA]", "Spanish - Paraguay [es-PY]", "Spanish - Peru [es-PE]", "Spanish - Puerto Rico [es-PR]", "Spanish - Spain [es-ES]", "Spanish - Uruguay [es-UY]", "Spanish - Venezuela [es-VE]", "Swahili [sw]", "Swahili - Kenya [sw-KE]", "Swedish [sv]", "Swedish - Finland [sv-FI]", "Swedish - Sweden [sv-SE]", "Syriac [syr]", "Syriac - Syria [syr-SY]", "Tamil [ta]", "Tamil - India [ta-IN]", "Tatar [tt]", "Tatar - Russia [tt-RU]", "Telugu [te]", "Telugu - India [te-IN]", "Thai [th]", "Thai - Thailand [th-TH]", "Turkish [tr]", "Turkish - Turkey [tr-TR]", "Ukrainian [uk]", "Ukrainian - Ukraine [uk-UA]", "Urdu [ur]", "Urdu - Pakistan [ur-PK]", "Uzbek [uz]", "Uzbek (Cyrillic) - Uzbekistan [uz-UZ-Cyrl]", "Uzbek (Latin) - Uzbekistan [uz-UZ-Latn]", "Vietnamese [vi]", "Vietnamese - Vietnam [vi-VN]" });
        }

        /// <summary>
        /// Returning true marks the list as complete, so the editor offers a pick-only list instead
        /// of free text entry.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) {
            return true;
        }
    }
}
