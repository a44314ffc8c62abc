/*
 * Names screen effects; the members take values 0 to 3 in order.
 */
namespace org.flixel
{
    public enum EffectType
    {
        Rumble,
        FadeOut,
        Flash,
        FadeIn
    }
}
