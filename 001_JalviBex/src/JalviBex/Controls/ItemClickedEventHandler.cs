/*
 * Event signature passing the sender and the clicked item's index.
 */
namespace JalviBex.Controls
{
    public delegate void ItemClickedEventHandler(object sender, int itemIndex);
}
