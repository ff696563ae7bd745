/*
 * Three vertical placements, top, center and bottom, numbered 0 to 2.
 */
namespace JalviBex.Controls
{
    public enum VerticalAlignment
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
    }
}
