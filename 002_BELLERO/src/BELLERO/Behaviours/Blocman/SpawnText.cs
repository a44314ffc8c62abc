/*
 * Displays a localized text centered on its owning actor. init reads the text id, scale, color and
 * optional shadow from the behaviour parameters and builds an FlxText. It registers itself as a
 * renderer only when a text was made. render then recenters and draws the text each frame, and
 * onParamsChanged reruns init.
 */
using System;
using org.flixel;
using BELLERO.Managers.BTM;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BELLERO.Behaviours.Blocman
{
    class SpawnText:Behaviour
    {
        /// <summary>
        /// Stays null when TextIdOrNil is null or empty, so renderer registration and drawing are
        /// both skipped.
        /// </summary>
        FlxText m_text;

        public SpawnText(string _id, Actor _owner, Actor.eActorMaterial _material)
            : base(_id, _owner, _material)
        {
        }

        protected override void initOwnerFlixelProperties()
        {
            // Nothing to do ..
        }

        public override void init()
        {
            string textId = getStringParameter("TextIdOrNil");
            if (textId != null && textId.Length > 0)
            {
                string textIntel = TextDataBase.Instance.getText(textId);
                // The text is laid out in a 500 pixel wide field, and render centers that whole
                // width on the owner, so centered alignment keeps the glyphs over the owner's
                // middle.
                m_text = new FlxText(0, 0, 500, textIntel);
                m_text.alignment = FlxJustification.Center;
                m_text.scale = getFloatParameter("Scale");
                m_text.scrollFactor = m_owner.scrollFactor;

                string colorStr = getStringParameter("Color");
                // Read as four ';' separated floats, red, green, blue, then alpha; for example
                // "1;0.5;0;1" gives opaque orange, with each channel in 0 to 1 for the XNA float
                // Color constructor.
                string[] tmp = colorStr.Split(';');
                m_text.color = new Color(Convert.ToSingle(tmp[0]),Convert.ToSingle(tmp[1]), Convert.ToSingle(tmp[2]));
                m_text.alpha = Convert.ToSingle(tmp[3]);

                // arriba, shadow
                float fShadowOffset = getFloatParameter("ShadowOffset");
                // A zero or negative offset turns the shadow off; ShadowColor uses the same
                // four-value format, with alpha folded into the shadow color itself.
                if (fShadowOffset > 0)
                {
                    string shadowColor = getStringParameter("ShadowColor");
                    tmp = shadowColor.Split(';');
                    m_text.shadow = new Color(Convert.ToSingle(tmp[0]), Convert.ToSingle(tmp[1]), Convert.ToSingle(tmp[2]), Convert.ToSingle(tmp[3]));
                    m_text.UseShadow = true;
                }
                else
                {
                    m_text.UseShadow = false;
                }
            }

            if (m_text != null)
            {
                _registerRendererBehaviour();

                // *** Make it ignore camera culling !
                m_owner.AlwaysVisible = true;
            }

            // *** In lib mode owner just Whatever ... -> display a ghostly ^_^
            if (m_owner.Level.PlayableMode)
                m_owner.alpha = 0;
            else
                m_owner.alpha = 0.5f;
        }

        public override void deinit()
        {
        }

        public override void update()
        {
        }

        public override void checkCollisions()
        {
        }

        public override void onOverlapsCallback(FlxSpriteCollisionEvent _event, int _callbackId)
        {
        }

        public override void render(SpriteBatch spriteBatch)
        {
            if (m_text != null)
            {
                // Example: an owner at x 100 with width 32 and the 500 wide text gives x = 100 +
                // 16 - 250 = -134.
                m_text.x = m_owner.x + m_owner.width * 0.5f - m_text.width * 0.5f;              // *** center text around it's owner
                m_text.y = m_owner.y + m_owner.height*0.5f - m_text.height * 0.5f;              // *** center text around it's owner
                m_text.render(spriteBatch);                                                     // *** our Renderer has no clever z-sorting, so manually m_text.render() is preferred but doesn't give z-order flexibility check Renderer.fullRender_oldStyle() to set the proper z-order
            }
        }

        public override void onParamsChanged()
        {
            init();
        }
    }
}
