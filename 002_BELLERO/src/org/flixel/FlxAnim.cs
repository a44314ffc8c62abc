/*
 * Describes one named animation: frame indices, a looping flag, and a per-frame delay in seconds
 * derived from a frames-per-second rate. The starting delay is kept in originalDelay, so
 * changeDelay scales from it rather than compounding, and restaureOriginalDelay undoes any change.
 */
namespace org.flixel
{
	public class FlxAnim
	{
		public string name;
		public float delay;
		public float originalDelay;
		public int[] frames;
		public bool looped;
		
		protected float _getFrameRate(int FrameRate)
		{
			if(FrameRate <= 0)
				return 0;
			
			// 20 fps gives 0.05 seconds per frame.
			return 1f/FrameRate;
		}
		
		public int getFramerate()
		{
			if(delay > 0) return (int)(1/delay);
			return 0;
		}
		
		public FlxAnim(string Name, int[] Frames, int FrameRate, bool Looped)
		{
			name = Name;
			originalDelay = delay = _getFrameRate(FrameRate);
			frames = Frames;
			looped = Looped;
		}
		
		public FlxAnim(string Name, int[] Frames, int FrameRate)
		{
			name = Name;
			originalDelay = delay = _getFrameRate(FrameRate);
			frames = Frames;
			looped = true;
		}
		
		public FlxAnim(string Name, int[] Frames)
		{
			name = Name;
			delay = 0;
			frames = Frames;
			looped = true;
		}
		
		public void restaureOriginalDelay()
		{
			delay = originalDelay;
		}
		
		public void changeDelay(float _delayFactor)
		{
			delay = _delayFactor * originalDelay;
		}
	}
}
