/*
 * Implements the generic list interface by handing every call to one private List<D.d>, so
 * ordering, duplicates and out-of-range exceptions behave exactly as in List<T>. Alongside the
 * entries it keeps a title, an enabled flag and a byte level. These are stored independently of
 * the list contents and are never checked.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Records
{
    #region Class RecordList

    public class RecordList : System.Collections.Generic.IList<D.d>
    {
        public RecordList()
        {
            // Every list member reads oTrees without a null check, so it must be created here
            // before anything else runs.
            this.oTrees = new System.Collections.Generic.List<D.d>();
            // The title starts as an empty string, not null.
            SetTitle("");
        }

        #region Properties

        /// <summary>返回当前list的数据量</summary>
        public int Count
        {
            get
            {
                return this.oTrees.Count;
            }
        }

        /// <summary>返回是否有只读数据</summary>
        public bool IsReadOnly
        {
            get
            {
                return this.oTrees.IsReadOnly;
            }
        }

        #endregion

        #region Methods

        /// <summary>返回当前list索引数据</summary>
        public int IndexOf(D.d item)
        {
            // Returns -1 when the item is absent.
            return this.oTrees.IndexOf(item);
        }
        /// <summary>实现重载当前list指定索引处插入项</summary>
        public void Insert(int index, D.d item)
        {
            // Index may equal Count, which appends; any larger index throws
            // ArgumentOutOfRangeException.
            this.oTrees.Insert(index, item);
        }
        /// <summary>以指定的索引清除list项</summary>
        public void RemoveAt(int index)
        {
            this.oTrees.RemoveAt(index);
        }
        /// <summary>增加当前list项到列表</summary>
        public void Add(D.d item)
        {
            this.oTrees.Add(item);
        }
        /// <summary>清除当前list的所有数据</summary>
        public void Clear()
        {
            this.oTrees.Clear();
        }
        /// <summary>从当前list检查是否包含指定数据</summary>
        public bool Contains(D.d item)
        {
            return this.oTrees.Contains(item);
        }
        /// <summary>复制当前list的数据量到指定数组</summary>
        public void CopyTo(D.d[] array, int arrayIndex)
        {
            // Throws if the array has fewer than Count free slots starting at arrayIndex.
            this.oTrees.CopyTo(array, arrayIndex);
        }
        /// <summary>删除当前list的指定数据</summary>
        public bool Remove(D.d item)
        {
            // Removes only the first match, so duplicates further on stay in the list.
            return this.oTrees.Remove(item);
        }
        /// <summary>返回当前list可遍历数据表枚举</summary>
        public System.Collections.Generic.IEnumerator<D.d> GetEnumerator()
        {
            // Changing the list while enumerating invalidates this enumerator.
            return this.oTrees.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.oTrees.GetEnumerator();
        }

        #endregion

        /// <summary>返回是否启用</summary>
        public bool GetEnabled()
        {
            return mEnabled;
        }

        /// <summary>设置是否启用</summary>
        public void SetEnabled(bool value)
        {
            mEnabled = value;
        }

        /// <summary>返回标题</summary>
        public string GetTitle()
        {
            return mTitle;
        }

        /// <summary>设置标题</summary>
        public void SetTitle(string value)
        {
            mTitle = value;
        }

        /// <summary>返回级别</summary>
        public byte GetLevel()
        {
            return mLevel;
        }

        /// <summary>设置级别</summary>
        public void SetLevel(byte value)
        {
            // Any byte from 0 to 255 is accepted unchanged.
            mLevel = value;
        }

        /// <summary>返回或设置指定索引处的数据</summary>
        public D.d this[int index]
        {
            get
            {
                // Valid indexes run from 0 to Count-1; with 3 entries, index 3 throws.
                return this.oTrees[index];
            }
            set
            {
                this.oTrees[index] = value;
            }
        }

        List<global::D.d> oTrees;
        /// <summary>
        /// Until set, mEnabled is false and mLevel is 0.
        /// </summary>
        private bool mEnabled;
        private string mTitle;
        private byte mLevel;
    }

    #endregion
}
