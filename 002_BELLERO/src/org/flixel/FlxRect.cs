/*
 * Mutable float rectangle with public x and y fields and width and height properties that read and
 * write their backing fields directly.
 */
namespace org.flixel
{
    public class FlxRect
    {
        public float x;
        public float y;

        private float _width;
        public float width { set { _width = value; } get { return _width; } }

        private float _height;
        public float height { set { _height = value; } get { return _height; } }

        public FlxRect(float X, float Y, float Width, float Height)
        {
            x = X;
            y = Y;
            _width = Width;
            _height = Height;
        }

        /// <summary>
        /// Builds a new zero-sized rectangle on each read, so changing one never affects later
        /// reads.
        /// </summary>
        public static FlxRect Empty
        {
            get
            {
                return new FlxRect(0f, 0f, 0f, 0f);
            }
        }
    }
}
