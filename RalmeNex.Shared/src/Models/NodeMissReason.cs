/*
 * Seven miss reasons, valued 0 to 6 by position.
 */
namespace RalmeNex.Models
{
    public enum NodeMissReason
    {
        VISIBILITY,
        WIDTH,
        HEIGHT,
        LEFT,
        TOP,
        COLOR,
        BACKGROUND,
    }
}
