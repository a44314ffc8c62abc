/*
 * Supplies one shared opaque yellow, built once as RGBA 255, 204, 0, 255.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;




namespace BELLERO.Util
{
    public class ColorU
    {
        private static Color _YellowSub = new Color(255, 204, 0, 255);


        public static Color YellowSub()
        {

            return _YellowSub;
        }


    }
}
