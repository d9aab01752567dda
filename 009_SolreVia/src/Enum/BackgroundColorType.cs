/*
 * Three background colour choices: white, black and green.
 */
namespace SolreVia.Enum
{
    public enum BackgroundColorType
    {
        White,
        Black,
        Green
    };
}
