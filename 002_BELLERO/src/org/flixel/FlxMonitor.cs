using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace org.flixel
{
    /**
     * Helper class for performance tracking: maintains a buffer of values. 
     */
    public class FlxMonitor
    {
		protected int _size;
		protected int _itr;
		protected List<float> _data;
        
        /**
         * Instantiate a new performance monitor class. 
         * @param Size Length of data buffer, e.g. specify 2 to track the last two intervals separately. 
         * @param Default Value to place in all data slots in the buffer initially.
         */
        public FlxMonitor(int Size, float Default)
        {
			_size = Size;
			// A size of 0 or less becomes 1, so average() never divides by zero.
			if (_size <= 0)
				_size = 1;
			_itr = 0;
			_data = new List<float>(_size);
			int i = 0;
			while (i < _size)
			{
				_data.Add(Default);
				i++;
			}
        }

		public void add(float Data)
		{
			// Ring buffer: after the last slot, writes wrap back to slot 0 and overwrite the
			// oldest value.
			if (_itr < _data.Count)
				_data[_itr++] = Data;
			if (_itr >= _size)
				_itr = 0;
        }
        
        //ACCESSORS
		/**
		 * Averages together the data fields specified and returns the result. 
		 * 
		 * @return	The average value of all the data fields in the buffer.
		 */
		public float average()
		{
			float r = 0;
			int i = 0;
			while (i < _size)
				r += _data[i++];
			// Averages every slot, including defaults that have not been overwritten yet. With
			// size 4, default 0 and one add of 8, the result is 2.
			return r/_size;
        }
    }
}
