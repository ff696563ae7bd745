/*
 * Event arguments that carry one unsigned item id, set in the constructor and read back through
 * GetItemId.
 */
using System;

namespace JalviBex.Mobile.AntiVirus
{
    internal class ItemIdEventArgs : EventArgs
    {
        private uint itemId;

        public ItemIdEventArgs(uint itemId)
        {
            this.itemId = itemId;
        }

        public uint GetItemId()
        {
            return this.itemId;
        }
    }
}
