/*
 * Four item layouts by text and image count, numbered 0 to 3.
 */
namespace JalviBex.Controls
{
    public enum ItemType
    {
        TwoTextOneLine = 0,
        TwoTextTwoLine = 1,
        ImageAndText = 2,
        ImageAndTwoText = 3,
    }
}
