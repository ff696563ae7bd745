/*
 * Kinds of list change: add, remove, replace, move, or full reset.
 */
namespace JalviBex.Controls
{
    public enum NotifyListChangedAction
    {
        Add = 0,
        Remove = 1,
        Replace = 2,
        Move = 3,
        Reset = 4,
    }
}
