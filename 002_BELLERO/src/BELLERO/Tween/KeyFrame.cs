/*
 * Declares a key frame type whose constructor sets nothing up.
 */
using Microsoft.Xna.Framework;

using BELLERO.Util;

namespace BELLERO.Tween
{
    public class KeyFrame
    {
        public KeyFrame()
        {
				
        }
    }
}
