/*
 * Draws a horizontal slider made of a flat bar and a small cursor whose x position shows where the
 * value lies between min and max. The constructor adds both sprites to the given layer.
 * positionateAt centres the bar on a point, and setValue moves the cursor relative to the bar. The
 * cursor's position is only correct after positionateAt has placed the bar.
 */
using org.flixel;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BELLERO.UI
{
    public class GameSettingBar
    {
        private static int CursorWidth = 5;
        private static int CursorHeight = 20;
        private static int MedianBarHeight = 10;
        private static Color BorderColor = Color.Black;
        private static Color CursorColor = Color.DarkRed;

        private BelleroGroup m_group;
        private float m_min;
        private float m_max;
        private float m_value;
        private FlxSprite m_medianBar;
        private FlxSprite m_cursor;

        public GameSettingBar( float _min, float _max, int _width, BelleroGroup _layer )
        {
            m_min = _min;
            m_max = _max;
            // The value starts at min, which puts the cursor at the left end.
            m_value = _min;
            m_group = _layer;

            m_medianBar = new FlxSprite();
            m_medianBar.createGraphic( _width, MedianBarHeight, BorderColor );

            m_cursor = new FlxSprite();
            m_cursor.createGraphic( CursorWidth, CursorHeight, CursorColor );

            m_group.add( m_medianBar );
            m_group.add(m_cursor);
        }

        public void positionateAt( float centerX, float centerY )
        {
            m_medianBar.x = centerX - m_medianBar.width * 0.5f;
            m_medianBar.y = centerY - m_medianBar.height * 0.5f;

            _positionnateCursor();
        }

        protected void _positionnateCursor()
        {
            // The value becomes a fraction of the range; values outside min to max are not
            // clamped, so the cursor can move past the bar.
            float prepcent = (m_value - m_min) / (m_max - m_min);
            // The cursor's centre is interpolated between the bar's ends, inset by half the cursor
            // width, and then shifted to a left edge. For example, a bar at x 100 that is 200
            // wide, a cursor 5 wide and a fraction of 0.25 give a centre at 151.25 and a left edge
            // at 148.75.
            m_cursor.x = MathHelper.Lerp(m_medianBar.x+m_cursor.width*0.5f, m_medianBar.x + m_medianBar.width- m_cursor.width * 0.5f, prepcent);
            m_cursor.x -= m_cursor.width * 0.5f;
            m_cursor.y = m_medianBar.y + m_medianBar.height*0.5f - m_cursor.height * 0.5f;
        }

        public void setValue( float _value )
        {
            m_value = _value;
            _positionnateCursor();
        }
    }
}
