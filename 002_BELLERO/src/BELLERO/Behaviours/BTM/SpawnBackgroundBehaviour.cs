/*
 * Draws one texture repeated across the whole screen, anchored to the owner's scrolled screen
 * position, so the pattern moves at the owner's scroll rate. init reads the two scroll factors and
 * the image name from parameters, registers the behaviour as the owner's renderer and sizes the
 * tile grid. Each frame, render works out which tile should sit at the screen's top-left corner
 * and draws the grid from there with a single reused sprite.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using org.flixel;
using BELLERO.BTM;

namespace BELLERO.Behaviours.BTM
{
    class SpawnBackgroundBehaviour : Behaviour
    {
        private FlxSprite m_background = null;

        private int m_numTilex = 0;
        private int m_numTiley = 0;

        public SpawnBackgroundBehaviour(string _id, Actor _owner, Actor.eActorMaterial _material) :
            base(_id, _owner, _material)
        {
            m_owner.AlwaysVisible = true;
        }

        protected override void initOwnerFlixelProperties()
        {
        }

        public override void init()
        {
            m_owner.scrollFactor.X = getFloatParameter("scrollfactorx");
            m_owner.scrollFactor.Y = getFloatParameter("scrollfactory");

            m_owner.addRendererBehaviour(this);

            m_background = new FlxSprite();
            m_background.loadGraphic(FlxG.Content.Load<Texture2D>("bellero/textures/" + getStringParameter("image")));
            // A zero scroll factor makes the x and y set in render act as screen positions, with
            // no further camera offset added.
            m_background.scrollFactor = Vector2.Zero;

            // The number of whole tiles per screen plus two, to cover the partial tiles on both sides
            // of the offset. For example, a 320 px screen with 100 px tiles gives 3 + 2 = 5
            // columns. A texture larger than the screen gives 2.
            m_numTilex = (int)(FlxG.width / m_background.width) + 2;
            m_numTiley = (int)(FlxG.height / m_background.height) + 2;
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
            // The anchor for the tiling; it already includes the owner's scroll factors, so the
            // pattern moves at the owner's rate.
            Vector2 screenMofScroll = m_owner.getScreenXY();

            // Copied every frame so any tint applied to the owner reaches every tile.
            m_background.color = m_owner.color;

            // Whole tiles between the anchor and the screen's left or top edge; the int cast
            // truncates toward zero.
            int offscreenTilex = (int)((0.0f - screenMofScroll.X) / m_background.width);
            int offscreenTiley = (int)((0.0f - screenMofScroll.Y) / m_background.height);

            // With a positive anchor, truncation stops at or after the edge, so one more tile is
            // stepped back. Example with 100 px tiles: anchor X 30 gives 0, then -1, so the first
            // column starts at 30 - 100 = -70. Anchor X -250 gives 2, so it starts at -250 + 200 =
            // -50.
            if (0.0f < screenMofScroll.X)
            {
                offscreenTilex -= 1;
            }
            if (0.0f < screenMofScroll.Y)
            {
                offscreenTiley -= 1;
            }

            float realOffscreenx = offscreenTilex * m_background.width;
            float realOffscreeny = offscreenTiley * m_background.height;

            // One sprite is moved before each draw, for m_numTilex by m_numTiley tiles, starting
            // one partial tile off the top-left corner.
            for (int x = 0; x < m_numTilex; ++x)
            {
                for (int y = 0; y < m_numTiley; ++y)
                {
                    m_background.x = screenMofScroll.X + x * m_background.width + realOffscreenx;
                    m_background.y = screenMofScroll.Y + y * m_background.height + realOffscreeny;
                    m_background.render(spriteBatch);
                }
            }
        }
    }
}
