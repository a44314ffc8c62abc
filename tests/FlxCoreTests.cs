/*
 * Exercises the flixel core without the game loop. It checks sheet frames and animation on
 * FlxSprite by drawing into a small target and reading one pixel. It checks FlxObject motion under
 * drag, acceleration and a velocity cap, FlxU collision solving against fixed blocks, and FlxGroup
 * membership and updates. Motion and animation timing read the static FlxG.elapsed, so each test
 * sets it before updating.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using org.flixel;
using Xunit;

namespace BELLERO.Tests
{
    [Collection("Game")]
    public class FlxCoreTests
    {
        readonly GameFixture m_game;

        public FlxCoreTests(GameFixture _game)
        {
            m_game = _game;
        }

        /// <summary>
        /// Counts update calls and skips the base update, so the object never moves.
        /// </summary>
        class CountingObject : FlxObject
        {
            public int updates;

            public override void update()
            {
                updates++;
            }
        }

        static void SetElapsed(float _seconds)
        {
            FlxG.elapsed = _seconds;
        }

        /// <summary>
        /// Draws the sprite alone into a target of its frame size and reads the colour at the
        /// centre.
        /// </summary>
        static Color DrawnCentre(GraphicsDevice _device, FlxSprite _sprite)
        {
            // The 8x8 target matches one frame, so its centre pixel, index 4 * 8 + 4 = 36, lies
            // inside the sprite.
            using (RenderTarget2D target = new RenderTarget2D(_device, 8, 8))
            using (SpriteBatch batch = new SpriteBatch(_device))
            {
                _device.SetRenderTarget(target);
                _device.Clear(Color.Transparent);
                // Opaque blending and point sampling pass the frame colour through unmixed, so
                // colours can be compared exactly.
                batch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp);
                _sprite.render(batch);
                batch.End();
                _device.SetRenderTarget(null);
                Color[] pixels = new Color[64];
                target.GetData(pixels);
                return pixels[4 * 8 + 4];
            }
        }

        [Fact]
        public void FramesAreCutRowByRowAndAnAnimationStepsThroughThemThenFinishes()
        {
            {
                GraphicsDevice device = m_game.Game.GraphicsDevice;

                // Three 8x8 frames per row, two rows; frame i is filled with colours[i].
                Color[] colours = { Color.Red, Color.Lime, Color.Blue, Color.Yellow, Color.Magenta, Color.Cyan };
                Color[] texels = new Color[24 * 16];
                for (int i = 0; i < texels.Length; i++)
                {
                    // Example: texel 200 is at x 8, y 8, so it is in column 1, row 1 and gets
                    // colours[4], Magenta.
                    int column = (i % 24) / 8;
                    int row = (i / 24) / 8;
                    texels[i] = colours[row * 3 + column];
                }
                using (Texture2D sheet = new Texture2D(device, 24, 16))
                {
                    sheet.SetData(texels);
                    FlxSprite sprite = new FlxSprite();
                    // Cut into 8x8 frames, the sprite takes the size of one frame, not the sheet's
                    // 24x16.
                    sprite.loadGraphic(sheet, true, false, 8, 8);
                    sprite.scrollFactor = Vector2.Zero;
                    Assert.Equal(8f, sprite.width);
                    Assert.Equal(8f, sprite.height);

                    // Sheet frames 1, 4 and 5 are Lime, Magenta and Cyan; 10 frames a second gives
                    // the 0.1 s delay checked at the end.
                    sprite.addAnimation("once", new[] { 1, 4, 5 }, 10, false);
                    sprite.play("once");
                    Assert.Equal(Color.Lime, DrawnCentre(device, sprite));

                    // 0.15 s passes the 0.1 s delay once, moving to index 1 of the animation,
                    // which is sheet frame 4.
                    SetElapsed(0.15f);
                    sprite.update();
                    Assert.Equal(1, sprite.CurFrame);
                    Assert.True(sprite.CurFrameJustChanged);
                    Assert.False(sprite.finished);
                    Assert.Equal(Color.Magenta, DrawnCentre(device, sprite));

                    // Two more steps reach index 2, sheet frame 5, and finish the animation.
                    sprite.update();
                    sprite.update();
                    Assert.True(sprite.finished);
                    Assert.Equal(2, sprite.CurFrame);
                    Assert.Equal(Color.Cyan, DrawnCentre(device, sprite));

                    // A finished non-looped animation stays on its last frame.
                    sprite.update();
                    Assert.Equal(2, sprite.CurFrame);
                    Assert.False(sprite.CurFrameJustChanged);

                    // The copy shows the same frame but its animations are its own.
                    FlxSprite copy = new FlxSprite(sprite);
                    Assert.Equal(Color.Cyan, DrawnCentre(device, copy));
                    copy.CurAnim.changeDelay(2f);
                    Assert.Equal(0.1f, sprite.CurAnim.delay, 5);
                }
            }
        }

        [Fact]
        public void DragSlowsOnlyWithoutAccelerationAndMaxVelocityCaps()
        {
            // With no X acceleration, drag takes 50 * 0.1 = 5 off the velocity.
            SetElapsed(0.1f);
            FlxObject o = new FlxObject();
            o.velocity.X = 100;
            o.drag.X = 50;
            o.update();
            // Velocity goes 100 -> 95; the step uses the mean, 97.5.
            Assert.Equal(95f, o.velocity.X, 3);
            // x gains that mean times elapsed: 97.5 * 0.1 = 9.75.
            Assert.Equal(9.75f, o.x, 3);
            // Thirty steps of 5 would remove 150, more than the 95 left, so the velocity must
            // clamp at 0.
            for (int i = 0; i < 30; i++)
            {
                o.update();
            }
            // Drag stops the object without sending it back.
            Assert.Equal(0f, o.velocity.X);
            float stoppedAt = o.x;
            o.update();
            Assert.Equal(stoppedAt, o.x);

            // Y has acceleration, so its drag is ignored and one step gives 1000 * 0.1 = 100.
            o.acceleration.Y = 1000;
            o.drag.Y = 10000;
            o.maxVelocity.Y = 250;
            o.update();
            Assert.Equal(100f, o.velocity.Y, 3);
            // Five more steps would reach 600 uncapped; maxVelocity holds the value at 250.
            for (int i = 0; i < 5; i++)
            {
                o.update();
            }
            Assert.Equal(250f, o.velocity.Y, 3);

            // Nothing moves an object that does not move.
            o.moves = false;
            float y = o.y;
            o.update();
            Assert.Equal(y, o.y);
        }

        [Fact]
        public void FallingObjectLandsOnAFixedBlockAndWalksOverTheNextOne()
        {
            SetElapsed(0.1f);
            FlxObject left = new FlxObject { x = 0, y = 100, width = 64, height = 64, @fixed = true };
            FlxObject right = new FlxObject { x = 64, y = 100, width = 64, height = 64, @fixed = true };
            // The walker spans x 30 to 50 over the left block; falling 200 * 0.1 = 20 puts its
            // bottom at 110, 10 into the block top at 100.
            FlxObject walker = new FlxObject { x = 30, y = 60, width = 20, height = 30 };
            walker.velocity.Y = 200;
            walker.update();
            Assert.True(walker.y + walker.height > 100);

            FlxSpriteCollisionEvent hit = new FlxSpriteCollisionEvent(left, walker);
            // solveXCollision reports false here and solveYCollision handles the overlap: it lifts
            // the walker to 100 - 30 = 70, stops the fall and sets onFloor.
            Assert.False(FlxU.solveXCollision(null, hit));
            Assert.True(FlxU.solveYCollision(null, hit));
            Assert.Equal(70f, walker.y, 3);
            Assert.Equal(0f, walker.velocity.Y);
            Assert.True(walker.onFloor);

            // Walking right with gravity: crossing onto the next block is not a wall.
            walker.acceleration.Y = 500;
            walker.velocity.X = 200;
            // x goes 50, 70, 90: at 50 the walker straddles the seam at 64, and from 70 it is over
            // the right block alone.
            for (int i = 0; i < 3; i++)
            {
                float xBefore = walker.x;
                walker.update();
                // Both blocks are solved each step, X before Y; the x check shows that no X pass
                // pushes the walker back at the seam.
                foreach (FlxObject block in new[] { left, right })
                {
                    FlxSpriteCollisionEvent e = new FlxSpriteCollisionEvent(block, walker);
                    FlxU.solveXCollision(null, e);
                    FlxU.solveYCollision(null, e);
                }
                Assert.Equal(xBefore + 20f, walker.x, 3);
                Assert.Equal(70f, walker.y, 3);
                Assert.Equal(0f, walker.velocity.Y);
            }
        }

        [Fact]
        public void GroupAddsOnceRemovesAndUpdatesOnlyLiveActiveMembers()
        {
            FlxGroup group = new FlxGroup();
            group.scrollFactor = Vector2.Zero;
            CountingObject a = new CountingObject();
            CountingObject b = new CountingObject();
            CountingObject c = new CountingObject();
            group.add(a);
            group.add(a);
            // Passing true copies the group's zero scroll factor onto b, while a keeps its default
            // of One.
            group.add(b, true);
            group.add(c);
            Assert.Equal(new FlxObject[] { a, b, c }, group.members.ToArray());
            Assert.Equal(Vector2.Zero, b.scrollFactor);
            Assert.Equal(Vector2.One, a.scrollFactor);

            b.active = false;
            // Inactive b and killed c are skipped, so only a updates.
            c.kill();
            group.update();
            Assert.Equal(new[] { 1, 0, 0 }, new[] { a.updates, b.updates, c.updates });

            // After the removal, dead c stays a member in order and is still skipped.
            group.remove(a);
            b.active = true;
            group.update();
            Assert.Equal(new FlxObject[] { b, c }, group.members.ToArray());
            Assert.Equal(new[] { 1, 1, 0 }, new[] { a.updates, b.updates, c.updates });
        }
    }
}
