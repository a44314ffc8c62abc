/*
 * Draws one editor tile, loaded as 128 by 32 frames from the "bellero/editor/layer" texture, for
 * one level layer, with the layer kind written over it as text. The caller builds it with a type
 * and must call selfInit before render, since render draws the text object that _buildName
 * creates. State is shown only by frame and tint. It can also hold a BelleroGroup and report
 * whether an actor is a member of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using org.flixel;

namespace BELLERO.editor
{
    class LayerSprite : FlxSprite
    {
        /// <summary>
        /// Values count up from zero in declared order: Player is 0, Physics 1, Background 2,
        /// Foreground 3.
        /// </summary>
        public enum eLayerType
        {
            eLayerType_Player = 0,
            eLayerType_Physics,
            eLayerType_Background,
            eLayerType_Foreground,
        }

        protected BelleroGroup m_refLayer;
        protected FlxText m_text;

        private eLayerType m_type;
        private List<BelleroGroup> m_refList;
        private String m_textString = "";
        private String m_animSelected = "selected";
        private String m_animNotSelected = "nselected";


        public String TextString
        {
            get { return m_textString; }
        }
        public BelleroGroup Layer
        {
            get { return m_refLayer; }
            set { m_refLayer = value; }
        }
        public List<BelleroGroup> LayerList
        {
            get { return m_refList; }
            set { m_refList = value; }
        }


        /// <summary>
        /// Only the type is stored here; until selfInit runs there is no graphic and m_text is
        /// null.
        /// </summary>
        public LayerSprite( eLayerType _type )
        {
            m_type = _type;
        }

        public void selfInit()
        {
            loadGraphic( FlxG.Content.Load<Texture2D>("bellero/editor/layer"), false, false, 128, 32 ); 
            // A zero scroll factor keeps the tile fixed on screen however the camera moves.
            scrollFactor = Vector2.Zero;

            // Each animation is a single frame with rate 0 and no looping, so playing it just
            // shows frame 0 or frame 1.
            addAnimation( m_animNotSelected, new int[1] { 0 }, 0, false );
            addAnimation( m_animSelected, new int[1] { 1 }, 0, false );

            _buildName();
            unselectAnim();
        }

        protected void _buildName()
        {
            // "none" remains only when m_type is not one of the four named values, such as an
            // integer cast to the enum.
            m_textString = "none";
            switch( m_type )
            {
                case eLayerType.eLayerType_Background:
                    m_textString = "background";
                    break;
                case eLayerType.eLayerType_Foreground:
                    m_textString = "foreground";
                    break;
                case eLayerType.eLayerType_Physics:
                    m_textString = "physics";
                    break;
                case eLayerType.eLayerType_Player:
                    m_textString = "player";
                    break;
            }

            // The text starts at the origin in a 50-wide box; render moves it every frame.
            m_text = new FlxText(0, 0, 50, m_textString);
            m_text.color = Color.White;
            m_text.alignment = FlxJustification.Center;

            m_text.scrollFactor = Vector2.Zero;
        }

        public override void render( SpriteBatch spriteBatch )
        {
            base.render( spriteBatch );

            // The text's position is set to the tile's centre point: a tile at x 100 with width
            // 128 puts the text at x 164.
            m_text.x = x + width * 0.5f;
            m_text.y = y + height * 0.5f;

            m_text.render(spriteBatch);
        }

        public void unselectAnim()
        {
            play( m_animNotSelected );
            color = Color.LightPink;
        }
        public void selectedAnim()
        {
            play(m_animSelected );
            color = Color.Blue;
        }
        public void unvisibleAnim()
        {
            // Hidden uses the same frame as unselected and differs only in its dark gray tint.
            play( m_animNotSelected );
            color = Color.DarkGray;
        }

        public Boolean containsActor( Actor _actor )
        {
            // With no layer assigned, this returns false instead of reading members.
            return m_refLayer != null ? m_refLayer.members.Contains( _actor ) : false;
        }
    }
}
