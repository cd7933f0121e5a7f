/*
 * Names the window edges and corners a resize can grab, or none.
 */
namespace TordaRio
{
    public enum ResizeDirection
    {
        None,
        Left,
        Right,
        Top,
        TopLeft,
        TopRight,
        Bottom,
        BottomLeft,
        BottomRight
    }
}
