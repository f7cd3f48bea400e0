using System;
using System.Collections.Generic;
using System.Globalization;

namespace BelveNex.Plugins.File.PDFUtility
{
    /// <summary>Reads a page list such as "1,3,5-7".</summary>
    public class PageNumber
    {
        /// <summary>The pages in the order written; throws FormatException on anything but positive numbers and ranges.</summary>
        public static List<int> GetIntArray(string pages)
        {
            var result = new List<int>();
            foreach (string part in (pages ?? string.Empty).Split(','))
            {
                string[] range = part.Split('-');
                if (range.Length > 2)
                    throw new FormatException("Not a page or a page range: " + part);
                int first = int.Parse(range[0].Trim(), NumberStyles.None, CultureInfo.InvariantCulture);
                int last = range.Length == 2 ? int.Parse(range[1].Trim(), NumberStyles.None, CultureInfo.InvariantCulture) : first;
                if (first < 1 || last < first)
                    throw new FormatException("Not a page or a page range: " + part);
                for (int page = first; page <= last; page++)
                    result.Add(page);
            }
            return result;
        }
    }
}

namespace BelveNex.Plugins.File.Utility
{
    /// <summary>The annotation steps reach the same page list reader under this name.</summary>
    public class PageNumber : PDFUtility.PageNumber
    {
    }
}
