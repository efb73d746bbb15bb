/*
 * Supplies IComparer classes that order FileInf objects by name, last-write time, size or type,
 * and an IComparable class that orders remote file names by a numeric modification stamp. Each
 * comparer reads its own static IsDesc flag, shared by every instance of that class, so the
 * direction must be set before a sort starts and applies to every sort using that comparer.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using FTPNameSpace;

namespace FTPUpload
{
    class FileNameCompare : IComparer
    {
        //False is default order, ASCENDING
        public static bool IsDesc = false;

        #region IComparer 成员

        /// <summary>
        /// Both arguments must be FileInf or the cast throws; names compare with string.CompareTo,
        /// which uses the current culture rather than ordinal order.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (IsDesc)
            {
                //DESCENDING order
                return ((FileInf)y).Name.CompareTo(((FileInf)x).Name);
            }
            else
            {
                //ASCENDING order
                return ((FileInf)x).Name.CompareTo(((FileInf)y).Name);
            }
        }

        #endregion
    }

    class LastWriteCompare : IComparer
    {
        //False is default order, ASCENDING
        public static bool IsDesc = false;

        #region IComparer 成员

        public int Compare(object x, object y)
        {
            // Parses the stored text on every comparison, so text Convert.ToDateTime cannot read
            // throws during the sort; descending order just swaps the operands.
            DateTime x1 = Convert.ToDateTime(((FileInf)x).LastWrite);
            DateTime y1 = Convert.ToDateTime(((FileInf)y).LastWrite);

            if (IsDesc)
            {
                //DESCENDING order
                return y1.CompareTo(x1);
            }
            else
            {
                //ASCENDING order
                return x1.CompareTo(y1);
            }
        }

        #endregion
    }

    class SizeCompare : IComparer
    {
        //False is default order, ASCENDING
        public static bool IsDesc = false;

        #region IComparer 成员

        /// <summary>
        /// Sizes compare as numbers, so 900 bytes sorts before 10240 bytes ascending.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (IsDesc)
            {
                //DESCENDING order
                return ((FileInf)y).Size.CompareTo(((FileInf)x).Size);
            }
            else
            {
                //ASCENDING order
                return ((FileInf)x).Size.CompareTo(((FileInf)y).Size);
            }
        }

        #endregion
    }

    class TypeCompare : IComparer
    {
        //False is default order, ASCENDING
        public static bool IsDesc = false;

        #region IComparer 成员

        /// <summary>
        /// Type text compares as a string, the same way as names.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (IsDesc)
            {
                //DESCENDING order
                return ((FileInf)y).Type.CompareTo(((FileInf)x).Type);
            }
            else
            {
                //ASCENDING order
                return ((FileInf)x).Type.CompareTo(((FileInf)y).Type);
            }
        }

        #endregion
    }
}

namespace FTPNameSpace
{
    /// <summary>
    /// Orders by LastModified only; with yyyyMMddHHmmss stamps such as GetLastModified returns,
    /// ascending numeric order is oldest first.
    /// </summary>
    class SortFTPList : IComparable
    {
        public string FileName;

        public long LastModified = 0;

        public SortFTPList()
        {
            FileName = null;
        }

        // Define the default sort order
        public int CompareTo(object obj)
        {
            // Anything that is not a SortFTPList, null included, throws ArgumentException instead
            // of comparing.
            if (obj is SortFTPList)
                return LastModified.CompareTo((obj as SortFTPList).LastModified);
            else
                throw new ArgumentException("Object is not a LastModified");
        }
    }
}
