/*
 * The four corner positions, valued 0 to 3 in declared order.
 */
namespace RalmeNex.Enums
{
    public enum ComparePosition
    {
        TOP_LEFT,
        TOP_RIGHT,
        BOTTOM_LEFT,
        BOTTOM_RIGHT,
    }
}
