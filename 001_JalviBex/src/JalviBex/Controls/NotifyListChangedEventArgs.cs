namespace JalviBex.Controls
{
    using System;

    /// <summary>
    /// Event arguments support class which is used by
    /// the <see cref="System.EventHandler"/> for list change events
    /// </summary>
    public class NotifyListChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Action which has affected the list
        /// </summary>
        private NotifyListChangedAction action;

        /// <summary>
        /// Gets the action which has affected the list.
        /// </summary>
        /// <returns>Action type</returns>
        public NotifyListChangedAction Action
        {
            get
            {
                return this.action;
            }

            private set
            {
                this.action = value;
            }
        }

        /// <summary>
        /// Contructor for the arguments
        /// </summary>
        /// <param name="action">Action which has affected the list</param>
        public NotifyListChangedEventArgs(NotifyListChangedAction action)
        {
            Action = action;
        }
    }

    /// <summary>
    /// List will notify public events to the observers that the list changes.
    /// </summary>
    public class ListViewItemList : System.Collections.Generic.IList<ListViewItem>
    {
        /// <summary>
        /// OnChanged event type.
        /// </summary>
        private EventHandler<NotifyListChangedEventArgs> m_ListChanged;

        /// <summary>
        /// Internal list instance
        /// </summary>
        private System.Collections.Generic.IList<ListViewItem> m_List;

        /// <summary>
        /// Event handler for on ListChanged event.
        /// </summary>
        public event EventHandler<NotifyListChangedEventArgs> ListChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_ListChanged += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_ListChanged -= value;
            }
        }

        /// <summary>
        /// Gets the number of elements contained in this template list.
        /// <returns>The number of elements held by the List class</returns>
        /// </summary>
        public int Count
        {
            get
            {
                return this.m_List.Count;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the List class object is read-
        /// only.
        /// </summary>
        /// <returns>Always false</returns>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the ListViewItem at the supplied index from the internal
        /// item array
        /// </summary>
        /// <param name="index">The index of the item to access.</param>
        /// <returns>ListViewItem at the supplied index</returns>
        public ListViewItem this[int index]
        {
            get
            {
                return this.m_List[index];
            }

            set
            {
                this.m_List[index] = value;
                OnListChanged(NotifyListChangedAction.Replace);
            }
        }

        /// <summary>
        /// Creator for ListViewItemList
        /// </summary>
        public ListViewItemList()
        {
            this.m_List =
                new System.Collections.Generic.List<ListViewItem>();
        }

        /// <summary>
        /// Adds an object to the end of the List collection.
        /// </summary>
        /// <param name="item">The object to be appended to the End of the List</param>
        public void Add(ListViewItem item)
        {
            this.m_List.Add(item);
            OnListChanged(NotifyListChangedAction.Add);
        }

        /// <summary>
        /// Search for supplied value and return its index from
        /// the List
        /// </summary>
        /// <param name="item">Object to search for</param>
        /// <returns>
        /// The index of the first occurrence of value in the entire List
        /// </returns>
        public int IndexOf(ListViewItem item)
        {
            return this.m_List.IndexOf(item);
        }

        /// <summary>
        /// Inserts an element into the List at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted</param>
        /// <param name="item">The object to insert.</param>
        public void Insert(int index, ListViewItem item)
        {
            this.m_List.Insert(index, item);
            OnListChanged(NotifyListChangedAction.Add);
        }

        /// <summary>
        /// Removes all elements from the List.
        /// </summary>
        public void Clear()
        {
            this.m_List.Clear();
            OnListChanged(NotifyListChangedAction.Reset);
        }

        /// <summary>
        /// Determines whether an element is in the List.
        /// </summary>
        /// <param name="item">The object to locate in the List.</param>
        /// <returns>
        /// True if item is found in the List; otherwise, false.
        /// </returns>
        public bool Contains(ListViewItem item)
        {
            return this.m_List.Contains(item);
        }

        /// <summary>
        /// Copies the entire List to a compatible one-dimensional ItemTemplate
        /// array, starting at the specified index of the target array.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional Array that is the destination of the elements
        /// copied from List. The Array must have zero-based indexing.
        /// </param>
        /// <param name="arrayIndex">
        /// The zero-based index in array at which copying rangeItems.
        /// </param>
        public void CopyTo(ListViewItem[] array, int  arrayIndex)
        {
            this.m_List.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the List.
        /// </summary>
        /// <param name="item">The object to remove from the List</param>
        /// <returns>
        /// true if item is successfully removed; otherwise, false. This method also
        /// returns false if item was not found in List.
        /// </returns>
        public bool Remove(ListViewItem item)
        {
            bool wasRemoved = this.m_List.Remove(item);

            if(wasRemoved)
            {
                OnListChanged(NotifyListChangedAction.Remove);
            }

            return wasRemoved;
        }

        /// <summary>
        /// Removes the element at the specified index of the List.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        public void RemoveAt(int index)
        {
            if(index < this.m_List.Count)
            {
                this.m_List.RemoveAt(index);
                OnListChanged(NotifyListChangedAction.Remove);
            }
        }

        #region IEnumerable<ListViewItem>

        /// <summary>
        /// Returns an enumerator that iterates through the List.
        /// </summary>
        /// <returns>
        /// A List.Enumerator for the List.
        /// </returns>
        public System.Collections.Generic.IEnumerator<ListViewItem> GetEnumerator()
        {
            return this.m_List.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the List.
        /// </summary>
        /// <returns>
        /// A List.Enumerator for the List.
        /// </returns>
        System.Collections.IEnumerator
            System.Collections.IEnumerable.GetEnumerator()
        {
            return this.m_List.GetEnumerator();
        }
        #endregion
        #region Protected methods

        /// <summary>
        /// Raises the ListChanged event.
        /// </summary>
        /// <param name="action">Action type</param>
        protected virtual void OnListChanged(NotifyListChangedAction action)
        {
            if (m_ListChanged != null)
            {
                m_ListChanged(
                    this, new NotifyListChangedEventArgs(action));
            }
        }
        #endregion
    }
}
