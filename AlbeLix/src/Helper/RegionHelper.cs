/*
 * Tells whether the machine's current region belongs to one of three fixed groups by looking up
 * the three-letter ISO code of RegionInfo.CurrentRegion in the matching static list. The lists are
 * readonly references but still mutable, so any code that adds or removes codes changes what every
 * later check returns.
 */
namespace AlbeLix.Helper
{
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// supports a programmer by location related features
    /// </summary>
    public class RegionHelper
    {
        /// <summary>
        ///     list of in English, three-letter abbreviation of
        ///     South American countries (ISO 3166-1 alpha-3, 1st attempt)
        /// </summary>
        public static readonly List<string> SouthAmericaStrings = new List<string>()
        {
            "ARG",
            "BOL",
            "BRA",
            "CHL",
            "COL",
            "ECU",
            "FLK",
            "GUF",
            "GUY",
            "PRY",
            "PER",
            "SUR",
            "URY",
            "VEN"
        };

        /// <summary>
        ///     list of in English, three-letter abbreviation of
        ///     Central American countries (ISO 3166-1 alpha-3, 1st attempt)
        /// </summary>
        public static readonly List<string> CentralAmericaStrings = new List<string>()
        {
            "BLZ",
            "CRI",
            "SLV",
            "GTM",
            "HND",
            "MEX",
            "NIC",
            "PAN"
        };

        /// <summary>
        ///     list of in English, three-letter abbreviation of
        ///     members of European Union (ISO 3166-1 alpha-3, 1st attempt)
        /// </summary>
        public static readonly List<string> EuropeanUnionStrings = new List<string>()
        {
            "AUT",
            "BEL",
            "BGR",
            "CYP",
            "CZE",
            "DEU",
            "DNK",
            "ESP",
            "EST",
            "FIN",
            "FRA",
            "GRC",
            "HRV",
            "HUN",
            "IRL",
            "ITA",
            "LTU",
            "LUX",
            "LVA",
            "MLT",
            "NLD",
            "POL",
            "PRT",
            "ROU",
            "SVK",
            "SVN",
            "SWE"
        };

        /// <summary>
        /// checks if the user/programmer is in South America
        /// determined with RegionInfo, which is set under Windows 7 - Region - Location
        /// </summary>
        /// <returns>IsSouthAmerica</returns>
        public static bool IsSouthAmerica()
        {
            // CurrentRegion comes from the system's regional configuration, so a machine set to
            // another region answers for that region no matter where it physically is.
            var ri = RegionInfo.CurrentRegion;

            // List.Contains uses ordinal, case-sensitive string equality, which matches because
            // ThreeLetterISORegionName is uppercase; for example, Brazil yields "BRA" and returns
            // true.
            return SouthAmericaStrings.Contains(ri.ThreeLetterISORegionName);
        }

        /// <summary>
        /// checks if the user/programmer is in Central America
        /// determined with RegionInfo, which is set under Windows 7 - Region - Location
        /// </summary>
        /// <returns>IsCentralAmerica</returns>
        public static bool IsCentralAmerica()
        {
            var ri = RegionInfo.CurrentRegion;

            // Same lookup against the Central American list. The groups share no codes, so "MEX"
            // returns true here and false from IsSouthAmerica.
            return CentralAmericaStrings.Contains(ri.ThreeLetterISORegionName);
        }

        /// <summary>
        /// checks if the user/programmer is in one of the members of the European Union.
        /// determined with RegionInfo, which is set under Windows 7 - Region - Location
        /// </summary>
        /// <returns>IsMemberofEuropeanUnion</returns>
        public static bool IsMemberofEuropeanUnion()
        {
            var ri = RegionInfo.CurrentRegion;

            // Same lookup against the European Union list; a region code absent from it, such as
            // "CHE", yields false.
            return EuropeanUnionStrings.Contains(ri.ThreeLetterISORegionName);
        }
    }
}
