/*
 * Two resize choices: nearest-neighbor (0) and bilinear (1) sampling.
 */
namespace JalviBex.Controls.Drawing
{
    public enum ResizeAlgorithm
    {
        NearestNeighbor = 0,
        Bilinear = 1,
    }
}
