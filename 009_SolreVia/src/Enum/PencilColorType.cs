/*
 * Five pen colours, numbered from zero in declared order.
 */
namespace SolreVia.Enum
{
    public enum PencilColorType
    {
        //红绿蓝黑白五色
        Red,
        Green,
        Blue,
        Black,
        White
    }
}
