/*
 * Builds and drives one menu entry: a bar sprite, a glow sprite drawn beneath it, a text label
 * and, by entry type, a settings slider, a language code list or an extra caption, all added to
 * one shared layer. select and unselect flip a selected flag, and that flag gates the left/right
 * handlers and confirm. Slider entries read and write the global rendering settings or the music
 * volume and mirror the resulting value on the slider. confirm either replaces the game state,
 * resets a setting to its default, applies a language, or steps the erase-data entry through a
 * two-press sequence using a counter that unselect may clear. positionateAt lays every part out
 * around a centre point, and the getters then report the bar's geometry for a cursor.
 */
using System;
using Microsoft.Xna.Framework;

using org.flixel;

using BELLERO.Tween;
using BELLERO.Managers.BTM;
using BELLERO.Managers;

using BELLERO.Util;

namespace BELLERO.UI
{
    public class MainMenuEntry
    {
        public enum eType
        {
            PlayTheGame,
            Community,
            Options,
            Credits,
            GameMode,
            GameModeDesc,
            Volume,
            Constrast,
            Brightness,
            Saturation,
            EraseData,
            ScreenSize,
            Language,
            GameModeLocalLevel,
            LocalLevelEntry,
            OnlineLevelEntry,
            CommunityTab,
            GameFeatures,

        }

        /// <summary>
        /// Width passed to every GameSettingBar this entry creates.
        /// </summary>
        static int SliderWidth = 140;    
        static float SliderOffsetX = 210f;
        static float SliderOffsetY = 20f;
        /// <summary>
        /// Fraction of a setting's full range covered per second of holding; the screen-size range
        /// of 0.8 at 0.2 moves 0.16 per second, so a full sweep takes 5 seconds.
        /// </summary>
        static float SliderSpeed = 0.2f;//per second
        /// <summary>
        /// Ranges for the screen scale, brightness, contrast and saturation sliders; the left/right
        /// handler clamps each setting to its pair after every step.
        /// </summary>
        static float ScreenScaleMin = 0.7f;
        static float ScreenScaleMax = 1.5f;
        static float BrightnessMin = 0.0f;
        static float BrightnessMax = 2.0f;
        static float ContrastMin = 0.0f;
        static float ContrastMax = 2.0f;
        static float SaturationMin = 0.0f;
        static float SaturationMax = 2.0f;
        /// <summary>
        /// Glow fade time in seconds; select also uses twice this value as the duration of the
        /// looping pulse and this value as its delay.
        /// </summary>
        static float TimeAlphaGlowInOut = 0.2f;
        /// <summary>
        /// Glow alpha when unselected, the level the selected glow pulses toward, and the peak
        /// reached right after selection.
        /// </summary>
        static float AlphaGlowMin = 0.0f;
        static float AlphaGlowMedium = 0.25f;
        static float AlphaGlowMax = 0.8f;
        static float ScaleTextBar = 3.0f;
        static float ScaleTextChapter = 3.0f;
        /// <summary>
        /// Label offsets from the bar's centre for ordinary bars; the chapter pair below applies
        /// only to GameMode entries, whose label is placed from the bar's bottom edge.
        /// </summary>
        static float TextOffsetX = 10.0f;
        static float TextOffsetY = -5.0f;
        static float TextChapterOffsetX = 10.0f;
        static float TextChapterOffsetY = -125.0f;

        static Color TextColor = Color.Black;

        /// <summary>
        /// Codes cycled by the Language entry; it is built only for that type and is null
        /// otherwise, so every index into it stays under the Language type.
        /// </summary>
        string[] m_arraySubListOrNil;
        /// <summary>
        /// Index into m_arraySubListOrNil, kept in [0, Length) by the wrapping in _leftRightDown.
        /// </summary>
        int m_arraySubListSelection;
        /// <summary>
        /// Number of confirm calls made while selected; EraseData acts on counts 1 and 2, and
        /// unselect clears the count only when no alternative text id is set or at most one confirm
        /// happened.
        /// </summary>
        int m_numSuccessiveValidation;

        /// <summary>
        /// Set to true by every slider case in _leftRightDown and never set back to false here; it
        /// is read through WrappedValueChanged.
        /// </summary>
        bool m_bWrappedValueChanged;

        eType m_type;
        BelleroGroup m_layer;
        TweenManager m_tweenManager;
        /// <summary>
        /// Level-set name handed to LevelSelectionState when a GameMode entry is confirmed.
        /// </summary>
        string m_argumentsOrNil;

        /// <summary>
        /// Inset from each bar edge used by getLeftX and getRightX; GameFeatures sets it to -35, so
        /// its reported edges lie outside the bar.
        /// </summary>
        float m_margin = 150f;

        FlxSprite m_bar;
        FlxSprite m_barGlow;
        FlxText m_text;
        FlxSprite m_icon;
        GameSettingBar m_slider;
        /// <summary>
        /// Label as given to setText, without per-type suffixes, so a suffix can be reapplied or
        /// the label restored after a temporary message.
        /// </summary>
        string m_mainText;
        /// <summary>
        /// Text id shown after EraseData's second confirm; when it is set, unselect restores
        /// m_mainText only if at most one confirm happened.
        /// </summary>
        string m_altTextIdOrNil;
        MultipleLinesText m_additionalText;
        
        /// <summary>
        /// Makes select and unselect act only on a real change of state, and gates input handling
        /// and confirm.
        /// </summary>
        bool m_bSelected = false;
        /// <summary>
        /// Handed to the new SettingsState when a language change is applied.
        /// </summary>
        int m_id;

        public bool WrappedValueChanged
        {
            get { return m_bWrappedValueChanged; }
        }

        public eType Type
        {
            get { return m_type; }
        }

        public string AlternativeTextId
        {
            set { m_altTextIdOrNil = value; }
        }

        /// <summary>
        /// Creates the sprites for the type, adds them to the layer, sets the label, then builds
        /// any slider or language list, and finally syncs a slider to the current setting. A null
        /// _mainTextIdOrNil skips the text lookup and leaves the label unset.
        /// </summary>
        public MainMenuEntry(int _id, BelleroGroup _layer, TweenManager _tweenMgr,eType _type,string _mainTextIdOrNil,string _argumentsOrNil = null,string _animBarOrNil = null)
        {
            m_id = _id;
            m_tweenManager = _tweenMgr;
            m_argumentsOrNil = _argumentsOrNil;
            m_type = _type;
            m_layer = _layer;

            // GameMode uses the large chapter bar with a 200-wide text box; _animBarOrNil can
            // choose a bar animation other than "big".
            if(_type==eType.GameMode)
            {
                 m_barGlow = ResourcesLibrary.Instance.InstanciateSprite("menu_chapter");
                m_barGlow.play("big_glow");
                m_barGlow.alpha = 0f;
                m_bar = ResourcesLibrary.Instance.InstanciateSprite("menu_chapter");
                if(_animBarOrNil!=null)
                {
                    m_bar.play(_animBarOrNil);
                }
                else
                {
                    m_bar.play("big");
                }

                

                m_text = new FlxText(0f, 0f, 200f);
                m_text.scale = ScaleTextChapter;
               
            }
            else if(_type==eType.GameFeatures)
            {
                m_bar = new FlxSprite();
                // GameFeatures loads its sprites straight from textures: the bar shows frame 41 of
                // a 100×100 sheet, and the glow shows frame 0 of a 256×128 sheet. It also gets a
                // caption that select fades in and unselect fades out.
                m_bar.loadGraphic(FlxG.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("bellero/textures/blocks64MAP"), true, false, 100, 100);
                m_bar.addAnimation("0", new int[] { 41 });
                m_bar.play("0");


                m_barGlow = new FlxSprite();
                m_barGlow.loadGraphic(FlxG.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("bellero/textures/menus/menu_gow_1bloc"), true, false, 256, 128);
                m_barGlow.addAnimation("1", new int[] { 0 });
                m_barGlow.play("1");
                m_barGlow.alpha = 0f;

                m_text = new FlxText(0f, 0f, 200f);
                m_text.scale = ScaleTextChapter;

                m_margin = -35f;
 
                 
                m_additionalText = new MultipleLinesText();
                m_additionalText.initAttributes("Humble Bundle[r]Update", Color.White, 0f, 0f, 2f, 0f, 1f);

            }
            else
            {
                // All other types share the small menubar, with a text box as wide as the screen;
                // positionateAt centres that box on the bar.
                m_barGlow = ResourcesLibrary.Instance.InstanciateSprite("menubar");
                m_barGlow.play("small_glow");
                m_barGlow.alpha = 0f;
                m_bar = ResourcesLibrary.Instance.InstanciateSprite("menubar");
                m_bar.play("small");
                m_text = new FlxText(0f, 0f, (float)FlxG.width);
                m_text.scale = ScaleTextBar;
            }
            
            m_text.color = TextColor;
            m_text.UseShadow = false;
            
            _layer.add(m_barGlow);//first : below the bar
            _layer.add(m_bar);
            _layer.add(m_text);
            // Only GameFeatures creates the caption, so it is the only entry whose layer gets a
            // fourth member, added last.
            if (m_additionalText != null)
            {
                _layer.add(m_additionalText);
            }

            // setText runs before the switch below; for EraseData it already appends the storage
            // suffix, while the Language code is added only once the list exists.
            if (_mainTextIdOrNil != null)
            {
                setText(TextDataBase.Instance.getText(_mainTextIdOrNil));
            }
           

    
            // The five slider types get a bar spanning their setting's range, Language gets its
            // code list, and every other type gets neither.
            switch (_type)
            {
                case eType.Volume:
                    m_slider = new GameSettingBar(MusicManager.Instance.GeneralVolumeMin, MusicManager.Instance.GeneralVolumeMax, SliderWidth, _layer);
                    break;
                case eType.ScreenSize:
                    m_slider = new GameSettingBar(ScreenScaleMin, ScreenScaleMax, SliderWidth, _layer);
                    break;
                case eType.Brightness:
                    m_slider = new GameSettingBar(BrightnessMin, BrightnessMax, SliderWidth, _layer);
                    break;
                case eType.Constrast:
                    m_slider = new GameSettingBar(ContrastMin, ContrastMax, SliderWidth, _layer);
                    break;
                case eType.Saturation:
                    m_slider = new GameSettingBar(SaturationMin, SaturationMax, SliderWidth, _layer);
                    break;
                


     
                    
                    
                // Starts on the index of the current language; if that code is not in the list,
                // the selection stays at 0.
                case eType.Language:
                    m_arraySubListOrNil = new string[] { "en", "fr" };
                    string langageId = TextDataBase.Instance.LangageId();
                    m_arraySubListSelection = 0;
                    for (int i = 0; i < m_arraySubListOrNil.Length; ++i)
                    {
                        if (langageId == m_arraySubListOrNil[i])
                        {
                            m_arraySubListSelection = i;
                            break;
                        }
                    }
                    // A main text set above is shown again, now with the selected code.
                    if (m_mainText != null)
                    {
                        _customizeTextDependingType();
                    }
                    break;
            }

           

            if (m_slider != null)
            {
                // Forced call with zero elapsed time: the setting does not move, but the slider is
                // set to its current value even though the entry is unselected, and
                // WrappedValueChanged becomes true.
                _leftRightDown(true, 0f,true,true);
            }
        }

        /// <summary>
        /// Stores the raw label, shows it, then reapplies the per-type suffix.
        /// </summary>
        public void setText(string _text)
        {
            m_mainText = _text;
            m_text.text = _text;
            _customizeTextDependingType();
        }

        /// <summary>
        /// Derives the shown label from the current state. For EraseData it appends the storage
        /// kind to the text already shown, or replaces it with the no-storage message. For Language
        /// it rebuilds the label from m_mainText and the selected code.
        /// </summary>
        protected void _customizeTextDependingType()
        {
            if (m_type == eType.EraseData && m_text.text!=null)
            {
                if (SaveManager.Instance.isStorageModeExists())
                {
                    
                    if (SaveManager.Instance.isStorageModeLookLikeHDD())
                    {
                        m_text.text += " (HDD)";
                    }
                    else
                    {
                        m_text.text += " (MU)";
                    }
                }
                else
                {
                    m_text.text = TextDataBase.Instance.getText("TXT_NO_STORAGE_MODE");
                }
            }
            else if (m_type == eType.Language && m_arraySubListOrNil != null)
            {
                // The list is built in the constructor after any main text is set; until then
                // the label stays as it is.
                m_text.text = m_mainText + " " + m_arraySubListOrNil[m_arraySubListSelection].ToUpper();
            }
        }

        /// <summary>
        /// Runs only when the entry turns from unselected to selected. The glow fades from its
        /// current alpha to 0.8 over 0.2 s; after a 0.2 s delay, a 0.4 s ping-pong tween toward
        /// 0.25 keeps it pulsing. The bar and glow drop to scale 0.98 and bounce back to 1 over
        /// 0.25 s.
        /// </summary>
        public void select()
        {
            if (m_bSelected == false)
            {
                m_bSelected = true;

                m_tweenManager.ToAlpha(m_barGlow, AlphaGlowMax, TimeAlphaGlowInOut, EaseType.EASE_INOUTSIN, 0f);
                m_tweenManager.ToAlpha(m_barGlow, AlphaGlowMedium, TimeAlphaGlowInOut * 2f, EaseType.EASE_INOUTSIN, TimeAlphaGlowInOut,LoopType.PingPong);

                m_bar.scale = 0.98f;
                m_tweenManager.ToScale(m_bar, Vector2.One, 0.25f, EaseType.EASE_OUTBOUNCE, 0f);

                if (m_type == eType.GameMode)
                {
           
                    m_barGlow.scale = 0.98f;
                    m_tweenManager.ToScale(m_barGlow, Vector2.One, 0.25f, EaseType.EASE_OUTBOUNCE, 0f);
                }
                else
                {
                    m_barGlow.scale = 0.98f;
                    m_tweenManager.ToScale(m_barGlow, Vector2.One, 0.25f, EaseType.EASE_OUTBOUNCE, 0f);
                }

                if (m_additionalText != null)
                {
                    m_tweenManager.ToAlpha(m_additionalText, 1f, TimeAlphaGlowInOut, EaseType.EASE_INOUTSIN, 0f);
                }
            }
        }

        /// <summary>
        /// Clears the selection, stops the looping glow pulse, fades the glow to 0 and hides any
        /// caption. Label and counter are restored only for entries without alternative text, or
        /// with at most one confirm, so an EraseData entry keeps its result message and count after
        /// an erase.
        /// </summary>
        public void unselect()
        {
            if (m_bSelected == true)
            {
                if(m_altTextIdOrNil==null || m_numSuccessiveValidation<=1)
                {
                    if (m_altTextIdOrNil != null && m_mainText!=null)
                    {
                        m_text.text = m_mainText;
                        _customizeTextDependingType();
                    }
                    m_numSuccessiveValidation = 0;
                }
                
                m_bSelected = false;
                m_tweenManager.RemoveTweenableLooped(m_barGlow);
                m_tweenManager.ToAlpha(m_barGlow, AlphaGlowMin, TimeAlphaGlowInOut, EaseType.EASE_INOUTSIN, 0f);
                if (m_additionalText != null)
                {
                    m_tweenManager.ToAlpha(m_additionalText, 0f, TimeAlphaGlowInOut, EaseType.EASE_INOUTSIN, 0f);
                }
                

            }
        }

        /// <summary>
        /// The held variants pass false for _bJustDown, so only sliders respond to them; the
        /// just-pressed variants also step the Language list. All four scale slider steps by the
        /// frame time FlxG.elapsed.
        /// </summary>
        public void leftDown()
        {
            _leftRightDown(false, FlxG.elapsed, false,false);
        }

        public void leftJustDown()
        {
             _leftRightDown(false, FlxG.elapsed, false, true);
        }

        public void rightDown()
        {
            _leftRightDown(true, FlxG.elapsed, false,false);
        }

        public void rightJustDown()
        {
            _leftRightDown(true, FlxG.elapsed, false, true);
        }


        /// <summary>
        /// Applies one input step when the entry is selected or the call is forced. Slider types
        /// add _deltaTime × SliderSpeed × range in the pressed direction, clamp where shown, and
        /// pass the resulting absolute setting to the slider. Language moves only on a fresh press
        /// and wraps at both ends. Other types leave value at 0 and have no slider, so nothing
        /// changes for them.
        /// </summary>
        protected void _leftRightDown(bool _bRight,float _deltaTime,bool _bForce, bool _bJustDown)
        {
            if (m_bSelected || _bForce)
            {
                float value = 0f;
                switch (m_type)
                {
                    case eType.ScreenSize:
                        // At 60 frames per second, with elapsed about 0.0167, a right step is
                        // 0.0167 × 0.2 × 0.8 ≈ 0.0027, so a scale of 1.0 becomes about 1.0027.
                        value = _deltaTime * SliderSpeed * (ScreenScaleMax - ScreenScaleMin) * (_bRight ? 1f : -1f);
                        FlxG.RenderingScale += value;
                        m_bWrappedValueChanged = true;
                        // Clamping after the add keeps the scale in [0.7, 1.5] even when a step
                        // overshoots; value is then reused to carry the clamped scale to the
                        // slider.
                        FlxG.RenderingScale = Microsoft.Xna.Framework.MathHelper.Clamp(FlxG.RenderingScale, ScreenScaleMin, ScreenScaleMax);
                        value = FlxG.RenderingScale;
                        break;
                    case eType.Volume:
                        // The volume range comes from MusicManager, and the slider is set from the
                        // volume read back after the increase rather than from the step.
                        value = _deltaTime * SliderSpeed * (MusicManager.Instance.GeneralVolumeMax - MusicManager.Instance.GeneralVolumeMin) * (_bRight ? 1f : -1f);
                         MusicManager.Instance.increaseGeneralVolumeAutoClamped( value);
                        m_bWrappedValueChanged = true;
                        value = MusicManager.Instance.GeneralVolume;
                        break;
                    case eType.Brightness:
                        value = _deltaTime * SliderSpeed * (BrightnessMax - BrightnessMin) * (_bRight ? 1f : -1f);
                        FlxG.RenderingBrightness += value;
                        m_bWrappedValueChanged = true;
                        FlxG.RenderingBrightness = Microsoft.Xna.Framework.MathHelper.Clamp(FlxG.RenderingBrightness, BrightnessMin, BrightnessMax);
                        value = FlxG.RenderingBrightness;
                        break;
                     case eType.Constrast:
                        value = _deltaTime * SliderSpeed * (ContrastMax - ContrastMin) * (_bRight ? 1f : -1f);
                        FlxG.RenderingContrast += value;
                        m_bWrappedValueChanged = true;
                        FlxG.RenderingContrast = Microsoft.Xna.Framework.MathHelper.Clamp(FlxG.RenderingContrast, ContrastMin, ContrastMax);
                        value = FlxG.RenderingContrast;
                        break;
                    case eType.Saturation:
                        value = _deltaTime * SliderSpeed * (SaturationMax - SaturationMin) * (_bRight ? 1f : -1f);
                        FlxG.RenderingSaturation += value;
                        m_bWrappedValueChanged = true;
                        FlxG.RenderingSaturation = Microsoft.Xna.Framework.MathHelper.Clamp(FlxG.RenderingSaturation, SaturationMin, SaturationMax);
                        value = FlxG.RenderingSaturation;
                        break;
                     case eType.Language:
                        if (_bJustDown)
                        {
                            if (_bRight)
                            {
                                // Right wraps forward; with two codes, index 1 becomes (1+1) % 2 =
                                // 0.
                                m_arraySubListSelection = (m_arraySubListSelection+1)% m_arraySubListOrNil.Length;
                            }
                            else
                            {
                                // Left wraps backward; index 0 drops to -1 and is reset to Length
                                // - 1, which is 1 for two codes.
                                --m_arraySubListSelection;
                                if (m_arraySubListSelection < 0)
                                {
                                    m_arraySubListSelection = m_arraySubListOrNil.Length - 1;
                                }
                            }
                            // Only the label changes here; the language itself is switched when
                            // the entry is confirmed.
                            m_text.text = m_mainText + " " + m_arraySubListOrNil[m_arraySubListSelection].ToUpper();
                        }
                        break;

                }
                if (m_slider != null)
                {
                    m_slider.setValue(value);
                }

            }
        }

        /// <summary>
        /// Counts the validation, then acts by type. Menu entries replace FlxG.state, and Credits
        /// switches state in its fade callback. Slider entries restore their defaults, EraseData
        /// runs its two-press erase, and Language applies the chosen code. The slider is refreshed
        /// afterwards so a restored default shows at once.
        /// </summary>
        public void confirm()
        {
            if (m_bSelected)
            {
                ++m_numSuccessiveValidation;
                switch (m_type)
                {
                    case eType.GameFeatures:
                        FlxG.state = new BELLERO.BTM.LevelSelectionState(false,"Chocolate",null);
                        break;
                    case eType.PlayTheGame:
                        FlxG.state = new BELLERO.States.BTM.MenuChapterSelectionState();
                        break;
                    case eType.Community:
                        BELLERO.BTM.GameVars.BackUpPlayerProperties();
                        BTM.GameVars.GameMode(BTM.GameMode.GameMode_OnlineContent);
                        FlxG.state = new BELLERO.BTM.LevelSelectionState(false, "BonusFeatured",null);
                        break;
                    case eType.Options:
                        FlxG.state = new BELLERO.States.BTM.SettingsState();
                        break;
                    case eType.Credits:
                        // The state change waits for the half-second fade to black, through
                        // _onLaunchCredits.
                        FlxG.fade.start(Color.Black, 0.5f, _onLaunchCredits, true, true);
                        break;

                    case eType.GameMode:
                        FlxG.state = new BELLERO.BTM.LevelSelectionState(false,m_argumentsOrNil,null);
                        break;
                    case eType.ScreenSize:
                        // Confirming a slider entry restores its default; the default array is
                        // read as index 0 scale, 1 saturation, 2 contrast and 3 brightness.
                        FlxG.RenderingScale = FlxG.DefaultArrayScreenCorrections[0];
                        break;
                    case eType.Saturation:
                        FlxG.RenderingSaturation = FlxG.DefaultArrayScreenCorrections[1];
                        break;
                    case eType.Constrast:
                        FlxG.RenderingContrast = FlxG.DefaultArrayScreenCorrections[2];
                        break;
                    case eType.Brightness:
                        FlxG.RenderingBrightness = FlxG.DefaultArrayScreenCorrections[3];
                        break;
                    case eType.Volume:
                         MusicManager.Instance.defaultVolume();
                        break;
                    case eType.EraseData:
                        // The first press erases nothing; when an alternative text id is set, it
                        // shows the confirmation prompt or the no-storage message.
                        if(m_numSuccessiveValidation==1)
                        {
                             if (m_altTextIdOrNil != null)
                             {
                                 if (SaveManager.Instance.isStorageModeExists())
                                 {
                                     m_text.text = TextDataBase.Instance.getText("TXT_CONFIRM");
                                 }
                                 else
                                 {
                                     m_text.text = TextDataBase.Instance.getText("TXT_NO_STORAGE_MODE");
                                 }
                                 
                             }
                        }
                        else if (m_numSuccessiveValidation == 2)
                        {
                            if (SaveManager.Instance.isStorageModeExists())
                            {
                                FlxG.flash.start(Color.Red,0.2f,null,true);
                                SaveManager.Instance.resetGameData();

                                if (m_altTextIdOrNil != null)
                                {
                                    m_text.text = TextDataBase.Instance.getText(m_altTextIdOrNil);
                                }
                            }
                            else
                            {
                                m_text.text = TextDataBase.Instance.getText("TXT_NO_STORAGE_MODE");
                            }
                        }
                        break;
                    case eType.Language:
                        {
                            // The settings state is rebuilt, with this entry's id, only when
                            // changeLangageId returns true; otherwise the label keeps showing the
                            // chosen code.
                            if (TextDataBase.Instance.changeLangageId(m_arraySubListOrNil[m_arraySubListSelection], true))
                            {
                                FlxG.state = new States.BTM.SettingsState(m_id);
                            }
                        }
                        break;
                }

                updateSlider();
            }
        }

        /// <summary>
        /// Forced zero-step refresh that sets the slider from the current setting; for slider types
        /// it also sets WrappedValueChanged.
        /// </summary>
        public void updateSlider()
        {
            if (m_slider != null)
            {
                _leftRightDown(true, 0f, true,false);
            }
        }

        /// <summary>
        /// Fade-complete callback for Credits; it starts the credits cinematic with the flag that
        /// returns to the main menu when it finishes.
        /// </summary>
        protected void _onLaunchCredits(object _sender, EventArgs _e)
        {
            FlxG.state = new States.BTM.CinematicReplayState("CREDITS",null, States.BTM.CinematicReplayState.eSpecialFlag.ReturnToMainMenuOnFinish, "Specials");
        }

        public void bounce()
        {
             
        }

        /// <summary>
        /// Centres bar and glow on the given point, then places the label, the caption and the
        /// slider relative to them. GameMode labels sit on the bar's bottom edge raised by 125;
        /// other labels are centred with a small offset. For example, a 200-high chapter bar
        /// centred at y 300 has y 200, so a 40-high label goes to 200 + 200 - 40 - 125 = 235.
        /// </summary>
        public void positionateAt(float _centerX, float _centerY)
        {
            m_bar.x = _centerX - m_bar.width*0.5f;
            m_bar.y = _centerY -m_bar.height*0.5f;


            m_barGlow.x = _centerX - m_barGlow.width * 0.5f;
            m_barGlow.y = _centerY - m_barGlow.height * 0.5f;

            if(m_type==eType.GameMode)
            {
                m_text.x = m_bar.x + m_bar.width*0.5f - m_text.width * 0.5f + TextChapterOffsetX;
                m_text.y = m_bar.y + m_bar.height - m_text.height + TextChapterOffsetY;
            }
            else
            {
                m_text.x = m_bar.x + m_bar.width * 0.5f - m_text.width * 0.5f + TextOffsetX;
                m_text.y = m_bar.y + m_bar.height * 0.5f - m_text.height * 0.5f + TextOffsetY;
            }

            if (m_additionalText != null)
            {
                // The caption is centred horizontally and raised 1.2 bar heights above the centre.
                m_additionalText.changePosition(_centerX, _centerY - m_bar.height*1.2f);
            }
         


            if (m_slider != null)
            {
                m_slider.positionateAt(_centerX + SliderOffsetX, _centerY + SliderOffsetY);
            }
        }

        /// <summary>
        /// Right cursor anchor; with bar x 100, width 400 and margin 150, it returns 350, and
        /// getLeftX returns 250.
        /// </summary>
        public float getRightX()
        {
            return m_bar.x + m_bar.width-m_margin;
        }

        public float getLeftX()
        {
            return m_bar.x + m_margin;
        }

        /// <summary>
        /// Horizontal scale for the cursor: -1 for EraseData only, 1 for every other type.
        /// </summary>
        public float getCursorScaleX()
        {
            if (m_type == eType.EraseData)
            {
                return -1f;
            }
            return 1f;
        }

        public float getCenterY()
        {
            return m_bar.y + m_bar.height*0.5f;
        }


        public void update()
        {
        }

      
    }
}
