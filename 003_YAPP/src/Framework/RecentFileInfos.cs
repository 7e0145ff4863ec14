/*
 * Holds the list of recently used files as entries of path and last-used time, with lookups,
 * removal and insertion keyed by path. New paths go to the front of the list; a path already
 * present only gets its time updated and keeps its position. Entries are equal when their paths
 * match, and they sort by most recent use first.
 */
using System;
using System.Collections.Generic;

namespace YAPP.Framework
{
    public class RecentFileInfos : List<RecentFileInfos.RecentFileInfo>
    {
        public class RecentFileInfo : IComparable
        {
            public string FilePath { get; set; }
            public DateTime LastUsed { get; set; }

            public RecentFileInfo() { }

            public RecentFileInfo(string filePath, DateTime dateTime)
            {
                this.FilePath = filePath;
                this.LastUsed = dateTime;
            }

            #region IComparable Members

            /// <summary>
            /// Sorts newest first by comparing the other entry's time with this one's: if this was
            /// used at 10:00 and r at 11:00, the result is positive, so this sorts after r. Equal
            /// times fall back to ordinal-style string comparison of the paths.
            /// </summary>
            public int CompareTo(object obj)
            {
                RecentFileInfo r = obj as RecentFileInfo;

                if (obj == null) return 0;

                int i = r.LastUsed.CompareTo(this.LastUsed);

                if (i == 0)
                    i = FilePath.CompareTo(r.FilePath);

                return i;
            }

            #endregion

            #region Object Members


            /// <summary>
            /// Hash and equality both use FilePath only, so the two stay consistent when entries
            /// are used as keys.
            /// </summary>
            public override int GetHashCode()
            {
                return FilePath.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                RecentFileInfo r = obj as RecentFileInfo;

                if (obj == null) return false;

                return FilePath == r.FilePath;
            }
            #endregion
        }

        internal bool Contains(string filePath)
        {
            foreach (RecentFileInfo r in this)
            {
                if (r.FilePath == filePath)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Removes only the first entry with this path; the break ends the loop right after the
        /// list changes, before the enumerator would be moved again.
        /// </summary>
        internal void Remove(string filePath)
        {
            foreach (RecentFileInfo r in this)
            {
                if (r.FilePath == filePath)
                {
                    base.Remove(r);
                    break;
                }
            }
        }

        /// <summary>
        /// A repeated path only refreshes LastUsed in place; a new path is inserted at index 0 with
        /// the current time.
        /// </summary>
        internal void Insert(string filePath)
        {
            foreach (RecentFileInfo r in this)
            {
                if (r.FilePath == filePath)
                {
                    r.LastUsed = DateTime.Now;
                    return;
                }
            }

            base.Insert(0,new RecentFileInfo(filePath,DateTime.Now));
        }
    }
}
