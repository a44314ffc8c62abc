/*
 * Vertical text alignment, with Top at zero, then Bottom, then Center.
 */
namespace org.flixel
{
    public enum FlxVerticalJustification
    {
        Top = 0,
        Bottom,
        Center
    }
}
