/*
 * Event arguments carrying an unsigned item id and a status, both fixed at construction;
 * ThreatListTracker reads them to add, update or remove list entries.
 */
using System;

namespace JalviBex.Mobile.AntiVirus
{
    internal class ItemUpdateEventArgs : EventArgs
    {
        private uint itemId;
        private uint status;

        public ItemUpdateEventArgs(uint itemId, uint status)
        {
            this.itemId = itemId;
            this.status = status;
        }

        public uint GetItemId()
        {
            return this.itemId;
        }

        public uint GetStatus()
        {
            return this.status;
        }
    }
}
