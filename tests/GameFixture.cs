using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using org.flixel;
using Xunit;

namespace BELLERO.Tests
{
    /// <summary>
    /// Tests that need the running game share one: FlxG and the game's managers are static, so one
    /// FlxFactory serves the whole "Game" collection, one test at a time.
    /// </summary>
    [CollectionDefinition("Game", DisableParallelization = true)]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// The real program (FlxFactory and its FlxGame) stepped frame by frame at a fixed 1/30 s,
    /// with keys pressed through the keyboard that the gamepad stand-in reads.
    /// </summary>
    public class GameFixture : IDisposable
    {
        static readonly List<Keys> s_keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        static readonly MethodInfo s_runQueuedGraphics = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
        static readonly GameTime s_frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 30.0));

        public readonly string SaveRoot = Path.Combine(Path.GetTempPath(), "bellero-saves-" + Guid.NewGuid().ToString("N"));
        public readonly FlxFactory Game;
        public readonly FlxGame Flx;

        public GameFixture()
        {
            StorageDevice.RootPath = SaveRoot;
            Game = new FlxFactory(new[] { "-f", "0" });
            Game.RunOneFrame();
            Flx = Game.Components.OfType<FlxGame>().Single();
        }

        public FlxState State
        {
            get { return Flx.m_state; }
        }

        /// <summary>Runs frames: every component's Update (the guide stand-in, FlxGame), then FlxGame's Draw and the present.</summary>
        public void Frames(int _count)
        {
            for (int i = 0; i < _count; i++)
            {
                foreach (IUpdateable component in Game.Components.OfType<IUpdateable>().ToList())
                {
                    component.Update(s_frame);
                }
                Flx.Draw(s_frame);
                Game.GraphicsDevice.Present();
                // The graphics work that loader threads queue for this thread, as the platform's loop runs it.
                s_runQueuedGraphics.Invoke(null, null);
            }
        }

        /// <summary>Runs frames until the condition holds; false if it still does not after _maxFrames.</summary>
        public bool RunUntil(Func<bool> _condition, int _maxFrames = 900)
        {
            for (int i = 0; i < _maxFrames; i++)
            {
                if (_condition())
                {
                    return true;
                }
                Frames(1);
                System.Threading.Thread.Sleep(1);
            }
            return _condition();
        }

        /// <summary>The one save container (a folder named by the game) under a storage root.</summary>
        public static string SaveContainer(string _root)
        {
            return Directory.GetDirectories(_root).Single();
        }

        /// <summary>A non-public instance field of the object, looked up through its base classes.</summary>
        public static T Field<T>(object _owner, string _name)
        {
            for (Type type = _owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(_name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (info != null)
                {
                    return (T)info.GetValue(_owner);
                }
            }
            throw new MissingFieldException(_name);
        }

        public void Hold(Keys _key)
        {
            if (!s_keys.Contains(_key))
            {
                s_keys.Add(_key);
            }
        }

        public void Release(Keys _key)
        {
            s_keys.Remove(_key);
        }

        /// <summary>Presses and releases a key over a few frames, as a short tap of the pad button it maps to.</summary>
        public void Press(Keys _key)
        {
            Hold(_key);
            Frames(2);
            Release(_key);
            Frames(2);
        }

        /// <summary>Goes from wherever the game is to the main menu, through splash, launcher and Start.</summary>
        public void ReachMainMenu()
        {
            if (!(State is BELLERO.States.BTM.MenuMainState))
            {
                // Start is taken once the launcher has loaded; pressing earlier is harmless.
                Assert.True(RunUntil(() => State is BELLERO.BTM.LauncherState));
                for (int i = 0; i < 60 && !(State is BELLERO.States.BTM.MenuMainState); i++)
                {
                    Press(Keys.F1);
                    RunUntil(() => State is BELLERO.States.BTM.MenuMainState, 20);
                }
                Assert.True(State is BELLERO.States.BTM.MenuMainState);
            }
        }

        /// <summary>
        /// The game is left to the end of the test process: disposing the SDL platform from the
        /// runner's thread, not the one that made the window, hangs.
        /// </summary>
        public void Dispose()
        {
            s_keys.Clear();
        }
    }
}
