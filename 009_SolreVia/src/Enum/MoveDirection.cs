/*
 * Four movement directions across horizontal or vertical edges.
 */
using System;

namespace SolreVia.Enum
{
   public enum MoveDirection
    {
        leftToRight,
        rightToLeft,
        topToBotton,
        bottonToTop
    }
}
