/*
 * Callback signature that returns the ListViewItem for an index through out.
 */
namespace JalviBex.Controls
{
    public delegate void RetrieveVirtualItemEventHandler(int itemIndex, out ListViewItem item);
}
