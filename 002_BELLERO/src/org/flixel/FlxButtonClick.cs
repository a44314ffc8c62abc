/*
 * Parameterless, void callback type for button clicks.
 */
namespace org.flixel
{
    public delegate void FlxButtonClick();
}
