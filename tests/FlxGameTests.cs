/*
 * Checks that assigning FlxG.state only schedules a switch. FlxGame performs it inside its next
 * Update: it destroys the old state and creates the new one before that same Update runs the new
 * state's update. RecordingState appends each of those calls to a shared log so their order can be
 * compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using org.flixel;
using Xunit;

namespace BELLERO.Tests
{
    [Collection("Game")]
    public class FlxGameTests
    {
        readonly GameFixture m_game;

        public FlxGameTests(GameFixture _game)
        {
            m_game = _game;
        }

        class RecordingState : FlxState
        {
            private readonly string m_name;
            private readonly List<string> m_log;

            public RecordingState(string _name, List<string> _log)
            {
                m_name = _name;
                m_log = _log;
            }

            public override void create()
            {
                m_log.Add(m_name + ".create");
            }

            public override void update()
            {
                m_log.Add(m_name + ".update");
                base.update();
            }

            public override void destroy()
            {
                m_log.Add(m_name + ".destroy");
                base.destroy();
            }
        }

        [Fact]
        public void StateAssignedDuringAFrameSwitchesAtTheNextUpdate()
        {
            {
                FlxGame flxGame = m_game.Flx;
                // One 1/60 s frame, with a total game time of zero.
                GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 60.0));
                List<string> log = new List<string>();

                // The assignment alone logs nothing; create waits for Update.
                FlxG.state = new RecordingState("A", log);
                Assert.Empty(log);
                flxGame.Update(frame);
                Assert.Equal(new[] { "A.create", "A.update" }, log);

                log.Clear();
                FlxG.state = new RecordingState("B", log);
                Assert.Empty(log);
                flxGame.Update(frame);
                // A's destroy comes first, then B's create and update, all within one Update call.
                Assert.Equal(new[] { "A.destroy", "B.create", "B.update" }, log);
            }
        }
    }
}
