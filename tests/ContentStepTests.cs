/*
 * Runs the content step's Main on a fresh temporary source folder that holds a one-entry
 * textures.txt, with a separate output folder. It expects exit code 0 and loads the listed asset
 * through a ContentManager built on the fixture's game services.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace BELLERO.Tests
{
    /// <summary>The content step's placeholder textures, loaded through a real GraphicsDevice (run under xvfb-run).</summary>
    [Collection("Game")]
    public class ContentStepTests
    {
        readonly GameFixture m_game;

        public ContentStepTests(GameFixture _game)
        {
            m_game = _game;
        }

        [Fact]
        public void ListedTextureLoadsAtItsSize()
        {
            string source = Path.Combine(Path.GetTempPath(), "bellero-src-" + Guid.NewGuid().ToString("N"));
            string root = Path.Combine(Path.GetTempPath(), "bellero-out-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(source);
            // The asset name contains a space, so the passing load shows that the last two fields
            // of an entry give the size, 40 by 24.
            File.WriteAllText(Path.Combine(source, "textures.txt"), "# asset width height\nbellero/gfx/sample tile 40 24\n");
            Assert.Equal(0, ContentStep.Program.Main(new[] { source, root }));

            Texture2D texture = new ContentManager(m_game.Game.Services, root).Load<Texture2D>("bellero/gfx/sample tile");
            Assert.Equal(new Point(40, 24), new Point(texture.Width, texture.Height));
        }
    }
}
