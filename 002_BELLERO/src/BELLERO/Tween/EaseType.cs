/*
 * Selects easing curves and loop behaviour for tweens. EASE_MAX follows the last curve, so it
 * equals the number of curves.
 */
namespace BELLERO.Tween
{
    public enum EaseType
    {
        EASE_LINEAR = 0,
        EASE_INOUTSIN,

        EASE_INSIN,
        EASE_OUTSIN,

        EASE_INQUAD,
        EASE_OUTQUAD,
        EASE_INOUTQUAD,

        EASE_INBOUNCE,
        EASE_OUTBOUNCE,
        EASE_INOUTBOUNCE,

        EASE_MAX
        


    };

    public enum LoopType
    {
        None = 0,
        PingPong,
        Loop,
    };
}
