/*
 * Singly linked list node holding one FlxObject; both fields start null.
 */
namespace org.flixel
{
    public class FlxList
    {
        public FlxObject @object;
        public FlxList next;

        public FlxList()
        {
            @object = null;
            next = null;
        }
    } 
}
