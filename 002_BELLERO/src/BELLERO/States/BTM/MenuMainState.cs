/*
 * Builds and runs the game's main menu: a vertical list of entries, two arrow cursors that frame
 * the selected entry, corner button icons, a version label and menu music. The constructor
 * switches to the five-entry lists that end with GameFeatures, and create() then lays out one
 * MainMenuEntry per text id on a shared layer and selects entry 0. Each update() reads the stick
 * or D-pad to move the selection through _selectEntry, and watches for a held Start+Back chord
 * that opens a hidden cheat screen. The select, return, login and thanks overrides are fired by
 * the base template's buttons; once select has confirmed an entry, m_bValidating stays set and
 * freezes navigation, the chord check and login.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using BELLERO.Util;
using org.flixel;
using BELLERO;
using BELLERO.Tween;
using BELLERO.BTM;
using BELLERO.States.BTM;
using BELLERO.Managers.BTM;
using BELLERO.Managers;
using BELLERO.UI;
using precompiler;


namespace BELLERO.States.BTM
{
    /*
     * MENU GERERAL
     */
    class MenuMainState : TemplateGameMenu
    {
        // Privates vars
        private static float FirstEntryPercY = 0.4f;
        /// <summary>
        /// Group that holds every menu entry and both cursors; it is added after the version label.
        /// </summary>
        private BelleroGroup m_layer = null;
        private FlxText m_versionInfo = null;

        // Menu entries
        static private string[] EntriesTextsIds = { "TXT_PLAY_THE_GAME", "TXT_COMMUNITY", "TXT_OPTIONS", "TXT_CREDITS" };
        static private string[] EntriesTextsIdsWithFeature = { "TXT_PLAY_THE_GAME", "TXT_COMMUNITY", "TXT_OPTIONS", "TXT_CREDITS", "" };
        /// <summary>
        /// One entry per text id, so the index matches EntriesTextsIds and EntriesType; -1 in the
        /// two selection fields means nothing has been selected yet.
        /// </summary>
        private MainMenuEntry[] m_menuEntries = null;
        private int m_menuEntrySelected = -1;
        private int m_menuEntrySelectedOld = -1;
        /// <summary>
        /// Instance default with four types; the constructor replaces it with the five-type list,
        /// so every entry built in create() uses the longer list.
        /// </summary>
        private MainMenuEntry.eType[] EntriesType = { MainMenuEntry.eType.PlayTheGame, MainMenuEntry.eType.Community, MainMenuEntry.eType.Options, MainMenuEntry.eType.Credits };
        static private MainMenuEntry.eType[] EntriesTypeFeature = { MainMenuEntry.eType.PlayTheGame, MainMenuEntry.eType.Community, MainMenuEntry.eType.Options, MainMenuEntry.eType.Credits, MainMenuEntry.eType.GameFeatures };

        // Cursors
        private FlxSprite m_cursorLeft = null;
        private FlxSprite m_cursorRight = null;

        // Flags
        private bool m_bValidating = false;
        /// <summary>
        /// Set by the constructor and read once, at the end of create().
        /// </summary>
        private bool m_bFadeIn = false;
        /// <summary>
        /// Seconds Start and Back have been held together without a break; compared against
        /// TimeCheatMax.
        /// </summary>
        private float m_timeCheatPressed = 0.0f;
        /// <summary>
        /// Latches after the chord fires once, so its transition cannot start twice.
        /// </summary>
        private bool m_cheatMenuActivated = false;
        static private float TimeCheatMax = 3.0f;




        //---------------------------------------------------------------------
        /// Function called once when instance created
        //---------------------------------------------------------------------
        public MenuMainState(bool _bFadeIn, bool _bCcheckAch = false)
            : base()
        {
            // _bCcheckAch is not read here.
            m_bFadeIn = _bFadeIn;
            // EntriesTextsIds is static, so this assignment applies to the class as a whole; the
            // fifth text id is empty and stays unset on its entry.
            EntriesTextsIds = MenuMainState.EntriesTextsIdsWithFeature;
            EntriesType = MenuMainState.EntriesTypeFeature;
        }


        //---------------------------------------------------------------------
        /// Function called procedurebaly after the constructor
        //---------------------------------------------------------------------
        public override void create()
        {
            // Base init
            base.create();

            // Restore player properties
            GameVars.RestorePlayerProperties();
            // Called right after the restore; the false argument is passed to GameVars, whose
            // behaviour is defined there.
            GameVars.AvoidSavePlayerProperties(false);

            // Trial Mode Specific
            FlxGame.CanCheckForTrialTimeOut = Guide.IsTrialMode;

            // Change game mode
            GameVars.GameMode(GameMode.GameMode_Unknown);


            // BUILD BACKGROUND & FRAMES
            _templateBuildBackground();
            // Background and frame are built before anything else, so they sit under the label,
            // layer and cursors added later.
            _templateBuildFrameAndLogo(eLogoPosition.CenterTopMediumCommunity);

            
            // Build button actions
            TextDataBase tdb = TextDataBase.Instance;
            // With login and slots enabled there are four corner icons (Login, Quit, Select, Buy),
            // otherwise three; the texts are passed in the same order as the actions they label.
            if (MACRO.USE_LOGIN_AND_SLOT)
            {
                _templateBuildCornerIcons(
                    eButtonAction.Login, eButtonAction.Quit, eButtonAction.Select, eButtonAction.Buy);
                _templateChangeIconsTexts(
                    tdb.getText("TXT_LOGIN"), tdb.getText("TXT_QUIT"), tdb.getText("TXT_SELECT"), tdb.getText("TXT_BUY"));
            }
            else
            {
                _templateBuildCornerIcons(
                    eButtonAction.Quit, eButtonAction.Select, eButtonAction.Buy);
                _templateChangeIconsTexts(
                    tdb.getText("TXT_QUIT"), tdb.getText("TXT_SELECT"), tdb.getText("TXT_BUY"));
            }

            
            // Buil the version info
            m_versionInfo = new FlxText(0.0f, 0.0f, FlxG.width);
            // The localized version string holds a "[v]" marker, which is replaced by the game
            // version.
            m_versionInfo.text = TextDataBase.Instance.getText("TXT_VERSION")
                .Replace("[v]", BELLERO.BTM.GameVars.GameVersion);
            m_versionInfo.scale = 2.0f;
            m_versionInfo.x = 0.0f;
            // Placed one and a half text heights above the bottom edge so the doubled-scale text
            // stays on screen.
            m_versionInfo.y = FlxG.height - m_versionInfo.textHeight * 1.5f;
            add(m_versionInfo);

            // Layer
            m_layer = new BelleroGroup();
            add(m_layer);

            // Start music
            MusicManager.Instance.playTracks("menu01", null, 1.0f, false);

            // Build the version info
            m_versionInfo = new FlxText(0.0f, 0.0f, FlxG.width);
            // This second FlxText is never added to the state, so it is not drawn; the label added
            // above keeps showing.
            m_versionInfo.x = 0.0f;
            m_versionInfo.y = FlxG.height - m_versionInfo.height;

            // Create entries
            m_menuEntries = new MainMenuEntry[EntriesTextsIds.Length];
            // Stacked entries are horizontally centred and start at 40% of the screen height, 100
            // pixels apart; for a 720-pixel-high screen the four stacked entries would be at y
            // 288, 388, 488 and 588.
            float entryX = FlxG.width * 0.5f;
            float entryY = FlxG.height * FirstEntryPercY;
            float entryYstep = 100.0f;
            for (int i = 0; i < EntriesTextsIds.Length; ++i)
            {
                // Instantiate
                m_menuEntries[i] = new MainMenuEntry(i, m_layer, m_tweenManager, EntriesType[i], null, null, null);
                // The GameFeatures entry is left out of the stack and does not advance entryY, so
                // the remaining entries keep even spacing.
                if (EntriesType[i] != MainMenuEntry.eType.GameFeatures)
                {
                    m_menuEntries[i].positionateAt(entryX, entryY);
                    entryY += entryYstep;
                }
                else
                {
                    // Fixed spot at 15% of the width and 65% of the height, away from the central
                    // column.
                    m_menuEntries[i].positionateAt(0.15f * FlxG.width, 0.65f * FlxG.height);
                }

                // Set the texte
                if (EntriesTextsIds[i].Length > 0)
                { m_menuEntries[i].setText(TextDataBase.Instance.getText(EntriesTextsIds[i])); }
            }

            
            // Cursors
            m_cursorLeft = ResourcesLibrary.Instance.InstanciateSprite("menu_arrows");
            // Both cursors come from the same sprite; the left one points right and the right one
            // points left, so they face the entry between them.
            m_cursorLeft.play("pointRight");
            m_layer.add(m_cursorLeft);
            m_cursorRight = ResourcesLibrary.Instance.InstanciateSprite("menu_arrows");
            m_cursorRight.play("pointLeft");
            // Cursors are added to the layer after the entries.
            m_layer.add(m_cursorRight);

            // Apply change
            _selectEntry(false, 0);

            // Animate logo
            _tweenLogo(true, 0.5f, true);

            // Fade in
            if (m_bFadeIn)
            {
                // Only runs when the constructor asked for a fade-in.
                FlxG.fade.start(
                    Color.Black,
                    0.5f,
                    null,true,false);
            }
        }


        //---------------------------------------------------------------------
        /// Function called to change entry
        //---------------------------------------------------------------------
        protected void _selectEntry(bool _tween, int _slot)
        {
            // If selection changed
            if (m_menuEntrySelected != _slot)
            {
                // Select new entry
                m_menuEntrySelectedOld = m_menuEntrySelected;
                // Remembering the previous index lets left/right later return from the
                // GameFeatures entry to where the player was.
                m_menuEntrySelected = _slot;

                // Put cursors
                if (!_tween)
                {
                    // Each cursor is centred on one edge of the entry and both are centred on its
                    // vertical middle; no call in this code passes _tween as true, so this block
                    // always runs.
                    m_cursorLeft.x = m_menuEntries[m_menuEntrySelected].getLeftX() - m_cursorLeft.width * 0.5f;
                    m_cursorRight.x = m_menuEntries[m_menuEntrySelected].getRightX() - m_cursorRight.width * 0.5f;
                    m_cursorLeft.y = m_menuEntries[m_menuEntrySelected].getCenterY() - m_cursorLeft.height * 0.5f;
                    m_cursorRight.y = m_menuEntries[m_menuEntrySelected].getCenterY() - m_cursorRight.height * 0.5f;
                    // Cursors start at half size and bounce back to full size over half a second
                    // on every selection change.
                    m_cursorLeft.scale = 0.5f;
                    m_cursorRight.scale = 0.5f;
                    m_tweenManager.ToScale(m_cursorLeft, Vector2.One, 0.5f, EaseType.EASE_OUTBOUNCE);
                    m_tweenManager.ToScale(m_cursorRight, Vector2.One, 0.5f, EaseType.EASE_OUTBOUNCE);
                }
                
                // Change select of entries
                if (m_menuEntrySelected >= 0 && m_menuEntrySelected < m_menuEntries.Length)
                { m_menuEntries[m_menuEntrySelected].select(); }
                // The old index is -1 on the first selection, so this guard keeps that first call
                // from unselecting a nonexistent entry.
                if (m_menuEntrySelectedOld != m_menuEntrySelected && m_menuEntrySelectedOld >= 0 && m_menuEntrySelectedOld < m_menuEntries.Length)
                { m_menuEntries[m_menuEntrySelectedOld].unselect(); }
            }
        }


        //---------------------------------------------------------------------
        /// Function called periodicly (engine own calendar)
        //---------------------------------------------------------------------
        public override void update()
        {
            // Base update
            base.update();

            // Specific handling
            if (!m_bValidating)
            {
                // Both are skipped once an entry has been confirmed, so the selection and the
                // cheat chord freeze while the confirmation plays out.
                _leftStickHandling();
                _checkCheat();
            }
        }


        //---------------------------------------------------------------------
        /// Function called to check the user enter menu cheat and handling
        //---------------------------------------------------------------------
        protected void _checkCheat()
        {
            // Not already in cheat mode
            if (!m_cheatMenuActivated)
            {
                // If Start & Back pressed
                if (InputManager.IsButtonDown(Buttons.Start)
                 && InputManager.IsButtonDown(Buttons.Back))
                {
                    // Update time spent pressing cheatbutton
                    m_timeCheatPressed += FlxG.elapsed;

                    // Elapsed
                    if (m_timeCheatPressed > TimeCheatMax)
                    {
                        // Both branches set the latch before starting their effect; trial mode
                        // fades to black before its callback, the full game flashes blue and
                        // shakes the screen.
                        if (Guide.IsTrialMode)
                        {
                            m_cheatMenuActivated = true;
                            FlxG.fade.start(Color.Black, 0.5f, _trialEndSimulation, true, true);
                        }
                        else
                        {
                            m_cheatMenuActivated = true;
                            FlxG.flash.start(Color.Blue, 0.25f, _onGoToCheat, true);
                            FlxG.quake.start(0.01f, 0.25f);
                        }
                    }
                }
                else
                {
                    // Releasing either button resets the timer, so the 3 seconds must be one
                    // continuous hold.
                    m_timeCheatPressed = 0.0f;
                }
            }
        }


        //---------------------------------------------------------------------
        /// Function called when state destroyed (by changing state)
        //---------------------------------------------------------------------
        public override void destroy()
        {
            // Base method
            base.destroy();
        }


        //---------------------------------------------------------------------
        /// Function called to manage left stick moved
        //---------------------------------------------------------------------
        protected void _leftStickHandling()
        {
            // Down
            if (InputManager.IsNewButtonPress(Buttons.LeftThumbstickDown)
             || InputManager.IsNewButtonPress(Buttons.DPadDown))
            {
                // Moving down from the last index wraps to 0; with five entries, index 4
                // (GameFeatures) goes to 0 (Play).
                if (m_menuEntrySelected < (m_menuEntries.Length - 1))
                { _selectEntry(false, m_menuEntrySelected + 1); }
                else
                { _selectEntry(false, 0); }
            }

            // Up
            else if (InputManager.IsNewButtonPress(Buttons.LeftThumbstickUp)
                  || InputManager.IsNewButtonPress(Buttons.DPadUp))
            {
                // Moving up from 0 wraps to the last index, which is the GameFeatures entry.
                if (m_menuEntrySelected == 0)
                { _selectEntry(false, m_menuEntries.Length - 1); }
                else
                { _selectEntry(false, m_menuEntrySelected - 1); }
            }

            // Left or right
            else if (InputManager.IsNewButtonPress(Buttons.LeftThumbstickRight)
                  || InputManager.IsNewButtonPress(Buttons.DPadRight)
                  || InputManager.IsNewButtonPress(Buttons.LeftThumbstickLeft)
                  || InputManager.IsNewButtonPress(Buttons.DPadLeft))
            {
                // Any horizontal press toggles between the column and the GameFeatures entry.
                if (m_menuEntrySelected >= 0 && m_menuEntrySelected < m_menuEntries.Length)
                {
                    // From GameFeatures, go back to the remembered entry; for example, after
                    // moving from Options (2) to GameFeatures (4), left or right returns to 2, and
                    // if the remembered index is out of range it falls back to 0.
                    if (m_menuEntries[m_menuEntrySelected].Type == MainMenuEntry.eType.GameFeatures)
                    {
                        if (m_menuEntrySelectedOld >= 0 && m_menuEntrySelectedOld < m_menuEntries.Length)
                        { _selectEntry(false, m_menuEntrySelectedOld); }
                        else
                        { _selectEntry(false, 0); }
                    }
                    else
                    { _selectEntry(false, m_menuEntries.Length - 1); }
                }
            }
        }


        //---------------------------------------------------------------------
        /// Function called to launch the thanks map
        //---------------------------------------------------------------------
        protected override void _onThanks()
        {
            // Delegates to the thanks-map launcher.
            _launchThanksMap();
        }


        //---------------------------------------------------------------------
        /// Function called when return pressed
        //---------------------------------------------------------------------
        protected override void _onReturnPressed()
        {
            // If start not held
            if (!InputManager.IsButtonDown(Buttons.Start))
            {
                // Fade to quit
                m_bLastEventProcessed = false;
                // Any return press while Start is not held clears m_bLastEventProcessed, then
                // fades to black for one second before the game exits.
                FlxG.fade.start(Color.Black, 1.0f, _onQuitGame, true, true);
            }
        }



        //---------------------------------------------------------------------
        /// Function called when select pressed
        //---------------------------------------------------------------------
        protected override void _onSelectPressed()
        {
            // Not already validating and not selecting keys
            if (    !m_bValidating
                 && m_timeInState > TemplateGameMenu.MinTimeInState)
            {
                // Validate current finger
                m_bValidating = true;
                // m_bValidating is not cleared anywhere in this code, so a confirmed entry stays
                // locked in; presses that come before MinTimeInState in the state has passed are
                // ignored.
                m_menuEntries[m_menuEntrySelected].confirm();
            }
        }


        //---------------------------------------------------------------------
        /// Function called when login pressed
        //---------------------------------------------------------------------
        protected override void _onLoginPressed()
        {
            // Ignored after an entry has been confirmed.
            if (!m_bValidating)
            {
                // Goes straight to the save-slot screen with no fade.
                FlxG.state = new LevelSelectionState(false,
                    "SaveSlots", null);
            }
        }


        //---------------------------------------------------------------------
        /// Function called when trial end simulation animation finished
        //---------------------------------------------------------------------
        protected void _trialEndSimulation(object _sender, EventArgs _e)
        {
            // Reached only through the cheat chord in trial mode, after the fade ends.
            FlxG.state = new PlayState(true, false, "BUY", "Specials");
        }


        //---------------------------------------------------------------------
        /// Function called when cheatmenu animation finished
        //---------------------------------------------------------------------
        protected void _onGoToCheat(object _sender, EventArgs _e)
        {
            // Reached only through the cheat chord outside trial mode, when the blue flash ends.
            FlxG.state = new CheatCodeState();
        }


        //---------------------------------------------------------------------
        /// Function called when quit animation finished
        //---------------------------------------------------------------------
        protected void _onQuitGame(object _sender, EventArgs _e)
        {
            // Called when the quit fade started in _onReturnPressed finishes, and ends the game.
            FlxG.Game.Exit();
        }
    }
}
