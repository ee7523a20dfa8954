/*
 * Orders XML command elements by an integer "order" attribute, for sorting calls that take an
 * IComparer<XElement>; the type parameter plays no part in the comparison.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace AbApi
{
    public class CommandComparison<T> : IComparer<XElement>
    {
        public int Compare(XElement x, XElement y)
        {
            int orderX = 0;
            int orderY = 0;
            if (x.HasAttributes
                && (x.Attribute("order") != null)
                && (!string.IsNullOrWhiteSpace(x.Attribute("order").Value)))
            {
                int.TryParse(x.Attribute("order").Value, out orderX);
            }
            if (y.HasAttributes
                && (y.Attribute("order") != null)
                && (!string.IsNullOrWhiteSpace(y.Attribute("order").Value)))
            {
                int.TryParse(y.Attribute("order").Value, out orderY);
            }
            // A missing, blank or unparsable order counts as 0, so order="5" against an element
            // with no attribute gives 5 and sorts after it.
            return orderX - orderY;
        }
    }
}
