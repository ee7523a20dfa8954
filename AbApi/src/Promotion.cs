/*
 * Holds one promotion read from an XML element: target, image and button text, plus an optional
 * date window written in day.month.year form.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Globalization;

namespace AbApi
{
    class Promotion
    {
        public string targetUrl = null;
        public string imageUrl = null;
        public string buttonText = null;

        /// <summary>
        /// The target URL doubles as the ignore key and as the suffix of ShownTimesKeyString; with
        /// no target element, this is null and that key is the bare prefix.
        /// </summary>
        public string IgnoreKey
        {
            get
            {
                return this.targetUrl;
            }
        }

        public const string KEY_LASTPROMOTIONSHOWN = "key_lastpromoshowndate_";
        public const string KEYPROMOSHOWNTIMES = "key_promoshowntimes_";

        public string ShownTimesKeyString { get { return KEYPROMOSHOWNTIMES + this.targetUrl; } }

        /// <summary>
        /// Without from or until elements, the window stays open at both ends.
        /// </summary>
        public DateTime from = DateTime.MinValue;
        public DateTime until = DateTime.MaxValue;

        public Promotion(XElement xElement)
        {
            if (xElement.Element("target") != null) this.targetUrl = xElement.Element("target").Value;
            if (xElement.Element("image") != null) this.imageUrl = xElement.Element("image").Value;
            if (xElement.Element("buttontext") != null) this.buttonText = xElement.Element("buttontext").Value;

            // optional
            if (xElement.Element("from") != null) from = DateTime.ParseExact(xElement.Element("from").Value, "dd.MM.yyyy", CultureInfo.InvariantCulture);
            // Appending 23:59:59 makes until cover its whole last day; text in any other format
            // makes ParseExact throw out of the constructor.
            if (xElement.Element("until") != null) until = DateTime.ParseExact(xElement.Element("until").Value + " 23:59:59", "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

    }
}
