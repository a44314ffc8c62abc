/*
 * Pairs a name with a sequence of Vector3 anchor frames.
 */
using Microsoft.Xna.Framework;

namespace org.flixel
{
    public class BelleroAnchorAnimation
	{
		public string		name;
		public Vector3[]	frames;
		
		public BelleroAnchorAnimation(string Name, Vector3[] Frames)
		{
			name   = Name;
			frames = Frames;
		}
    }
}
