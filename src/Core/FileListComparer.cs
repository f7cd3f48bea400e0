/*
 * Sorts file names in ascending order of the number Utilities.GetFileNumber gets from each name.
 */
using System.Collections.Generic;

namespace BelveNex.Plugins.File.Runtime.Core
{
    /// <summary>
    /// Comparer clas used to sort file list
    /// </summary>
    internal class FileListComparer : System.Collections.IComparer
    {
        public int Compare(object x, object y)
        {
            // Both arguments are cast to string, so non-string items throw InvalidCastException.
            // For example, numbers 2 and 10 return -1, putting the first name first.
            if (Utilities.GetFileNumber((string)x) < Utilities.GetFileNumber((string)y))
                return -1;
            else if (Utilities.GetFileNumber((string)x) > Utilities.GetFileNumber((string)y))
                return 1;
            else
                return 0;
        }
    }
}
