/*
 * Horizontal text alignment, with Left at zero, then Right, then Center.
 */
namespace org.flixel
{
    public enum FlxJustification
    {
        Left = 0,
        Right,
        Center
    }
}
