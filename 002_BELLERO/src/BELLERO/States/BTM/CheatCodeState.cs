/*
 * Runs a menu screen that listens for gamepad button sequences. Every frame each CheatSequence
 * gets its own update; when one reports JustValidated, the save is flagged as cheated, the screen
 * flashes green and shakes, the matching effect is applied, and its confirmation text is stacked
 * under the pulsing "Cheat" title. The return corner button starts a white flash whose completion
 * callback switches to the main menu.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using org.flixel;
using BELLERO.Tween;
using BELLERO.Util;
using BELLERO.Managers.BTM;
using BELLERO.Managers;

namespace BELLERO.States.BTM
{
    public class CheatCodeState : TemplateGameMenu
    {
        /// <summary>
        /// The title is centred vertically at 20% of the screen height, and confirmation lines are
        /// placed relative to the title's bottom edge.
        /// </summary>
        private static float TxtCheatPercY = 0.20f;
        private static float TxtCheatScale = 3;

        private FlxText m_txtCheat = null;
        private List<CheatSequence> m_cheatSequences = new List<CheatSequence>(10);
        private int m_numCheatDisplayed = 0;
        private bool m_bReturnToMainRequest = false;

        public CheatCodeState()
        {
            
        }

        public override void create()
        {
            base.create();

            _templateBuildBackground();
            _templateBuildFrameAndLogo(TemplateGameMenu.eLogoPosition.LeftTiny);
            _templateBuildCornerIcons(TemplateGameMenu.eButtonAction.Quit, TemplateGameMenu.eButtonAction.NoAction, TemplateGameMenu.eButtonAction.NoAction);
            TextDataBase txtDB = TextDataBase.Instance;
            _templateChangeIconsTexts(txtDB.getText("TXT_RETURN"), "", "");

            m_txtCheat = new FlxText(0.0f, 0.0f, FlxG.width);
            m_txtCheat.alignment = FlxJustification.Center;
            m_txtCheat.scale = TxtCheatScale;
            m_txtCheat.text = "Cheat";
            m_txtCheat.color = Color.Black;
            m_txtCheat.UseRounding = false;
            m_txtCheat.x = 0.0f;
            m_txtCheat.y = (FlxG.height * TxtCheatPercY) - m_txtCheat.height * 0.5f;
            m_txtCheat.alpha = 0.2f;
            // Pulses the title between alpha 0.2 and 1 over 1.5 seconds, ping-ponging for as long
            // as the screen is shown.
            m_tweenManager.ToAlpha(m_txtCheat, 1.0f, 1.5f, EaseType.EASE_INOUTSIN, 0.0f, LoopType.PingPong);
            add(m_txtCheat);

            _buildCheatSequences();
        }

        /// <summary>
        /// Registers four eight-button sequences, each paired with the effect id that
        /// _unlockDependingType applies when the sequence completes.
        /// </summary>
        protected void _buildCheatSequences()
        {
            CheatSequence cheatSeq = new CheatSequence("Right stick button fly Mode unlocked!", CheatSequence.eCheatId.CanUseFlyMode);
            cheatSeq.addButtonToSequence(Buttons.DPadUp);
            cheatSeq.addButtonToSequence(Buttons.Y);
            cheatSeq.addButtonToSequence(Buttons.DPadDown);
            cheatSeq.addButtonToSequence(Buttons.A);
            cheatSeq.addButtonToSequence(Buttons.DPadLeft);
            cheatSeq.addButtonToSequence(Buttons.X);
            cheatSeq.addButtonToSequence(Buttons.DPadRight);
            cheatSeq.addButtonToSequence(Buttons.B);
            m_cheatSequences.Add(cheatSeq);

            cheatSeq = new CheatSequence("All levels unlocked!", CheatSequence.eCheatId.UnlockAllLevel);
            cheatSeq.addButtonToSequence(Buttons.Y);
            cheatSeq.addButtonToSequence(Buttons.A);
            cheatSeq.addButtonToSequence(Buttons.X);
            cheatSeq.addButtonToSequence(Buttons.B);
            cheatSeq.addButtonToSequence(Buttons.Y);
            cheatSeq.addButtonToSequence(Buttons.A);
            cheatSeq.addButtonToSequence(Buttons.X);
            cheatSeq.addButtonToSequence(Buttons.B);
            m_cheatSequences.Add(cheatSeq);

            cheatSeq = new CheatSequence("All BTMs unlocked!", CheatSequence.eCheatId.UnlockAllMainBTM);
            cheatSeq.addButtonToSequence(Buttons.DPadUp);
            cheatSeq.addButtonToSequence(Buttons.DPadDown);
            cheatSeq.addButtonToSequence(Buttons.DPadLeft);
            cheatSeq.addButtonToSequence(Buttons.DPadRight);
            cheatSeq.addButtonToSequence(Buttons.DPadUp);
            cheatSeq.addButtonToSequence(Buttons.DPadDown);
            cheatSeq.addButtonToSequence(Buttons.DPadLeft);
            cheatSeq.addButtonToSequence(Buttons.DPadRight);
            m_cheatSequences.Add(cheatSeq);

            cheatSeq = new CheatSequence("All Tetrobots updates!", CheatSequence.eCheatId.AllTetrobotUpdgrade);
            cheatSeq.addButtonToSequence(Buttons.A);
            cheatSeq.addButtonToSequence(Buttons.B);
            cheatSeq.addButtonToSequence(Buttons.X);
            cheatSeq.addButtonToSequence(Buttons.Y);
            cheatSeq.addButtonToSequence(Buttons.A);
            cheatSeq.addButtonToSequence(Buttons.B);
            cheatSeq.addButtonToSequence(Buttons.X);
            cheatSeq.addButtonToSequence(Buttons.Y);
            m_cheatSequences.Add(cheatSeq);
        }

        public override void update()
        {
            base.update();

            CheatSequence cheat = null;
            // Every sequence is updated every frame, even after one has validated, so each
            // sequence keeps tracking input independently of the others.
            for (int i = 0; i < m_cheatSequences.Count; i++)
            {
                cheat = m_cheatSequences[i];

                cheat.update();
                if (cheat.JustValidated)
                {
                    // The cheated flag is set before the effect is applied and is never cleared
                    // here.
                    BELLERO.BTM.GameVars.CheatedSave = 1;
                    FlxG.flash.start(Color.Green, 0.25f, null, true);
                    FlxG.quake.start(0.01f, 0.25f);
                    _unlockDependingType(cheat.CheatId);

                    // The counter is incremented before placing the text, so the first line
                    // already sits one slot below the title. Example: with the title at y 100,
                    // title height 30 and line height 20, the first line lands at 1*(20+20)+100+30
                    // = 170 and the second at 210. Each validation, repeated ones included, adds a
                    // new line.
                    m_numCheatDisplayed++;
                    FlxText txtDisplay = new FlxText(0.0f, 0.0f, FlxG.width);
                    txtDisplay.text = cheat.ValidationText;
                    txtDisplay.alignment = FlxJustification.Center;
                    txtDisplay.scale = 2.0f;
                    txtDisplay.y = (m_numCheatDisplayed * (txtDisplay.height + 20.0f)) + m_txtCheat.y + m_txtCheat.height;
                    add(txtDisplay);
                }
            }
        }

        protected void _unlockDependingType(CheatSequence.eCheatId _cheatId)
        {
            switch (_cheatId)
            {
                case CheatSequence.eCheatId.CanUseFlyMode:
                    {
                        BELLERO.BTM.GameVars.CheatCanFly = true;
                    } break;
                case CheatSequence.eCheatId.UnlockAllMainBTM:
                    {
                        // Only the "Main" group's BTMs are unlocked, whereas the level unlock
                        // applies to four groups.
                        LevelDataBase.Instance.cheatUnlockAllBtm("Main");
                    } break;
                case CheatSequence.eCheatId.UnlockAllLevel:
                    {
                        LevelDataBase.Instance.cheatUnlockAllLevel("Main");
                        LevelDataBase.Instance.cheatUnlockAllLevel("Bonus01");
                        LevelDataBase.Instance.cheatUnlockAllLevel("Tracks");
                        LevelDataBase.Instance.cheatUnlockAllLevel("Chocolate");
                    } break;
                case CheatSequence.eCheatId.AllTetrobotUpdgrade:
                    {
                        BELLERO.BTM.GameVars.PlayerCanDoLines = 1;
                        BELLERO.BTM.GameVars.PlayerCanDoPuzzle = 1;
                        // This toggles drill step 3 rather than setting it, so entering the
                        // sequence a second time turns that step off again.
                        Actor.SetCanBeDrilled(Actor.UpdateDrillStep03, !Actor.CanBeDrilled(Actor.UpdateDrillStep03));
                    } break;
            }
        }

        /// <summary>
        /// Overridden empty so this action does nothing on this screen.
        /// </summary>
        protected override void _onThanks()
        {
            // Do Nothing.
        }

        protected override void _onReturnPressed()
        {
            m_bLastEventProcessed = false;

            // The request flag stops repeated presses during the flash from starting more flashes
            // or more state switches.
            if(!m_bReturnToMainRequest)
            {
                m_bReturnToMainRequest = true;
                // _onGoToMain is handed to the flash as its completion callback, so the state
                // change happens only once the flash has finished.
                FlxG.flash.start(Color.White, 0.5f, _onGoToMain, true);
            }
        }

        protected override void _onSelectPressed()
        {
            // Do Nothing.
        }

        /// <summary>
        /// Replacing FlxG.state discards this screen along with its displayed cheat texts.
        /// </summary>
        protected void _onGoToMain(object _sender, EventArgs _e)
        {
            FlxG.state = new MenuMainState(false, false);
        }
    }
}
