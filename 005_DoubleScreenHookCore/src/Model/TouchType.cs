/*
 * Phase of a touch contact: it goes down, moves, then lifts.
 */
namespace DoubleScreenHookCore.Model {
    public enum TouchType {
        Down,
        Move,
        Up
    }
}
