/*
 * A named list of IDeviceSettings rules that can be switched on or off. Every IList member
 * forwards unchanged to a private List created in the constructor. Enabled, Name and Kind are
 * plain fields kept beside the items, and no list operation reads them. Adding, removing and
 * searching therefore follow List behaviour exactly, including duplicates, null entries and index
 * checks.
 */
namespace Catalog
{
    using System.Collections;
    using System.Collections.Generic;
    using Settings;

    public class ItemList : IList<IDeviceSettings>, ICollection<IDeviceSettings>, IEnumerable<IDeviceSettings>, IEnumerable
    {
        private bool enabled;
        private string name;
        private byte kind;
        /// <summary>
        /// Assigned only in the constructor, so it always holds a List and is never null.
        /// </summary>
        private IList<IDeviceSettings> items;

        public ItemList()
        {
            this.items = new List<IDeviceSettings>();
            // Name starts as an empty string rather than null; Enabled and Kind keep their
            // defaults, false and 0.
            this.Name = "";
        }

        public bool Enabled
        {
            get
            {
                return this.enabled;
            }

            set
            {
                this.enabled = value;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        public byte Kind
        {
            get
            {
                return this.kind;
            }

            set
            {
                this.kind = value;
            }
        }

        /// <summary>
        /// There is no bounds check here, so an out-of-range index throws
        /// ArgumentOutOfRangeException from the inner List.
        /// </summary>
        public IDeviceSettings this[int index]
        {
            get
            {
                return this.items[index];
            }

            set
            {
                this.items[index] = value;
            }
        }

        public int Count
        {
            get
            {
                return this.items.Count;
            }
        }

        /// <summary>
        /// Reports the inner List's value, which is false, so callers can always change the list
        /// through this wrapper.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return this.items.IsReadOnly;
            }
        }

        /// <summary>
        /// Uses the inner List's default equality, so an item that does not override Equals is
        /// matched only by reference; an absent item gives -1.
        /// </summary>
        public int IndexOf(IDeviceSettings item)
        {
            return this.items.IndexOf(item);
        }

        public void Insert(int index, IDeviceSettings item)
        {
            this.items.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            this.items.RemoveAt(index);
        }

        public void Add(IDeviceSettings item)
        {
            this.items.Add(item);
        }

        public void Clear()
        {
            this.items.Clear();
        }

        public bool Contains(IDeviceSettings item)
        {
            return this.items.Contains(item);
        }

        public void CopyTo(IDeviceSettings[] array, int arrayIndex)
        {
            this.items.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes only the first matching entry and returns false when nothing matches.
        /// </summary>
        public bool Remove(IDeviceSettings item)
        {
            return this.items.Remove(item);
        }

        /// <summary>
        /// Enumerates the inner List directly, so adding or removing items during a foreach throws
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator<IDeviceSettings> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }
    }
}
