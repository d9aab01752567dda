/*
 * Pen widths whose explicit values 1, 2, 3, 5 and 6 are the thickness.
 */
namespace SolreVia.Enum
{
    public enum PencilLineType
    {
        //线旁边的数字，即为其值
        Thin = 1,
        Thin2 = 2,
        Medium = 3,
        Thick = 5,
        Thick2 = 6,
    }
}
