/*
 * Builds and runs the settings screen: five menu entries for volume, saturation, contrast, screen
 * size and language, stacked down the screen, with two cursors and four edge arrows. create() lays
 * everything out and selects the starting entry; update() polls the stick or D-pad each frame and
 * forwards left/right to the selected entry or moves the selection with wrap-around. Returning
 * saves only when one of the first three entries changed. It then sets a flag that the next
 * update() turns into a switch to the main menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using org.flixel;
using BELLERO.Managers.BTM;
using BELLERO.Tween;
using BELLERO.UI;

namespace BELLERO.States.BTM
{
    public class SettingsState : TemplateGameMenu
    {
        // ////////////////////////////////////////////////////
        // MEMBERS
        // ////////////////////////////////////////////////////
        private static float FirstEntryPercCenterY = 0.25f;
        private static float StepBetweenEntries = 100f;
        private static float TitlePercY = 0.1f;
        private static float TitleScale = 3f;
        private static float ArrowsScale = 0.5f;
        private static float ArrowMarginOffset = 5f;
        /// <summary>
        /// Text ids for the entries, in display order. create() reads EntriesType at the same
        /// index, so the two arrays must stay equal in length and order.
        /// </summary>
        private static string[] EntriesTextsIds = { 
                                                    "TXT_SETTING_VOLUME",
                                                    "TXT_SATURATION",
                                                    "TXT_CONTRAST",
                                                    "TXT_SCREEN_SIZE",
                                                    "TXT_LANGUAGE"
                                                  };

        // data
        private BelleroGroup m_layer;
        /// <summary>
        /// Index of the selected entry, or -1 before the first selection. Starting at -1 makes the
        /// first _selectEntry call in create() always differ from it.
        /// </summary>
        private MainMenuEntry[] m_menuEntries;
        private int m_menuEntrySelected = -1;
        private int m_menuEntrySelectedOld;
        /// <summary>
        /// While true, update() skips all stick and D-pad handling.
        /// </summary>
        private bool m_bValidating;
        // UI
        private FlxText m_txtTitle;
        private FlxSprite m_cursorLeft;
        private FlxSprite m_cursorRight;
        /// <summary>
        /// Edge arrows in the order top, bottom, left, right. They are shown only while the
        /// ScreenSize entry is selected.
        /// </summary>
        private FlxSprite[] m_arrows = new FlxSprite[4];

        private MainMenuEntry.eType[] EntriesType = new MainMenuEntry.eType[]{ MainMenuEntry.eType.Volume,
                                                                               MainMenuEntry.eType.Saturation,
                                                                               MainMenuEntry.eType.Constrast,
                                                                               MainMenuEntry.eType.ScreenSize,
                                                                               MainMenuEntry.eType.Language
                                                                             };
        /// <summary>
        /// Entry to select when create() runs. The parameterless constructor leaves it at 0, the
        /// first entry.
        /// </summary>
        private int m_entrySelectedId;
        /// <summary>
        /// Set by the save callback and consumed by update(), so the state change happens in the
        /// game loop rather than inside the callback.
        /// </summary>
        private bool m_bReturnToPreviousScreen;


        public SettingsState()
        {
        }

        public SettingsState( int _entrySelectedId)
        {
            m_entrySelectedId = _entrySelectedId;
        }

        // ////////////////////////////////////////////////////
        // OVERRIDES
        // ////////////////////////////////////////////////////
        public override void create()
        {
            base.create();
            _templateBuildBackground();
            _templateBuildFrameAndLogo(eLogoPosition.LeftTiny);
            _templateBuildCornerIcons(eButtonAction.Return, eButtonAction.Select, eButtonAction.Buy);
            _templateChangeIconsTexts(TextDataBase.Instance.getText("TXT_RETURN"), TextDataBase.Instance.getText("TXT_RESET"), TextDataBase.Instance.getText("TXT_BUY"));

            m_layer = new BelleroGroup();
            add(m_layer);

            Managers.MusicManager.Instance.playTracks("menu01");

            // create entries
            m_menuEntries = new MainMenuEntry[EntriesTextsIds.Length];

            float __x = FlxG.width * 0.5f;
            float __y = FlxG.height * FirstEntryPercCenterY;

            // Each entry gets its index, the shared layer and the tween manager. __y advances by
            // StepBetweenEntries after each entry.
            for (int a = 0; a < EntriesTextsIds.Length; a++)
            {
                m_menuEntries[a] = new MainMenuEntry(a, m_layer, m_tweenManager, EntriesType[a], null, null, null);
                m_menuEntries[a].positionateAt(__x, __y);
                m_menuEntries[a].setText(TextDataBase.Instance.getText(EntriesTextsIds[a]));
                __y += StepBetweenEntries;
            }

            // Only the last entry, Language in EntriesType, gets an alternative text id.
            m_menuEntries[EntriesTextsIds.Length - 1].AlternativeTextId = "TXT_ERASE_SAVE_DONE";

            // create the title
            m_txtTitle = new FlxText(0, 0, FlxG.width);
            m_txtTitle.UseShadow = false;
            m_txtTitle.color = Color.Black;
            m_txtTitle.text = TextDataBase.Instance.getText("TXT_SETTINGS");
            m_txtTitle.scale = TitleScale;
            m_txtTitle.y = FlxG.height * TitlePercY;
            add(m_txtTitle);

            // cursors
            m_cursorLeft = Managers.ResourcesLibrary.Instance.InstanciateSprite("menu_arrows");
            m_cursorLeft.play("pointLeft");
            m_layer.add(m_cursorLeft);

            m_cursorRight = Managers.ResourcesLibrary.Instance.InstanciateSprite("menu_arrows");
            m_cursorRight.play("pointRight");
            m_layer.add(m_cursorRight);

            // arrows
            for (int a = 0; a < m_arrows.Length; a++)
            {
                m_arrows[a] = Managers.ResourcesLibrary.Instance.InstanciateSprite("look_arrow");
                m_arrows[a].scale = ArrowsScale;
                m_arrows[a].visible = false;
                m_layer.add(m_arrows[a]);
            }
            // Each arrow is pushed past its screen edge by this margin. For example, a
            // 40-pixel-wide arrow gives 5 + 40 * 0.5 * 0.5 = 15 pixels.
            float __space = ArrowMarginOffset + m_arrows[0].width * ArrowsScale * 0.5f;

            // The top and bottom arrows are centred horizontally, and the left and right ones
            // vertically. The angles turn one arrow graphic to face each edge.
            m_arrows[0].x = FlxG.width * 0.5f - m_arrows[0].width * 0.5f;
            m_arrows[0].y = 0 - __space;
            m_arrows[0].angle = 0;

            m_arrows[1].x = FlxG.width * 0.5f - m_arrows[1].width * 0.5f;
            m_arrows[1].y = FlxG.height - m_arrows[1].height + __space;
            m_arrows[1].angle = 180;

            m_arrows[2].x = 0 - __space;
            m_arrows[2].y = FlxG.height * 0.5f - m_arrows[2].height * 0.5f;
            m_arrows[2].angle = -90;

            m_arrows[3].x = FlxG.width - m_arrows[3].width + __space;
            m_arrows[3].y = FlxG.height * 0.5f - m_arrows[3].height * 0.5f;
            m_arrows[3].angle = 90;

            // select the first entry
            _selectEntry(false, m_entrySelectedId);
        }

        /// <summary>
        /// Moves the selection to _slot: it places the cursors, selects the new entry and unselects
        /// the previous one. Nothing happens if _slot is already selected. On the first call the
        /// previous index is -1, so the unselect block is skipped by its bounds check.
        /// </summary>
        protected void _selectEntry(bool _tween, int _slot)
        {
            if (m_menuEntrySelected != _slot)
            {
                m_menuEntrySelectedOld = m_menuEntrySelected;

                // change entry index
                m_menuEntrySelected = _slot;

                // cursors
                if (!_tween)
                {
                    m_cursorLeft.x = m_menuEntries[m_menuEntrySelected].getLeftX() - m_cursorLeft.width * 0.5f;
                    m_cursorRight.x = m_menuEntries[m_menuEntrySelected].getRightX() - m_cursorRight.width * 0.5f;
                    m_cursorLeft.y = m_menuEntries[m_menuEntrySelected].getCenterY() - m_cursorLeft.height * 0.5f;
                    m_cursorRight.y = m_menuEntries[m_menuEntrySelected].getCenterY() - m_cursorRight.height * 0.5f;
                    float __scalex = m_menuEntries[m_menuEntrySelected].getCursorScaleX();

                    m_cursorLeft.scale = 0.5f * __scalex;
                    m_cursorRight.scale = 0.5f * __scalex;

                    // tween scale
                    m_tweenManager.ToScale(m_cursorLeft, Vector2.One * __scalex, 0.5f, EaseType.EASE_OUTBOUNCE);
                    m_tweenManager.ToScale(m_cursorRight, Vector2.One * __scalex, 0.5f, EaseType.EASE_OUTBOUNCE);
                }

                // The arrows fade in when the newly selected entry is ScreenSize. The hide block
                // below fades them out when the entry being left is ScreenSize.
                if (m_menuEntrySelected >= 0 && m_menuEntrySelected < m_menuEntries.Length)
                {
                    // arrows if screen Size
                    if (m_menuEntries[m_menuEntrySelected].Type == MainMenuEntry.eType.ScreenSize)
                    {
                        _tweenShowArrows();
                    }

                    m_menuEntries[m_menuEntrySelected].select();
                }

                if (!m_menuEntrySelectedOld.Equals(m_menuEntrySelected) && m_menuEntrySelectedOld >= 0 && m_menuEntrySelectedOld < m_menuEntries.Length)
                {
                    // arrows if screen Size
                    if (m_menuEntries[m_menuEntrySelectedOld].Type == MainMenuEntry.eType.ScreenSize)
                    {
                        _tweenHideArrows();
                    }

                    m_menuEntries[m_menuEntrySelectedOld].unselect();
                }
            }
        }

        /// <summary>
        /// Any running arrow tween is cancelled first so the two tweens don't fight. Each arrow
        /// then restarts at alpha 0.2 and pulses to 1 and back every 2 seconds, looping.
        /// </summary>
        protected void _tweenShowArrows()
        {
            for (int a = 0; a < m_arrows.Length; a++)
            {
                m_tweenManager.RemoveTweenable(m_arrows[a]);
                m_arrows[a].visible = true;
                m_arrows[a].alpha = 0.2f;
                m_tweenManager.ToAlpha(m_arrows[a], 1f, 2f, EaseType.EASE_INOUTSIN, 0, LoopType.PingPong);
            }
        }

        /// <summary>
        /// Cancels the arrow pulse and fades each arrow to alpha 0 over 0.2 seconds.
        /// </summary>
        protected void _tweenHideArrows()
        {
            for (int a = 0; a < m_arrows.Length; a++)
            {
                m_tweenManager.RemoveTweenable(m_arrows[a]);
                m_arrows[a].visible = true;
                m_tweenManager.ToAlpha(m_arrows[a], 0f, 0.2f, EaseType.EASE_INOUTSIN);
            }
        }

        /// <summary>
        /// Any exception thrown during the frame, including from the base update, is caught and
        /// discarded.
        /// </summary>
        public override void update()
        {
            try
            {
                base.update();

                // Clearing the flag before switching state means the switch is requested only
                // once.
                if (m_bReturnToPreviousScreen)
                {
                    m_bReturnToPreviousScreen = false;
                    FlxG.state = new MenuMainState(false);
                }

                if (!m_bValidating)
                {
                    _leftStickHandling();
                }
            }
            catch (Exception)
            {
            }
            
        }

        /// <summary>
        /// The if/else chain handles at most one input per frame. New presses take priority over
        /// held buttons, and left/right over up/down. Down at the last entry wraps to 0; up at
        /// entry 0 wraps to the last one, index 4 with five entries. The method expects a valid
        /// selected index, which create() sets.
        /// </summary>
        protected void _leftStickHandling()
        {
            // values
            if (Util.InputManager.IsNewButtonPress(Buttons.LeftThumbstickLeft) || Util.InputManager.IsNewButtonPress(Buttons.DPadLeft))
            {
                m_menuEntries[m_menuEntrySelected].leftJustDown();
            }
            else if (Util.InputManager.IsNewButtonPress(Buttons.LeftThumbstickRight) || Util.InputManager.IsNewButtonPress(Buttons.DPadRight))
            {
                m_menuEntries[m_menuEntrySelected].rightJustDown();
            }
            else if (Util.InputManager.IsButtonDown(Buttons.LeftThumbstickLeft) || Util.InputManager.IsButtonDown(Buttons.DPadLeft))
            {
                m_menuEntries[m_menuEntrySelected].leftDown();
            }
            else if (Util.InputManager.IsButtonDown(Buttons.LeftThumbstickRight) || Util.InputManager.IsButtonDown(Buttons.DPadRight))
            {
                m_menuEntries[m_menuEntrySelected].rightDown();
            }
            // change entries
            else if (Util.InputManager.IsNewButtonPress(Buttons.LeftThumbstickDown) || Util.InputManager.IsNewButtonPress(Buttons.DPadDown))
            {
                if (m_menuEntrySelected < m_menuEntries.Length - 1)
                {
                    _selectEntry(false, m_menuEntrySelected + 1);
                }
                else
                {
                    _selectEntry(false, 0);
                }
            }
            else if (Util.InputManager.IsNewButtonPress(Buttons.LeftThumbstickUp) || Util.InputManager.IsNewButtonPress(Buttons.DPadUp))
            {
                if (m_menuEntrySelected == 0)
                {
                    _selectEntry(false, (m_menuEntries.Length - 1));
                }
                else
                {
                    _selectEntry(false, m_menuEntrySelected - 1);
                }
            }
        }

        // ////////////////////////////////////////////////////
        // TEMPLATE OVERRIDE
        // ////////////////////////////////////////////////////
        protected override void _onThanks()
        {
            _launchThanksMap();
        }
        /// <summary>
        /// Saves only when a slider value changed; otherwise it calls the completion callback
        /// directly. Either path ends with m_bReturnToPreviousScreen set, if the save reports back.
        /// </summary>
        protected override void _onReturnPressed()
        {
            m_bLastEventProcessed = false;

            // if anything has changed on a bar, save
            if (_anyBarValueChanged())
            {
                try
                {
                    SaveManager.Instance.saveGameDataThreaded(_autoSaveComplete);
                }
                catch (Exception)
                {
                    
                }
            }
            else
            {
                _autoSaveComplete(null, null);
            }
        }

        /// <summary>
        /// Checks the first three entries, which by EntriesType are Volume, Saturation and
        /// Contrast. Any exception while checking counts as no change, so no save happens.
        /// </summary>
        protected bool _anyBarValueChanged()
        {
            try
            {
                for (int a = 0; a < 3; a++) // hard coded
                {
                    if (m_menuEntries[a].WrappedValueChanged)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }


        /// <summary>
        /// Save completion callback. Its signature matches an event handler, and it is called with
        /// nulls when nothing needs saving.
        /// </summary>
        protected void _autoSaveComplete(object _sender, EventArgs _e)
        {
            m_bReturnToPreviousScreen = true;
        }

        /// <summary>
        /// Input is ignored until the state has been open longer than MinTimeInState. After the
        /// selected entry confirms, every entry refreshes its slider, since one change can affect
        /// what others show.
        /// </summary>
        protected override void _onSelectPressed()
        {
            if (m_timeInState > MinTimeInState)
            {
                m_menuEntries[m_menuEntrySelected].confirm();

                // update others
                for (int a = 0; a < m_menuEntries.Length; a++)
                {
                    m_menuEntries[a].updateSlider();
                }
            }
        }
    }
}
