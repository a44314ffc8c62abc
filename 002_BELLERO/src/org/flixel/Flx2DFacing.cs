/*
 * Facing directions; NotUsed is -1, so Left through Down are 0 to 3.
 */
namespace org.flixel
{
    public enum Flx2DFacing
    {
        NotUsed = -1,
        Left = 0,
        Right,
        Up,
        Down
    }
}
