/*
 * Shows a debug settings screen: a centered background image, a bar menu and a help line, drawn on
 * a white backdrop. create saves the current FlxG.backColor, switches it to white and builds the
 * scene. update drives the menu each frame. When the menu raises its validation event, the saved
 * color is restored and the game moves on to LauncherState.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using org.flixel;

namespace BELLERO.BTM
{
    public class ScreenSizeState : FlxState
    {
        #region Vars
        private FlxSprite m_background;
        private UI.MenuSettingBars m_menu;

        /// <summary>
        /// Holds the backdrop color that was active before this state; create overwrites this
        /// initial value, and _onValitation writes it back.
        /// </summary>
        private Color m_backColorSave = Color.Black;
        #endregion

        #region Contructor(s)

        public ScreenSizeState()
        {
        }
        #endregion

        #region Methods

        protected void _build()
        {
            // Background
            m_background = new FlxSprite();
            m_background.loadGraphic(FlxG.Content.Load<Texture2D>("bellero/textures/cinematics/bg3"), false);

            // Centers the sprite on screen, e.g. a 1000-pixel-wide image on a 1280-wide screen
            // gets x = 640 - 500 = 140.
            m_background.x = FlxG.width * 0.5f - m_background.width * 0.5f;
            m_background.y = FlxG.height * 0.5f - m_background.height * 0.5f;

            this.add(m_background);

            // Menu
            m_menu = new UI.MenuSettingBars(defaultGroup);
            m_menu.OnMenuValidation += _onValitation;

            // Build HUD
            FlxText text = new FlxText(0, 0, FlxG.width);
            text.text = "Debug configuration screen: LeftStick up/down to choose attrib | left/right to tweak | [A] to proceed";
            text.alignment = FlxJustification.Center;
            // Puts the help line three text heights above the bottom edge.
            text.y = FlxG.height - text.height * 3;
            add(text);
        }
        #endregion

        #region Engine

        override public void create()
        {
            m_backColorSave = FlxG.backColor;
            FlxG.backColor = Color.White;
            _build();
        }

        override public void destroy()
        {
            base.destroy();
        }

        override public void update()
        {
            base.update();
            // The menu's update is called here, after base.update.
            m_menu.update();
        }
        #endregion

        #region Events

        protected void _onValitation(object sender, EventArgs e)
        {
            FlxG.backColor = m_backColorSave;
            FlxG.state = new LauncherState();
        }
        #endregion
    }
}
