/*
 * Shows a centred logo on a black screen, fading it in over 1.5 s and fading it out through a
 * second tween that begins later. The fade-out's completion callback raises m_bDone, and update
 * then replaces the current state with LauncherState.
 */
using System;
using org.flixel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BELLERO.Tween;
using BELLERO.Util;
using BELLERO.BTM;

namespace BELLERO.States.BTM
{
    class SplashScreenState: FlxState
    {
        public SplashScreenState()
        {
        }
   
        override public void create()
        {
            org.flixel.FlxG.backColor = Microsoft.Xna.Framework.Color.Black;
            _build();
        }

        protected void _build()
        {
            m_tweenManager = new TweenManager();

            m_logo = new FlxSprite();
            m_logo.loadGraphic(org.flixel.FlxG.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("bellero/textures/cinematics/ssslogo_draw"), false);
            m_logo.x = org.flixel.FlxG.width * 0.5f - m_logo.width * 0.5f;
            m_logo.y = org.flixel.FlxG.height * 0.5f - m_logo.height * 0.5f;
            m_logo.alpha = 0;
            m_tweenManager.ToAlpha(m_logo, 1.0f, 1.5f, EaseType.EASE_INOUTSIN, 0.0f, null);
            // _splashDone only sets a flag. The state change happens in update, after the tween
            // manager has finished its update.
            m_tweenManager.ToAlpha(m_logo, 0.0f, 1.5f, EaseType.EASE_INOUTSIN, 2.0f, _splashDone);

            add(m_logo);
        }

        protected void _splashDone(object _sender, EventArgs _e)
        {
            m_bDone = true;
        }
        
        override public void destroy()
        {
            base.destroy();
        }
        
        override public void update()
        {
            base.update();
            m_tweenManager.update();

            if ( m_bDone )
            { 
                FlxG.state = new LauncherState();
                // Clearing the flag stops the switch from running again if update is called once
                // more.
                m_bDone = false;
            }
        }

        private FlxSprite m_logo;
        private TweenManager m_tweenManager;
        private bool m_bDone = false;
    }
}
