/*
 * Contract for objects a tween can drive. The setters take position, RGB color, alpha, angle,
 * scale and volume, and the matching getters return color as a Vector3 and pairs as a Vector2.
 */
using Microsoft.Xna.Framework;
namespace BELLERO.Tween
{
    public interface Tweenable
    {
        void TweenPosition(float _cx, float _cy);
        void TweenColor(float _r, float _g, float _b);
        void TweenAlpha(float _a);
        void TweenAngle(float _angle);

        void TweenScale(float _scalex, float _scaley);
        void TweenVolume(float _volume);


        Vector2 GetTweenPosition();
        Vector2 GetTweenScale();
        Vector3 GetTweenColor();
        float GetTweenAlpha();
        float GetTweenAngle();
        float GetTweenVolume();

    }
}
