/*
 * Maps each PencilColorType value to a fixed WPF Color for drawing strokes.
 */
using System;
using System.Windows.Media;
using SolreVia.Enum;

namespace SolreVia.Extensions
{
    public static class PencilColorTypeExtensions
    {
        public static Color GetColor(this PencilColorType type)
        {
            switch (type)
            {
                case PencilColorType.Red:
                    return Colors.Red;

                case PencilColorType.Green:
                    return Colors.Green;

                case PencilColorType.Blue:
                    return Colors.Blue;

                case PencilColorType.Black:
                    return Colors.Black;

                case PencilColorType.White:
                    return Colors.White;

                default:
                    // Any other value, such as an integer cast to the enum, throws, so a new enum
                    // member needs a case here before it is used.
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }
    }
}
