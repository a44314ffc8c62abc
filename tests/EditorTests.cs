using System;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using BELLERO.BTM;
using BELLERO.UI;
using org.flixel;
using Xunit;

namespace BELLERO.Tests
{
    /// <summary>
    /// The level editor's parameter menu, typed on the keyboard as the editor's cursor hands it an
    /// actor of a loaded level.
    /// </summary>
    [Collection("Game")]
    public class EditorTests
    {
        readonly GameFixture m_game;

        public EditorTests(GameFixture _game)
        {
            m_game = _game;
        }

        /// <summary>A ground block of m01, whose only behaviour has no parameter of its own.</summary>
        Actor ground()
        {
            if (!GameFixture.Field<bool>(BELLERO.Managers.ResourcesLibrary.Instance, "m_bLoaded"))
            {
                m_game.ReachMainMenu();
            }
            PlayState state = new PlayState(true, false, "m01", "Main");
            FlxG.state = state;
            Assert.True(m_game.RunUntil(() => m_game.State == state && state.Level != null && state.Level.MainPlayer.visible));
            return state.Level.LayerPhysics.members.OfType<Actor>().First(a => a.FriendlyName == "ground");
        }

        /// <summary>Presses the keys one after the other, the menu reading each frame as the cursor runs it.</summary>
        void type(MenuActorParamEdit _menu, params Keys[] _keys)
        {
            foreach (Keys key in _keys)
            {
                m_game.Hold(key);
                m_game.Frames(1);
                _menu.update();
                m_game.Release(key);
                m_game.Frames(1);
                _menu.update();
            }
        }

        [Fact]
        public void ParamMenuTypesANegativeIntAFloatWithOneDotAndKeepsAValueLeftUnreadable()
        {
            Actor actor = ground();
            Behaviour physics = actor.getBehaviour("physics");
            physics.addParameterInt("Int", 5, true);
            physics.addParameterInt("Kept", 7, true);
            physics.addParameterFloat("Float", 1.5f, true);
            MenuActorParamEdit menu = new MenuActorParamEdit(new FlxGroup());

            // The ints come first, then the floats.
            menu.tweakActor(actor);
            Assert.True(menu.Visible);
            type(menu, Keys.Subtract, Keys.NumPad3, Keys.Enter);
            Assert.Equal(-3, physics.getIntParameter("Int"));
            type(menu, Keys.Subtract, Keys.Enter);
            Assert.Equal(7, physics.getIntParameter("Kept"));
            type(menu, Keys.Back, Keys.OemPeriod, Keys.NumPad7, Keys.Enter);
            Assert.Equal(1.7f, physics.getFloatParameter("Float"));
            Assert.False(menu.Visible);
        }

        [Fact]
        public void ParamMenuRefusesAnActorWhoseParametersAreNoneEditable()
        {
            Actor actor = ground();
            actor.getBehaviour("physics").addParameterInt("Fixed", 1, false);
            MenuActorParamEdit menu = new MenuActorParamEdit(new FlxGroup());

            menu.tweakActor(actor);
            Assert.False(menu.Visible);
        }
    }
}
