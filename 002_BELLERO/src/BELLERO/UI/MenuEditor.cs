using System;
using System.Collections.Generic;
using System.Linq;
using org.flixel;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BELLERO.Util;
using BELLERO.Managers.BTM;

namespace BELLERO.UI
{
    /// <summary>
    /// screen setting bars
    /// </summary>
    class MenuSettingBars
    {
        /// <summary>
        /// called by client code to enter action 
        /// </summary>
        public event OnValidation OnMenuValidation;

        /// <summary>
        /// our bars array member
        /// contains one SettingBar per screen correction setting
        /// </summary>
        private SettingBar[] m_settingBars;

        /// <summary>
        /// indicate our current bar setting id in our array
        /// </summary>
        private int m_curBarId;
        
        /// <summary>
        /// indicate if we're visible or not
        /// </summary>
        public bool Visible
        {
            get { return m_bVisible; }
        }

        /// <summary>
        /// indicate if we're visible or not
        /// </summary>
        private bool m_bVisible = true;

        /// <summary>
        /// level we use to draw our bars on
        /// </summary>
        private FlxGroup m_layer;

        /// <summary>
        /// constructor 
        /// </summary>
        /// <param name="_layer"></param>
        public MenuSettingBars( FlxGroup _layer)
        {
            m_layer = _layer;
            // Seven slots, one per bar added below. _addBar fills them by slot index, so slots 0
            // to 6 must all be filled before update or showHide index into the array.
            m_settingBars = new SettingBar[7];
            float centerx = FlxG.width * 0.5f;
            float centery = FlxG.height * 0.25f;


            // Each bar sits 30 pixels below the previous one, starting at a quarter of the screen
            // height. With a height of 720, the bars run from y 180 to y 360. The last three
            // arguments are min, max and default.
            _addBar(FlxG.eScreenCorrection.Saturation, 0, centerx, centery, 0.0f, 2.5f, 1.0f);
            centery += 30.0f;

            _addBar(FlxG.eScreenCorrection.Scale, 1, centerx, centery, 0.5f, 1.5f, 1.0f);
            centery += 30.0f;

            _addBar(FlxG.eScreenCorrection.Brightness, 2, centerx, centery, 0.1f, 1.5f, 1.0f);
            centery += 30.0f;

            _addBar(FlxG.eScreenCorrection.Contrast, 3, centerx, centery, 0.1f, 1.5f, 1.0f);
            centery += 30.0f;

            // The colour balances are offsets centred on 0.0 with a range of ±0.5. The bars above
            // are factors that default to 1.0.
            _addBar(FlxG.eScreenCorrection.RedBalance, 4, centerx, centery, -0.5f, 0.5f, 0.0f);
            centery += 30.0f;

            _addBar(FlxG.eScreenCorrection.GreenBalance, 5, centerx, centery, -0.5f, 0.5f, 0.0f);
            centery += 30.0f;

            _addBar(FlxG.eScreenCorrection.BlueBalance, 6, centerx, centery, -0.5f, 0.5f, 0.0f);
           
            // m_curBarId starts at 0, so Saturation is the first highlighted bar.
            _setCurrentBarActive(true);
        }

        /// <summary>
        /// activate (or not) current bar setting - method for readibility
        /// </summary>
        /// <param name="_bActive"></param>
        protected void _setCurrentBarActive(bool _bActive)
        {
            // Precondition: m_curBarId stays within 0..Length-1 because update wraps it around.
            m_settingBars[m_curBarId].setActive(_bActive);
        }

        /// <summary>
        /// add a SettingBar item - method for readibility
        /// </summary>
        /// <param name="_idType"></param>
        /// <param name="_slot"></param>
        /// <param name="_centerx"></param>
        /// <param name="_centery"></param>
        /// <param name="_min"></param>
        /// <param name="_max"></param>
        /// <param name="_default"></param>
        protected void _addBar(FlxG.eScreenCorrection _idType, int _slot, float _centerx, float _centery, float _min, float _max, float _default)
        {
            SettingBar bar = new SettingBar(_idType, _min , _max , m_layer, _centerx, _centery, _default);
            // This replaces any bar already in the slot. A slot of 7 or more throws.
            m_settingBars[_slot] = bar;
        }

        /// <summary>
        /// called in update loop - User moving bars left & right
        /// </summary>
        public void update()
        {
            //do changes only if user don't want to use camera mode
            if (InputManager.IsNewButtonPress(Buttons.A))
            {
                //call mehtod client callback
                if (null != OnMenuValidation)
                {
                    // On a frame where A is pressed, no bar selection change happens, but the
                    // current bar still gets its update below.
                    OnMenuValidation(this, null);
                }
            }
            else
            {
                // While the stick is held left or right, up/down selection is ignored that frame.
                // This keeps the highlight from jumping to another bar mid-adjustment.
                bool l_isCameraMoved = InputManager.IsButtonDown(Buttons.LeftThumbstickLeft) || InputManager.IsButtonDown(Buttons.LeftThumbstickRight);
                if (false == l_isCameraMoved)
                {
                    //don't allow changes on bars in camera mode
                    //we can also change item in this menu by pressing down/up keys
                    if (InputManager.IsNewButtonPress(Buttons.LeftThumbstickDown))
                    {
                        // Deactivate before moving the index so that only one bar is active at a
                        // time.
                        _setCurrentBarActive(false);

                        // Wraps around: moving down from the last bar (6) returns to bar 0.
                        m_curBarId ++;
                        if (m_curBarId >= m_settingBars.Length)
                        {
                            m_curBarId = 0;
                        }
                        
                        _setCurrentBarActive(true);
                    }
                    else if (InputManager.IsNewButtonPress(Buttons.LeftThumbstickUp))
                    {
                        _setCurrentBarActive(false);

                        // Wraps around: moving up from bar 0 goes to the last bar (6).
                        m_curBarId--;
                        if (m_curBarId < 0)
                        {
                            m_curBarId = m_settingBars.Length - 1;
                        }

                        _setCurrentBarActive(true);
                    }

                }
            }

            //but we always use the left and right keys to change current bar value
            m_settingBars[m_curBarId].update();
        }

        /// <summary>
        /// called to show/hide bar setting
        /// </summary>
        /// <param name="_bShow"></param>
        public void showHide(bool _bShow)
        {
            // MenuEditor.update checks Visible. While it is true, all input goes to these bars and
            // nothing else.
            m_bVisible = _bShow;
            for (int i = 0; i < m_settingBars.Length; i++)
            {
                m_settingBars[i].showHide(_bShow);
            }

        }

    }


    /// <summary>
    /// Game Editor Menu
    /// We use onClick callback declared into base Menu class referenced in MenuEntryInfo
    /// </summary>
    class MenuEditor : Menu
    {
        private Level m_level; //our level reference
        /// <summary>
        /// Vertical position of the next entry. Each entry advances it by 30 pixels.
        /// </summary>
        private float m_cury;
        /// <summary>
        /// True while a save prompt or level selection is open. update then ignores menu navigation
        /// until a callback clears it.
        /// </summary>
        private bool m_bWaitingForAsync;

        /// <summary>
        /// list all available levels in order to load one
        /// </summary>
        private MenuEditorLevelSelection m_levelSelection;

        /// <summary>
        /// ask user to input a level name when save is pressed
        /// </summary>
        private MenuInputText m_levelSaveInput;

        /// <summary>
        /// top info text
        /// </summary>
        private FlxText m_txt;

        /// <summary>
        /// bottom info text
        /// </summary>
        private FlxText m_txtAdditionnal;

        /// <summary>
        /// Editor Screen setting
        /// </summary>
        private MenuSettingBars m_screenSettings;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="_level">our level</param>
        public MenuEditor(Level _level)
        {
            m_level = _level;

            // The title sits at y 70. The first entry sits 30 below it, at 100.
            m_cury = 70.0f;

            m_txt = new FlxText(0, 0, 56, "Menu");
            m_txt.alignment = FlxJustification.Center;
            m_txt.color = Color.White;
            m_txt.scrollFactor = Vector2.Zero;
            m_txt.antialiasing = true;
            // Left empty here. It only gets text when the menu is shown as a pause screen.
            m_txtAdditionnal = new FlxText( 0 , 0 , FlxG.width );

            m_txt.x = FlxG.width * 0.5f - m_txt.width * 0.5f;
            m_txt.y = m_cury;
            Layer.add(m_txt);
            Layer.add(m_txtAdditionnal);

            m_cury += 30.0f;
            // new
            _addEntry(false, "New Level", m_cury, new FlxButtonClick(onNewLevel));
            m_cury += 30.0f;

            //test
            _addEntry(true, "Test/Edit", m_cury, new FlxButtonClick(onTestEdit));
            m_cury += 30.0f;

            //play
            _addEntry(false, "Play/Edit", m_cury, new FlxButtonClick(onPlayEdit));
            m_cury += 30.0f;

            //add save entry
            _addEntry(false, "Save", m_cury, new FlxButtonClick(onSave));
            m_cury += 30.0f;

            //add load entry            
            _addEntry(false, "Load", m_cury, new FlxButtonClick(onLoad));
            m_cury += 30.0f;

            //add ground recompute entry            
            _addEntry(false, "Recompute Ground", m_cury, new FlxButtonClick(onRecomputeGround));
            m_cury += 30.0f;

            //add screen setting entry            
            _addEntry(false, "Screen Setting", m_cury, new FlxButtonClick(onScreenSetting));
            m_cury += 30.0f;

            //add level select entry            
            _addEntry(false, "Return to Level Hub", m_cury, new FlxButtonClick(onReturnToHub));
            m_cury += 30.0f;

            _addEntry(false, "Reset Game Save", m_cury, new FlxButtonClick(onResetGameSave));
            m_cury += 30.0f;

            _addEntry(false, "Update Game Save", m_cury, new FlxButtonClick(onUpdateGameSave));
            m_cury += 30.0f;

            _addEntry(false, "Full Power Game Save", m_cury, new FlxButtonClick(onFullPowerGameSave));
            m_cury += 30.0f;

            _addEntry(false, "Toggle Console", m_cury, new FlxButtonClick(onToggleConsole));
            
            // Toggle Console does not advance m_cury, because _buildMenuFromSequences adds 30
            // before each sequence entry.
            _buildMenuFromSequences();

            /// Level Selection display
            m_levelSelection = new MenuEditorLevelSelection();
            m_levelSelection.OnSelectionDoneCallback += onLevelSelectionDone;
            m_levelSelection.OnSelectionCanceledCallback += onLevelSelectionCancel;

            //init save input request
            m_levelSaveInput = new MenuInputText();
            m_levelSaveInput.OnInputDoneCallback += onInputDone;
            m_levelSaveInput.OnInputCanceledCallback += onInputCancel;

            //screen settings
            m_screenSettings = new MenuSettingBars(Layer);
            // MenuSettingBars starts visible. Without this call, update would send all input to
            // the bars from the start.
            m_screenSettings.showHide(false);
            // Pressing A on the bars hides them, which hands input back to this menu.
            m_screenSettings.OnMenuValidation += _onScreenSettingsValidate;

            /// adapt visible Menu
            _showHide();

        }

        /// <summary>
        /// Show or hide depending on visible status
        /// </summary>
        protected override void _showHide()
        {
            base._showHide();

            // When editing is not allowed, the menu becomes a pause screen. The title changes, the
            // entries are hidden and only the hint text shows.
            if (true == Visible)
            {
                if (false == m_level.allowEdit())
                {
                    m_txt.text = "Paused";
                    m_txt.alignment = FlxJustification.Center;
                    m_txt.x = FlxG.width * 0.5f - m_txt.width * 0.5f;
                    m_txt.y = FlxG.height * 0.5f - m_txt.height * 0.5f;
                    m_txtAdditionnal.text = "Press [Y] to return to level hub";
                    m_txtAdditionnal.x = FlxG.width * 0.5f - m_txtAdditionnal.width * 0.5f;
                    m_txtAdditionnal.y = m_txt.y + m_txt.height;

                    _hideEntries();
                }
            }
            else
            {
                // Hiding the menu also hides the bars. Otherwise their Visible flag would stay set
                // and capture input the next time the menu opens.
                m_screenSettings.showHide(false);
            }

            //every time we re-display the menu, reeanble level move
            m_level.AllowMaincharacterMove = !Visible;
       
        }

        /// <summary>
        /// build the menu entries for every encountered sequences
        /// </summary>
        protected void _buildMenuFromSequences()
        {
            // A null list adds no sequence entries.
            List<String> seq = m_level.getLevelsSequences();
            if (null != seq)
            {
                foreach (string sequence in seq)
                {
                    m_cury += 30.0f;
                    // Every sequence entry shares onLoadSequence. That handler uses the current
                    // entry's text to tell which sequence was chosen.
                    _addEntry(false, sequence, m_cury, new FlxButtonClick(onLoadSequence));
                }

            }
        }

        /// <summary>
        /// Event used in the MenuSettingBars events chain
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void _onScreenSettingsValidate(object sender, EventArgs e)
        {

            m_screenSettings.showHide(false);
                
        }

        /// <summary>
        /// Callback when the save panel has recieved a valid response from the user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void onInputDone(object sender, EventArgs e)
        {
            string s = m_levelSaveInput.endInput();
            // A null or empty name saves nothing, but the wait flag is still cleared.
            if ((null != s) && (0 < s.Length))
            {
                m_level.SaveLevel(s);
            }
            m_bWaitingForAsync = false;

        }

        /// <summary>
        /// Callback when the save panel has recieved a cancel from the user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void onInputCancel(object sender, EventArgs e)
        {
            // endInput closes the panel. The returned text is discarded.
            m_levelSaveInput.endInput();
            m_bWaitingForAsync = false;
        }

        /// <summary>
        /// Callback when the load panel has recieved a valid response from the user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void onLevelSelectionDone(object sender, EventArgs e)
        {
            m_bWaitingForAsync = false;
            m_level.LoadLevel(m_levelSelection.LevelSelected, true);
            this.Visible = false;

        }

        /// <summary>
        /// Callback when the load panel has recieved a cancel from the user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void onLevelSelectionCancel(object sender, EventArgs e)
        {
            m_bWaitingForAsync = false;

        }


        /// <summary>
        /// Menu update
        /// </summary>
        public void update()
        {

            /// if we're updating menu settings, we can only update screen correction settings
            if (true == m_screenSettings.Visible)
            {
                // Screen settings take priority over everything else, including any pending
                // selection or save panel.
                m_screenSettings.update();
                return;
            }

            /// if we're waiting for some response from a native GUI
            if (true == m_bWaitingForAsync)
            {
                /// if it's the level selection
                if (true == m_levelSelection.Visible)
                {
                    m_levelSelection.update();
                    return;
                }

                //if it's the level saving selection
                if (true == m_levelSaveInput.Visible)
                {
                    m_levelSaveInput.update();
                    return;
                }
                // While waiting with neither panel visible, as during onSave's keyboard prompt,
                // all menu input is blocked until GetSaveLevel clears the flag.
                return;
            }

            // In pause mode the entries are hidden, so navigation and activation are disabled.
            if (true == m_level.allowEdit())
            {
                if (InputManager.IsNewButtonPress(Buttons.LeftThumbstickUp))
                {
                    _updateButtonEntry(-1);
                    return;
                }
                else if (InputManager.IsNewButtonPress(Buttons.LeftThumbstickDown))
                {
                    _updateButtonEntry(+1);
                    return;
                }
                else if (InputManager.IsNewButtonPress(Buttons.A))
                {
                    // Runs the entry's onClick callback as if it had been clicked.
                    this.CurrentEntry.onSimulateMouseClick();
                }
            }
        }

        /// <summary>
        /// Callback when new is pressed
        /// </summary>
        public void onNewLevel()
        {
            m_level.newLevel();
            Visible = false;
        }

        public void onUpdateGameSave()
        {
            // The green flash appears only when the threaded save reports completion.
            SaveManager.Instance.saveGameDataThreaded( _onSaveComplete );
        }

        public void onToggleConsole()
        {
            FlxG.Console.toggle();
        }

        public void onFullPowerGameSave()
        {
            // Powers are unlocked before saving so that the save stores them.
            m_level.MainPlayerBehaviour.unlockAllPower();
            SaveManager.Instance.saveGameDataThreaded( _onSaveComplete );
        }

        protected void _onSaveComplete( object _sender, EventArgs _args )
        {
            FlxG.flash.start(Color.Green);
        }

        public void onResetGameSave()
        {
            SaveManager.Instance.resetGameData();
            // No completion callback is involved, so the red flash follows the reset call
            // directly.
            FlxG.flash.start(Color.Red);
        }

        /// <summary>
        /// Callback when return to level is pressed
        /// </summary>
        public void onReturnToHub()
        {
            m_level.returnToLevelHub();
        }

        /// <summary>
        /// Callback when test is pressed
        /// </summary>
        public void onTestEdit()
        {
            // test mode / Edition
            if (true == m_level.inEditMode())
            {
                // Toggles between modes: edit goes to test, and any other mode returns to edit.
                m_level.enterTestMode();
            }
            else
            {
                m_level.enterEditMode();
            }
            Visible = false;
        }

        /// <summary>
        /// Callback when play is pressed
        /// </summary>
        public void onPlayEdit()
        {
            // play mode / Edition
            if (true == m_level.inEditMode())
            {
                m_level.enterPlayMode(true);
            }
            else
            {
                m_level.enterEditMode();
            }
            Visible = false;
        }

        /// <summary>
        /// Callback when save is pressed
        /// </summary>
        public void onSave()
        {
            // The level switches to edit mode before the prompt, so it is saved from the edit
            // state.
            m_level.enterEditMode();
            m_bWaitingForAsync = true;
            // The prompt is prefilled with the current level name. The result arrives in
            // GetSaveLevel, and until then m_bWaitingForAsync blocks menu input.
            Guide.BeginShowKeyboardInput(PlayerIndex.One, "Level Name", "Give a unique name to the level you want to save", m_level.Name, new System.AsyncCallback(GetSaveLevel), null);
        }


        /// <summary>
        /// Internal callback for level saving
        /// </summary>
        /// <param name="r"></param>
        protected void GetSaveLevel(IAsyncResult r)
        {
            string saveName = Guide.EndShowKeyboardInput(r);
            m_bWaitingForAsync = false;
            // A cancelled prompt or empty name leaves the level unsaved.
            if ((null != saveName) && (0 < saveName.Length))
            {
                m_level.SaveLevel(saveName);
            }
        }

        /// <summary>
        /// Load an sequence by its menu
        /// </summary>
        public void onLoadSequence()
        {
            string sequence = CurrentEntry.OnTextValue;

            // Entry text that is not a known sequence does nothing.
            if(m_level.hasLevelsSequence(sequence))
                m_level.launchFirstLevelInSequence(sequence);        
        }

        /// <summary>
        /// Recompute ground cells
        /// </summary>
        public void onRecomputeGround()
        {
            m_level.recomputeGround();
        }

        /// <summary>
        /// Show Screen setting UI
        /// </summary>
        public void onScreenSetting()
        {
            // Until A validates the bars, update forwards input only to them.
            m_screenSettings.showHide(true);
        }

        /// <summary>
        /// called when load is pressed
        /// </summary>
        public void onLoad()
        {
            m_level.enterEditMode();
            m_bWaitingForAsync = true;
            // The result comes back through onLevelSelectionDone or onLevelSelectionCancel, and
            // both clear the wait flag.
            m_levelSelection.startSelection();
        }

        /// <summary>
        /// internal callback used when loading
        /// </summary>
        /// <param name="r"></param>
        protected void GetOpenLevel(IAsyncResult r)
        {
            string loadName = Guide.EndShowKeyboardInput(r);
            m_bWaitingForAsync = false;
            if ((null != loadName) && (0 < loadName.Length))
            {
                m_level.LoadLevel(loadName, true);
            }
        }


        /// <summary>
        /// Layers must be registered at the same time and status as the owner state!
        /// </summary>
        /// <param name="_ownerState"></param>
        public void registerLayer(FlxState _ownerState)
        {
            // The menu layer is added first so the selection and save panels, added after it, draw
            // over it.
            _ownerState.add(Layer);
            m_levelSelection.registerLayer(_ownerState);
            m_levelSaveInput.registerLayer(_ownerState);
        }




    }
}
