/*
 * Two image edit modes: changing brightness or changing contrast.
 */
namespace SolreVia.Enum
{
    public enum ImgEditModel
    {
        changeBrightNess,
        changeContrast
    }
}
