/*
 * Draws a translucent white rectangle over a grid-aligned zone of the level, keeps a followed
 * sprite inside the level's horizontal bounds, and asks the level's bloc manager to highlight and
 * then check the blocs inside that zone. The constructor builds the rectangle and adds it to the
 * given layer, and update clamps the target's x. updateMiddleScreenPosition turns the target's
 * horizontal center and the vertical middle of the screen into a grid column and line, moves the
 * rectangle there, and re-highlights when it has moved horizontally or when forced. show and
 * endMoveMode toggle the rectangle and the highlight, and validateCurrentPosition runs the check
 * only when the snapped position has changed since the last validation.
 */
using System;
using Microsoft.Xna.Framework;
using org.flixel;
using BELLERO;
using Microsoft.Xna.Framework.Graphics;


namespace BELLERO.BTM
{
    class HologramPuzzleZone
    {
        Vector2 m_hologramPosition = Vector2.Zero;
        Vector2 m_hologramPositionOffset = Vector2.Zero;

        /// <summary>
        /// Last position that validateCurrentPosition acted on; it starts at zero, so a first
        /// validation at pixel (0,0) does nothing.
        /// </summary>
        Vector2 m_hologramLastValidePosition = Vector2.Zero;

        FlxSprite m_followTarget = null;
        FlxSprite m_hologramZoneVisualCursor = null;

        FlxGroup m_layer = null;

        /// <summary>
        /// Never assigned here, so it keeps the default false and the rectangle starts hidden until
        /// show is called.
        /// </summary>
        bool m_bVisible;

        Level m_level = null;

        /// <summary>
        /// Grid column and line filled by the bloc manager; highlighting and checking both read
        /// these last computed values.
        /// </summary>
        int m_idCol;
        int m_idLine;

        bool m_bFullscreen;

        public HologramPuzzleZone(FlxGroup _layer, Level _level, FlxSprite _followTarget)
        {
            m_followTarget = _followTarget;
            m_layer = _layer;
            m_level = _level;

            _build();
        }

        protected void _build()
        {
            // A bloc height of zero means the zone spans the whole screen height instead of a
            // number of tiles.
            m_bFullscreen = (GameVars.HologramBlocHeight == 0);

            int zoneHeight = (m_bFullscreen == true) ? FlxG.height : (GameVars.HologramBlocHeight * GameVars.TileStep);

            m_hologramZoneVisualCursor = new FlxSprite();
            m_hologramZoneVisualCursor.createGraphic(GameVars.HologramBlocWidth * GameVars.TileStep, zoneHeight, Color.White);
            m_hologramZoneVisualCursor.height = zoneHeight;
            m_hologramZoneVisualCursor.alpha = 0.2f;
            m_hologramZoneVisualCursor.visible = m_bVisible;

            // Fixed 9-pixel shift on x; y gets it only when not fullscreen, because fullscreen y
            // is already derived from the screen middle.
            m_hologramPositionOffset.X = 9;
            m_hologramPositionOffset.Y = (m_bFullscreen== true) ? 0 : 9;

            m_layer.add(m_hologramZoneVisualCursor);
        }

        public void update()
        {
            //Limit Zone
            {
                // The target may not go left of half a zone width from the level's left edge, and
                // the right limit adds one tile step. With TileStep 10, a width of 4 blocs and the
                // left edge at 0, leftLimit is 20.
                float leftLimit = m_level.LeftBottom.X + (GameVars.HologramBlocWidth * GameVars.TileStep) * 0.5f;
                float rightLimit = m_level.RightTop.X - (GameVars.HologramBlocWidth * GameVars.TileStep) * 0.5f + GameVars.TileStep;

                if (m_followTarget.x < leftLimit)
                {
                    m_followTarget.x = leftLimit;
                }
                else if (m_followTarget.x + m_followTarget.width > rightLimit)
                {
                    m_followTarget.x = rightLimit - m_followTarget.width;
                }
            }
        }
        public void updateMiddleScreenPosition(bool _bForce)
        {
            float targetToTrackCenterX = m_followTarget.x + m_followTarget.width * 0.5f;
            // Vertical reference is the middle of the visible screen in world coordinates, from
            // the negated scroll plus half the screen height, not the target's own y.
            float targetToTrackCenterY = -FlxG.scroll.Y + FlxG.height * 0.5f;

            //Get Grid Location
            m_level.BlocManager.getLeftRightPointGridLocationHologramZone(targetToTrackCenterX, targetToTrackCenterY, out m_idCol, out m_idLine);

            //Convert to pixel
            m_hologramPosition.X = m_idCol * GameVars.TileStep;
            
            if (m_bFullscreen)
            {
                // In fullscreen mode y is not snapped to a line; the rectangle is centered on the
                // screen middle.
                m_hologramPosition.Y = targetToTrackCenterY - m_hologramZoneVisualCursor.height * 0.5f;
            }
            else
            {
                m_hologramPosition.Y = -m_idLine * GameVars.TileStep;
            }

            _positionateHologramCursor(_bForce);
        }

        protected void _positionateHologramCursor(bool _bForce)
        {
            // The old x is kept so the highlight refreshes only on a column change; a vertical
            // move alone re-highlights only when forced.
            float old_x = m_hologramZoneVisualCursor.x;
            {
            //Move Zone to Target
            m_hologramZoneVisualCursor.x = m_hologramPositionOffset.X + m_hologramPosition.X; 
            m_hologramZoneVisualCursor.y = m_hologramPositionOffset.Y + m_hologramPosition.Y; 
            }
            if (_bForce || (old_x != m_hologramZoneVisualCursor.x))
            {
                _hilightLines();
            }
        }

        protected void _hilightLines()
        {
              m_level.BlocManager.hilightLineHologramArea(m_idLine, m_idCol);
        }

        public void endMoveMode()
        {
            m_hologramZoneVisualCursor.visible = false;

            m_level.BlocManager.unhilightLines();
        }

        public void validateCurrentPosition()
        {
            // Compares snapped pixel positions, so the same spot validated twice flashes and
            // checks once.
            if (m_hologramLastValidePosition.X != m_hologramPosition.X || m_hologramLastValidePosition.Y != m_hologramPosition.Y)
            {
                FlxG.flash.start(Color.White);

                m_hologramLastValidePosition.X = m_hologramPosition.X;
                m_hologramLastValidePosition.Y = m_hologramPosition.Y;
      
                //Faire les changements
                {
                    // Uses the column and line from the latest updateMiddleScreenPosition call.
                    m_level.BlocManager.checkHologramArea(m_idLine, m_idCol);
                }
            }
        }

        public void show()
        {
            m_hologramZoneVisualCursor.visible = true;
            // Forced so the highlight appears even if the rectangle has not moved since it was
            // hidden.
            updateMiddleScreenPosition(true);
        }

    }
}
