/*
 * Value type pairing an integer x, y position with an integer data value.
 */
namespace org.flixel {
    public struct BlockPoint {
        public int x;
		public int y;
		public int data;

        public BlockPoint(int X, int Y, int Data) {
			x = X;
			y = Y;
			data = Data;
		}
    }
}
