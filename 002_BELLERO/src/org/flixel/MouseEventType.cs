/*
 * Mouse button event kinds: MouseDown is 0 and MouseUp is 1.
 */
namespace org.flixel
{
    public enum MouseEventType
    {
        MouseDown,
        MouseUp
    }
}
