/*
 * Wraps a List<Information> and forwards every IList<Information> member straight to it, so order,
 * indexing, equality and exceptions are exactly those of List<T>. Title, Level and IsEnabled are
 * independent settings stored beside the entries and never read by the list operations.
 */
using System;
using System.Collections.Generic;

using Calc;

namespace Records
{
    public class RecordList : IList<Information>
    {
        /// <summary>
        /// Backs IsEnabled; it is never set in the constructor, so it starts false.
        /// </summary>
        private bool mSpecial;
        private string mTitle;
        /// <summary>
        /// Backs Level, limited by its byte type to 0 through 255 and starting at 0.
        /// </summary>
        private byte mLevel;
        /// <summary>
        /// Created once in the constructor and never replaced, so no member has to check it for
        /// null.
        /// </summary>
        private List<Information> mInformations;

        public bool IsEnabled
        {
            get { return mSpecial; }
            set { mSpecial = value; }
        }

        public string Title
        {
            get { return mTitle; }
            set { mTitle = value; }
        }

        public byte Level
        {
            get { return mLevel; }
            set { mLevel = value; }
        }

        public RecordList()
        {
            mInformations = new List<Information>();
            // Title starts as an empty string rather than null.
            this.Title = "";
        }

        #region IList Members

        public int Count
        {
            get
            {
                return this.mInformations.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                // The cast is needed because List<T> implements IsReadOnly explicitly; for a List
                // it is always false.
                return ((ICollection<Information>)mInformations).IsReadOnly;
            }
        }

        /// <summary>
        /// Uses the default equality of Information and returns the first match, or -1 when absent.
        /// </summary>
        public int IndexOf(Information item)
        {
            return mInformations.IndexOf(item);
        }

        /// <summary>
        /// Accepts an index from 0 to Count, where Count appends; other values throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Insert(int index, Information item)
        {
            mInformations.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            mInformations.RemoveAt(index);
        }

        public void Add(Information item)
        {
            mInformations.Add(item);
        }

        public void Clear()
        {
            mInformations.Clear();
        }

        public bool Contains(Information item)
        {
            return mInformations.Contains(item);
        }

        public void CopyTo(Information[] array, int arrayIndex)
        {
            mInformations.CopyTo(array, arrayIndex);
        }

        public bool Remove(Information item)
        {
            // Removes only the first equal entry and returns false when none matches.
            return mInformations.Remove(item);
        }

        #endregion

        #region IList<Information> Members

        public Information this[int index]
        {
            get { return mInformations[index]; }
            set { mInformations[index] = value; }
        }


        #endregion

        #region IEnumerable<Information> Members

        public IEnumerator<Information> GetEnumerator()
        {
            // Adding or removing entries during a foreach makes the next step of this enumerator
            // throw InvalidOperationException.
            return mInformations.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return mInformations.GetEnumerator();
        }

        #endregion

    }
}
