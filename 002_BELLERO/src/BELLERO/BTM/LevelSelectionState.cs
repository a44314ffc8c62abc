/*
 * Shows one level group as a horizontal carousel of icons and lets the player browse it, select an
 * entry and launch it. Depending on the group's special flag, the same screen also works as a
 * music track player, a save slot picker, or a bonus or feature level list. create runs _build,
 * which fixes unlock flags and the game mode, builds the sprites and texts, then lays them out
 * with _positionate and the three _trigger methods. Each update either starts a one-step slide
 * through _selectNeighbourLevel and _launchTween, or jumps several entries with _skipQuick.
 * _tweeningDone then snaps the layout and restores the indicators.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using org.flixel;
using BELLERO.Managers;
using BELLERO.Managers.BTM;
using BELLERO.Util;

#endregion

namespace BELLERO.BTM
{
    public class LevelSelectionState : BELLERO.States.BTM.TemplateGameMenu
    {
        #region Static consts

        //
        // Parameters - look & feel
        //

            static private string m_levelGroupId = "Main";
            static private Color ColorText = Color.Black;
            /// <summary>
            /// _skipQuick clamps shoulder jumps to the ends of the list. From index 2, a left jump
            /// of 5 gives -3 and lands on 0.
            /// </summary>
            static private int ShoulderStep = 5; // number of levels to jump when the shoulder buttons are pressed
    
            /// <summary>
            /// The Perc constants are fractions of FlxG.width and FlxG.height, and they are used as
            /// the centre point of the sprite or text. Half its width or height is then subtracted
            /// to get x and y.
            /// </summary>
            static private float BarMainPercX = 0.5f;
            static private float BarMainPercY = 0.8f;

        //
        // Parameters - the texts
        //
            static private float TextReappearTime = 0.25f;

            /// <summary>
            /// The level name sits at 55.8% of the width, right of the number at 28.2%. In track
            /// selection, _build centres the name at 50% instead.
            /// </summary>
            static private float TextMainPercX = 0.558f;
            static private float TextMainPercY = 0.795f;

            static private float TextLvlNumPercX = 0.282f;
            static private float TextLvlNumPercY = 0.795f;

            static private float TextGameNamePercX = 0.5f;
            static private float TextGameNamePercY = 0.12f;
            /// <summary>
            /// The Scale constants go in the size argument of setFormat. The game name uses 4, and
            /// the developer and platform lines use 2.
            /// </summary>
            static private float TextGameNameScale = 4.0f;

            static private float TextTMPercY = 0.95f;
            static private float TextScaleTM = 1.0f;

            static private float TextGameDevByPercX = 0.5f;
            static private float TextGameDevByPercY = 0.20f;
            static private float TextGameDevByScale = 2.0f;

            static private float TextGameAvailableOnPercX = 0.5f;
            static private float TextGameAvailableOnPercY = 0.23f;
            static private float TextGameAvailableOnScale = 2.0f;

        //
        // Parameters - BTMs
        //
            static private float BtmMainPercX = 0.5f;
            /// <summary>
            /// This is the centre of the selected icon. The perfect circle, the locked icon and the
            /// par star are placed relative to this same point.
            /// </summary>
            static private float BtmMainPercY = 0.5f;

            /// <summary>
            /// _build copies this track pair into BtmScaleSelected and BtmScaleNotSelected only
            /// when the group is a track list.
            /// </summary>
            static private float BtmScaleSelectedTrack = 1.2f;
            static private float BtmScaleNotSelectedTrack = 0.7f;
            /// <summary>
            /// Because these are static, a track screen would leave 1.2 and 0.7 behind for the next
            /// instance. For that reason, _build writes 1.0 and 0.5 back before choosing.
            /// </summary>
            static private float BtmScaleSelected = 1.0f;
            static private float BtmScaleNotSelected = 0.5f;

            /// <summary>
            /// _positionate shows only this many icons on each side of the centre. _launchTween
            /// fades the icon that enters or leaves that window.
            /// </summary>
            static private int BtmNumVisibleOnSide = 2;
            /// <summary>
            /// Icon centres on each side sit at 290, 440, 590 and so on from the centre. The first
            /// gap is BtmDistanceBetweenBigAndLittle, and each later gap adds 150.
            /// </summary>
            static private float BtmDistanceBetweenLittles = 150.0f;
            static private float BtmDistanceBetweenBigAndLittle = 290.0f;

            /// <summary>
            /// This is multiplied by FlxG.elapsed and added to the circle's angle every update, so
            /// the circle keeps turning in the negative direction at 10 per second.
            /// </summary>
            static private float BtmPerfectCircleSpeed = -10;
            static private float BtmPerfectCircleScale = 2.5f;
            static private float BtmPerfectCircleMaxAlpha = 0.8f;

            /// <summary>
            /// This offset is applied to the locked icon only in track selection, moving it 10
            /// pixels down from the centre.
            /// </summary>
            static private float BtmLockedTrackOffsetY = 10.0f;
            static private float BtmLockedScaleRegular = 1.0f;
            /// <summary>
            /// A locked icon starts at scale 1.2 with alpha 0. It then tweens to scale 1.0 and
            /// alpha 0.8 over TextReappearTime.
            /// </summary>
            static private float BtmLockedScaleBeginAppear = 1.2f;
            static private float BtmLockedMaxAlpha = 0.8f;

            /// <summary>
            /// This evaluates to 116, so the par star is centred 116 pixels right of and 64 pixels
            /// above the icon centre.
            /// </summary>
            static private float BtmParDoneTrackOffsetX = (42.0f * 2.0f + 32);
            static private float BtmParDoneTrackOffsetY = -(64.0f);
            /// <summary>
            /// The par star pops from 1.2 down to 0.30. It then pulses between 0.30 and 0.33 (0.30
            /// times 1.1).
            /// </summary>
            static private float BtmParDoneScaleRegular = 0.30f;
            static private float BtmParDoneScaleBeginAppear = 1.2f;
            static private float BtmParDoneMaxAlpha = 0.99f;
    
    #endregion

    #region Members

        //
        // Members - data
        //
            private LevelGroup              m_levelGroup;
            /// <summary>
            /// This is the cursor index. It indexes m_icons and m_levelGroup.LevelInfos together,
            /// since _build adds exactly one icon per LevelInfo in the same order.
            /// </summary>
            private int                     m_selectedLevelId;
            /// <summary>
            /// This is the track entry whose music was started from this screen, or -1 when none
            /// was. It decides where the perfect circle appears in track selection.
            /// </summary>
            private int                     m_selectedLevelIdValidated = -1;
            private int                     m_nextSelectedLevelId;
            /// <summary>
            /// This list holds each LevelInfo's BTM.RepresentationIcon. The sprites belong to the
            /// level data, so changing them here (scale, alpha, animation) changes the shared
            /// icons.
            /// </summary>
            private List<FlxSprite>         m_icons = new List<FlxSprite>(50);

            /// <summary>
            /// The first update after create returns early, so input and circle rotation start one
            /// frame later.
            /// </summary>
            private bool                    m_bWaitOneFrame = true; // had to wait one frame for other to build
            
            /// <summary>
            /// update and _tweeningDone refresh these through _updateStickFlags. They are true
            /// while the d-pad or the left stick is held in that direction.
            /// </summary>
            private bool                    m_bLeftDown;
            private bool                    m_bRightDown;

            /// <summary>
            /// When this is true, create starts a 0.8 second fade from black.
            /// </summary>
            private bool                    m_bNeedFade;
            /// <summary>
            /// This is set while a level fade, a slot change or an erase slot change is under way.
            /// While it is set, update ignores navigation, and select and return do nothing.
            /// </summary>
            private bool                    m_bLaunchingLevel;
            /// <summary>
            /// This is a TargetLevelFile to preselect, or null. When it is given, it replaces the
            /// usual choice of the last unlocked level.
            /// </summary>
            private string                  m_onStartSelectedLevel;

        //
        // Members Data - texts
        //
            private FlxText                 m_txtLevelName;
            private FlxText                 m_txtLevelNumber;

            private FlxText                 m_txtGameName;
            private MultipleLinesText       m_txtTM;

            /// <summary>
            /// The localized strings are fetched once in _build, so _positionate, which runs after
            /// every move, only concatenates them.
            /// </summary>
            private string                  m_strBonusLevelComplete;
            
            private string                  m_strLocked;
            private string                  m_strNeed;
            private string                  m_strBtmToUnlock;
            private string                  m_strStarToUnlock;
            private string                  m_strNotInTrial;
            
            /// <summary>
            /// These are prefixes placed before the BTM's DevTeam and Platform. Their content
            /// depends on the group kind, as chosen in _build.
            /// </summary>
            private string                  m_strDevelopedBy;
            private string                  m_strAvailableOn;

            private FlxText                 m_txtDevelName;
            private FlxText                 m_txtPlateform;

            /// <summary>
            /// The fade in and the fade out to a level both use 0.8 seconds.
            /// </summary>
            private float                   m_timeFade = 0.8f;
            private float                   m_timeElapsedTotal;
            /// <summary>
            /// This is the duration of the current slide and shoulder-jump tween. update moves it
            /// between m_maxTimeMax and m_maxTimeMin depending on how long a direction has been
            /// held.
            /// </summary>
            private float                   m_maxTime = 0.25f;
            private float                   m_maxTimeMax = 0.25f;
            private float                   m_maxTimeMin = 0.18f;
            private float                   m_timeElapsedToUseMin = 1.25f;
            
            private FlxSprite               m_barMain;

            /// <summary>
            /// These are indicators drawn over the selected icon. m_parDoneIcon stays null for
            /// every group except a regular one (flag None), so its users check for null first.
            /// </summary>
            private FlxSprite               m_perfectCircle;
            private FlxSprite               m_lockedIcon;
            private FlxSprite               m_parDoneIcon;
            /// <summary>
            /// These are counted from the main adventure group by _countBTMandStar. They are filled
            /// only for a bonus group and stay 0 otherwise.
            /// </summary>
            private int                     m_numBtmFound;
            private int                     m_numStarFound;
            private bool                    m_bBonusGroup;

            /// <summary>
            /// This is true from _launchTween until the centre icon's position tween calls
            /// _tweeningDone. No new slide or jump can start while it is set.
            /// </summary>
            private bool                    m_bTweening;
            private bool                    m_bTracksSelection;
            private bool                    m_bSlotSelection;
            /// <summary>
            /// The first erase press sets this and shows a confirmation. The second press erases.
            /// Moving the selection in either direction clears it.
            /// </summary>
            private bool                    m_bSlotSelectionEraseConfirm;
            private bool                    m_bFeatureLevel;

            /// <summary>
            /// The slot change callback sets this. update then switches to the main menu at the
            /// start of the next update instead of inside the callback.
            /// </summary>
            private bool                    m_bMainMenuStateNextFrame;        

    #endregion

    #region Constructor/Destructor


            /// <summary>
            /// This only stores the arguments, and all building waits for create. Both string
            /// arguments may be null.
            /// </summary>
            public LevelSelectionState(bool _bNeedFade, string _levelGroupOrNil, string _onStartSelectedLevelOrNil)
            {
                m_bNeedFade = _bNeedFade;
                
                m_onStartSelectedLevel = _onStartSelectedLevelOrNil;

                // suppose we show the main group first
                if ( _levelGroupOrNil != null)
                {
                    // m_levelGroupId is static, so a group id passed here stays the default for
                    // any later instance that passes null.
                    m_levelGroupId = _levelGroupOrNil;
                }
            }
        
    #endregion

        /// <summary>
        /// This builds the whole screen once per state. The order matters: unlock flags are fixed
        /// before the icons are chosen, and the selection is known before _positionate and the
        /// triggers read it.
        /// </summary>
        protected void _build()
        {
            _templateBuildBackground();
            
            // suppose we show the main group first
            bool bRequestedLevel = (m_onStartSelectedLevel != null);

            // The group is looked up by m_levelGroupId, and the rest of _build assumes the lookup
            // returns a group.
            LevelDataBase.Instance.load();
            m_levelGroup = LevelDataBase.Instance.getLevelGroup(m_levelGroupId);

            // At most one of these flags holds, because each compares the same Flag value. Every
            // later branch keys off them.
            m_bTracksSelection = (m_levelGroup.Flag == LevelGroup.eSpecialFlag.Tracks);
            m_bSlotSelection = (m_levelGroup.Flag == LevelGroup.eSpecialFlag.SavesSlots);
            if (m_bSlotSelection)
            {
                // Completion data is computed before any slot text is built, because _positionate
                // reads it through getCompletionString.
                LoginManager.Instance.computeCompletions();
            }

            if (m_levelGroup.Flag == LevelGroup.eSpecialFlag.FeaturesLevels)
            {
                // The flag is set on both paths, so opening any other group clears it again after
                // a feature group.
                GameVars.AvoidSavePlayerProperties(true);
                m_bFeatureLevel = true;
            }
            else
            {
                GameVars.AvoidSavePlayerProperties(false);
            }

            // The found-item counts are needed before the loop below, because they decide which
            // bonus levels unlock.
            m_bBonusGroup = (m_levelGroup.Flag == LevelGroup.eSpecialFlag.Bonuses);
            if (m_bBonusGroup)
            {
                _countBTMandStar();
            }

    // 1. Compute the game mode
            if (m_bBonusGroup)
            {
                // A bonus group keeps an existing OnlineContent mode, so online levels are not
                // relabelled as plain bonuses.
                if (GameVars.GameMode() != GameMode.GameMode_OnlineContent)
                {
                    GameVars.GameMode(GameMode.GameMode_Bonus);
                }
            }
            else if (m_bTracksSelection)
            {
                GameVars.GameMode(GameMode.GameMode_Tracks);
            }
            else if (m_levelGroup.Flag == LevelGroup.eSpecialFlag.None )
            {
                GameVars.GameMode(GameMode.GameMode_Main);
            }
            else
            {
                GameVars.GameMode(GameMode.GameMode_Unknown);
            }

        // set icons and select correct icon
            FlxSprite icon;
            LevelInfo levelInfo = null;
            // In this single pass, each level gets its unlock state fixed, its icon chosen and
            // appended, and it may become the initial selection.
            for(int iLevel=0; iLevel < m_levelGroup.LevelInfos.Count; ++iLevel)
            {
                levelInfo = m_levelGroup.LevelInfos[iLevel];

        // suppose icon is unlocked if any bonus is found and required number is satisfaite
                if (m_bBonusGroup)
                {
                    // A bonus level unlocks when either requirement it sets is met. For example,
                    // needing 5 BTMs with 7 found unlocks it. The flag is written into the shared
                    // LevelInfo, so it stays unlocked afterwards.
                    if (!levelInfo.Unlocked)
                        if ((levelInfo.BtmNeededToUnlock > 0 && m_numBtmFound >= levelInfo.BtmNeededToUnlock) ||
                            (levelInfo.StarNeededToUnlock > 0 && m_numStarFound >= levelInfo.StarNeededToUnlock) )
                        {
                            levelInfo.Unlocked = true;
                        }
                }
                // special slot selection case
                else if (m_bSlotSelection)
                {
                    // Every save slot is shown as open and found, so none of them shows a lock.
                    levelInfo.Unlocked = true;
                    levelInfo.BTMFound = true;
                }

        // if we are in trial mode, no bonus or special levels available
                if (Guide.IsTrialMode)
                {
                    // In trial mode, bonus and feature entries are relocked after the checks
                    // above. This overrides any unlock from this pass.
                    if (m_bBonusGroup || m_bFeatureLevel)
                    {
                        levelInfo.Unlocked = false;
                    }
                }

        // take the desired icon
                levelInfo.updateIconAnim();
                icon = levelInfo.BTM.RepresentationIcon;

        // If we have entered thanks maps from groundhog bonus
                if (bRequestedLevel)
                {
                    // m_icons.Count equals iLevel here, because the icon is appended only at the
                    // end of the loop body.
                    if (m_onStartSelectedLevel == levelInfo.TargetLevelFile)
                    {
                        m_selectedLevelId = m_icons.Count;

                        m_nextSelectedLevelId = m_selectedLevelId;
                    }
                }

        // if we are in tracks selection, we already have selected the last unlock song
                else if (!m_bTracksSelection)
                {
                    // Outside track selection, and with no requested level, the loop ends with the
                    // highest unlocked index selected. For tracks, it stays at index 0.
                    if (levelInfo.Unlocked)
                    {
                        m_selectedLevelId = iLevel;
                    }
                }
        
        // if we are in slot selection, correct color and select current game's slot
                if (m_bSlotSelection)
                {
                    // The active save slot is tinted yellow, and every other slot keeps its
                    // colour.
                    if ( iLevel == LoginManager.Instance.currentSlotId() )
                    {
                        levelInfo.changeColor(ColorU.YellowSub());
                    }
                }

        // add to list
                m_icons.Add(icon);
            }

        // Then prepare last icon visibility
            if (!bRequestedLevel && !m_bTracksSelection)
            {
                // If the highest unlocked entry is the last one, the cursor goes back to 0. With
                // 12 fully unlocked levels, the index reaches 11, which is not below 11, so it
                // becomes 0.
                if ( m_selectedLevelId >= (m_levelGroup.LevelInfos.Count - 1) )
                {
                    m_selectedLevelId = 0;
                }
            }
        
        // a special case
            if (m_bSlotSelection)
            {
                // The slot picker always opens on the active slot, overriding the loop's choice.
                m_selectedLevelId = LoginManager.Instance.currentSlotId();
            }

        // Perfect circle
            m_perfectCircle = new FlxSprite();
            // The circle is centred on the selected slot and starts invisible. Only
            // _triggerPerfectCircleIfNecessary fades it in.
            m_perfectCircle.loadGraphic(FlxG.Content.Load<Texture2D>("bellero/textures/menus/menu_perfect"));
            m_perfectCircle.x = FlxG.width * BtmMainPercX - m_perfectCircle.width * 0.5f;
            m_perfectCircle.y =  FlxG.height * BtmMainPercY - m_perfectCircle.height * 0.5f;
            m_perfectCircle.scale = BtmPerfectCircleScale;
            add(m_perfectCircle);
            m_perfectCircle.alpha = 0;

        // Have to Reverse add for bonus levels, so that the first one is visible
            for(int iLevel=m_icons.Count-1; iLevel >= 0 ; --iLevel)
            {
                // Icons are added last to first, so lower indexes are added later than higher
                // ones. Where neighbours overlap, the earlier level is drawn on top.
                add(m_icons[iLevel]);
            }

        // Par done Icons
            if (m_levelGroup.Flag == LevelGroup.eSpecialFlag.None)
            {
                // The par star exists only for a regular group, whose levels carry par values.
                m_parDoneIcon = new FlxSprite();
                m_parDoneIcon.loadGraphic(FlxG.Content.Load<Texture2D>("bellero/textures/menus/Star_big"));
                m_parDoneIcon.alpha = 0.0f;
                m_parDoneIcon.x = FlxG.width * BtmMainPercX - m_parDoneIcon.width * 0.5f + BtmParDoneTrackOffsetX;
                m_parDoneIcon.y =  FlxG.height * BtmMainPercY - m_parDoneIcon.height * 0.5f + BtmParDoneTrackOffsetY;
                m_parDoneIcon.scale = BtmParDoneScaleRegular;
                add(m_parDoneIcon);
            }
            else
            {
                m_parDoneIcon = null;
            }
            
            // This single locked sprite is reused for every entry. It is shown or hidden per
            // selection by _triggerLockIconIfNecessary.
            m_lockedIcon = ResourcesLibrary.Instance.InstanciateSprite("BTMs_3");
            m_lockedIcon.play("9");
            m_lockedIcon.alpha = 0;
            m_lockedIcon.x = FlxG.width * BtmMainPercX - m_lockedIcon.width * 0.5f;
            m_lockedIcon.y =  FlxG.height * BtmMainPercY - m_lockedIcon.height * 0.5f;
            m_lockedIcon.scale = BtmLockedScaleRegular;
            add(m_lockedIcon);

            if (m_bTracksSelection)
            {
                m_lockedIcon.y += BtmLockedTrackOffsetY;
            }
            
        // Frame
            _templateBuildFrameAndLogo(BELLERO.States.BTM.TemplateGameMenu.eLogoPosition.LeftTiny);
            
        // Corner icons
            if (m_bSlotSelection)
            {
                // The third corner action is erase for save slots and buy everywhere else.
                // _onThanks handles that action.
                _templateBuildCornerIcons(BELLERO.States.BTM.TemplateGameMenu.eButtonAction.Return, BELLERO.States.BTM.TemplateGameMenu.eButtonAction.Select, BELLERO.States.BTM.TemplateGameMenu.eButtonAction.ResetSave);
            }
            else
            {
                _templateBuildCornerIcons(BELLERO.States.BTM.TemplateGameMenu.eButtonAction.Return, BELLERO.States.BTM.TemplateGameMenu.eButtonAction.Select, BELLERO.States.BTM.TemplateGameMenu.eButtonAction.Buy);
            }

        // Le bar !
            m_barMain = ResourcesLibrary.Instance.InstanciateSprite("menubar");
            if (m_bTracksSelection)
            {
                // Track selection uses the small bar, and every other group uses the big one.
                m_barMain.play("small");
            }
            else
            {
                m_barMain.play("big"); 
            }
            m_barMain.x = FlxG.width * BarMainPercX - m_barMain.width * 0.5f;
            m_barMain.y =  FlxG.height * BarMainPercY - m_barMain.height * 0.5f;
            add(m_barMain);

        // LEVEL Name
            m_txtLevelName = new FlxText(0, 0, FlxG.width);
            // The name spans the full screen width and is centre-justified, so it stays centred on
            // its anchor whatever its length.
            m_txtLevelName.setFormat(null, 3, ColorText, FlxJustification.Center, ColorText);
            m_txtLevelName.text = "";

            if (m_bTracksSelection)
            {
                m_txtLevelName.x = FlxG.width * 0.5f - m_txtLevelName.width * 0.5f;
            }
            else
            {
                m_txtLevelName.x = FlxG.width * TextMainPercX - m_txtLevelName.width * 0.5f;
            }

            m_txtLevelName.y = FlxG.height * TextMainPercY - m_txtLevelName.height * 0.5f;

            
            // The level number box is 100 pixels wide and centred at 28.2% of the screen width.
            m_txtLevelNumber = new FlxText(0, 0, (int)(100.0f));
            m_txtLevelNumber.setFormat(null, 3, ColorText, FlxJustification.Center, ColorText);
            m_txtLevelNumber.text = "";
            m_txtLevelNumber.x = FlxG.width * TextLvlNumPercX - m_txtLevelNumber.width * 0.5f;
            m_txtLevelNumber.y = FlxG.height * TextLvlNumPercY - m_txtLevelNumber.height * 0.5f;

            add(m_txtLevelName);
            add(m_txtLevelNumber);

        // Game Name
            m_txtGameName = new FlxText(0, 0, FlxG.width);
            m_txtGameName.setFormat(null, TextGameNameScale, ColorText, FlxJustification.Center, ColorText);
            m_txtGameName.x = FlxG.width * TextGameNamePercX - m_txtLevelName.width * 0.5f;
            m_txtGameName.y = FlxG.height * TextGameNamePercY - m_txtLevelName.height * 0.5f;
            
        // TM Game Name
            m_txtTM = new MultipleLinesText();
            m_txtTM.Justification = FlxJustification.Center;
            // The trademark line is centred at 95% of the height. Its visibility is set per
            // selection by _positionate.
            m_txtTM.initAttributes("", Color.White, FlxG.width * 0.5f, (TextTMPercY * FlxG.height), TextScaleTM, 1.0f, 1.0f);

    // Dev name
            m_txtDevelName = new FlxText(0, 0, FlxG.width);
            m_txtDevelName.setFormat(null, TextGameDevByScale, ColorText, FlxJustification.Center, ColorText);
            m_txtDevelName.x = FlxG.width * TextGameDevByPercX - m_txtDevelName.width * 0.5f;
            m_txtDevelName.y = FlxG.height * TextGameDevByPercY - m_txtDevelName.height * 0.5f;

            m_txtPlateform = new FlxText(0, 0, FlxG.width);
            m_txtPlateform.setFormat(null, TextGameAvailableOnScale, ColorText, FlxJustification.Center, ColorText);
            m_txtPlateform.x = FlxG.width * TextGameAvailableOnPercX - m_txtPlateform.width * 0.5f;
            m_txtPlateform.y = FlxG.height * TextGameAvailableOnPercY - m_txtPlateform.height * 0.5f;

            add(m_txtGameName);
            add(m_txtTM);
            add(m_txtDevelName);
            add(m_txtPlateform);

        // Text data base
            TextDataBase texts = TextDataBase.Instance;

        // Positionate

            BtmScaleSelected = 1.0f;
            // This resets the shared static scales before the track check that may change them
            // again.
            BtmScaleNotSelected = 0.5f;
            
            if (m_bTracksSelection)
            {
                BtmScaleSelected = BtmScaleSelectedTrack;
                BtmScaleNotSelected = BtmScaleNotSelectedTrack;
                
                // Only the track screen and the regular or bonus screen start music here. The slot
                // picker leaves it as it is.
                MusicManager.Instance.playTracks(null, null, 1.0f, false);
                
                _templateChangeIconsTexts(texts.getText("TXT_RETURN"), texts.getText("TXT_PLAY"), texts.getText("TXT_BUY"));
                m_txtLevelName.text = TextDataBase.Instance.getText("TXT_TRACKS_ASK");
            }
            else if (m_bSlotSelection)
            {
                _templateChangeIconsTexts(texts.getText("TXT_QUIT"), texts.getText("TXT_SELECT"), texts.getText("TXT_ERASE"));
            }
            else
            {
                m_bTracksSelection = false;
                
                MusicManager.Instance.playTracks("menu01", null, 1.0f, false);

                _templateChangeIconsTexts(texts.getText("TXT_RETURN"), texts.getText("TXT_SELECT"), texts.getText("TXT_BUY"));
            }
            
            if (m_bTracksSelection)
            {
                // In track selection, every icon starts in its stopped animation until a track is
                // chosen.
                for (int i = 0; i < m_icons.Count; ++i)
                {
                    m_icons[i].play("stoped");
                }

                m_strDevelopedBy = texts.getText("TXT_COMPOSED_BY_ARTIST");
                m_strAvailableOn = texts.getText("TXT_TRACK_AVAILABLE_ON");
            }
            else if (m_bSlotSelection)
            {
                m_strDevelopedBy = texts.getText("TXT_PROGRESSION");
                m_strAvailableOn = "";
            }
            // online content is not translated
            else if (m_bBonusGroup && GameVars.GameMode() == GameMode.GameMode_OnlineContent)
            {
                // Online content uses single spaces instead of translated prefixes.
                m_strDevelopedBy = " ";
                m_strAvailableOn = " ";
            }
            else
            {
                m_strDevelopedBy = texts.getText("TXT_DEVELOPED_BY");
                m_strAvailableOn = texts.getText("TXT_AVAILABLE_ON");
            }
        
        // Pre-built btm strings (optim)
            m_strLocked       = texts.getText("TXT_LOCKED");
            m_strNeed         = texts.getText("TXT_NEED");
            m_strBtmToUnlock  = texts.getText("TXT_BTM_TO_UNLOCK");
            m_strStarToUnlock = texts.getText("TXT_STARS_TO_UNLOCK");
            m_strNotInTrial   = texts.getText("TXT_NOT_IN_TRIAL");
            m_strBonusLevelComplete = texts.getText("TXT_BONUS_COMPETE");
            
            // The layout must be placed before the triggers, because they read the selected
            // LevelInfo and assume the icons are positioned.
            _positionate(true);
            _triggerLockIconIfNecessary();
            _triggerParDoneIconIfNecessary();
            _triggerPerfectCircleIfNecessary();
        }

        /// <summary>
        /// This counts, over the main adventure group, the non-cinematic levels with a BTM found
        /// and those with par done. For example, 3 found and 2 at par gives 3 and 2. Null entries
        /// and a missing group count as nothing.
        /// </summary>
        protected void _countBTMandStar()
        {
            m_numBtmFound = 0;
            m_numStarFound = 0;
            LevelGroup mainWorldLevelGroup = LevelDataBase.Instance.getLevelGroup(precompiler.MACRO.MAIN_AVENTURE_NAME);

            if (mainWorldLevelGroup != null)
            {
                LevelInfo mainWorldLevelInfos = null;
                for (int iLevel = 0; iLevel < mainWorldLevelGroup.LevelInfos.Count; ++iLevel)
                {
                    mainWorldLevelInfos = mainWorldLevelGroup.LevelInfos[iLevel];
                    if (mainWorldLevelInfos != null)
                    {
                        // Cinematic entries are skipped for both counts.
                        if (!mainWorldLevelInfos.Cinematic)
                        {
                            if (mainWorldLevelInfos.BTMFound)
                            {
                                m_numBtmFound++;
                            }

                            if (mainWorldLevelInfos.ParDone)
                            {
                                m_numStarFound++;
                            }
                        }
                    }
                }
            }
        }
    

    #region Position

        /// <summary>
        /// This places every icon around the selected one and rewrites all texts for the selected
        /// entry. When _bReinitTextAlpha is false, the text alphas are left as they are, so texts
        /// faded out by _launchTween stay hidden until _tweeningDone fades them in.
        /// </summary>
        protected void _positionate(  bool _bReinitTextAlpha  )
        {
    // the big one
            FlxSprite icon = m_icons[m_selectedLevelId];
            
            float centerX = FlxG.width * BtmMainPercX;
            float centerY = FlxG.height * BtmMainPercY;
                        
            float x = centerX;
            float y = centerY;
            icon.x = x - icon.width * 0.5f;
            icon.y = y - icon.width * 0.5f;
            icon.scale = BtmScaleSelected;

            icon.visible = true;
            icon.alpha = 1.0f;

    // the left ones
    bool bBigLeft = true;
    // Each side loop counts the icons it has placed, and only the first BtmNumVisibleOnSide stay
    // visible. The first step is the big gap, and later steps are the small gap.
    int iVisibilitySaved = 0;
            x = centerX;
            y = centerY;
            // For example, with the selection at 5, icon 4 is centred at -290, icon 3 at -440 and
            // icon 2 at -590 from the centre. Icon 2 is the third one placed, so it is hidden.
            for (int iIcon = m_selectedLevelId - 1; iIcon >= 0; iIcon--)
            {
                icon = m_icons[iIcon];
                
                if (bBigLeft)
                {
                    bBigLeft = false;
                    x -= BtmDistanceBetweenBigAndLittle;
                }
                else
                {
                    x -= BtmDistanceBetweenLittles;
                }

                icon.x = x - icon.width * 0.5f;
                icon.y = y - icon.height * 0.5f;
                icon.scale = BtmScaleNotSelected;

                icon.visible = (iVisibilitySaved < BtmNumVisibleOnSide);

                icon.alpha = 1.0f;
                
                bBigLeft = false;

                ++iVisibilitySaved;
            }


    // the right ones
            bBigLeft = true;
            iVisibilitySaved = 0;
            x = centerX;
            y = centerY;
            // The right side mirrors the left one. With selection 5, icon 6 is at +290, icon 7 at
            // +440, and icon 8 onward are hidden.
            for (int iIcon = m_selectedLevelId + 1; iIcon < m_icons.Count; iIcon++)
            {
                icon = m_icons[iIcon];
                
                if (bBigLeft)
                {
                    bBigLeft = false;
                    x += BtmDistanceBetweenBigAndLittle;
                }
                else
                {
                    x += BtmDistanceBetweenLittles;
                }

                icon.x = x - icon.width * 0.5f;
                icon.y = y - icon.height * 0.5f;
                icon.scale = BtmScaleNotSelected;

                icon.visible = (iVisibilitySaved < BtmNumVisibleOnSide);

                icon.alpha = 1.0f;
                
                bBigLeft = false;
                
                ++iVisibilitySaved;
            }

        // If in track manager, update icons
            if (m_bTracksSelection)
            {
                // In track selection, a locked entry hides the game name behind "???" and blanks
                // the developer and platform lines.
                LevelInfo curLevelInfo = m_levelGroup.LevelInfos[m_selectedLevelId];
                BTMInfo curBtmInfo = curLevelInfo.BTM;
                
                bool bUnlock = curLevelInfo.Unlocked;
                if (Guide.IsTrialMode)
                {
                    m_txtGameName.text = bUnlock ? curBtmInfo.GameName : "???";
                    m_txtDevelName.text = bUnlock ? m_strDevelopedBy : "";
                    m_txtPlateform.text = bUnlock ? m_strAvailableOn : "";

                    // In trial mode, the name line always shows the not-in-trial text for tracks,
                    // even for unlocked ones.
                    m_txtLevelName.text = m_strNotInTrial;
                }
                else
                {
                    m_txtGameName.text = bUnlock ? curBtmInfo.GameName : "???";
                    m_txtDevelName.text = bUnlock ? m_strDevelopedBy : "";
                    m_txtPlateform.text = bUnlock ? m_strAvailableOn : "";
                }

                m_txtTM.visible = false;
            }
            else
            {
                LevelInfo curLevelInfo = m_levelGroup.LevelInfos[m_selectedLevelId];

                if (Guide.IsTrialMode)
                {
                    if ( m_bBonusGroup || m_bFeatureLevel)
                    {
                        m_txtLevelName.text = m_strNotInTrial;
                    }
                    else if (m_levelGroupId == "Main")
                    {
                        // In the trial, the Main group is browsable only up to index 10, which is
                        // eleven entries. _onSelectPressed uses the same cutoff.
                        if (m_selectedLevelId <= 10)
                        {
                            m_txtLevelName.text = curLevelInfo.Unlocked ? curLevelInfo.FriendlyName : m_strLocked;
                            m_txtLevelNumber.text = curLevelInfo.Number;
                        }
                        else
                        {
                            m_txtLevelName.text = m_strNotInTrial;
                        }
                    }
                    else if (m_bSlotSelection)
                    {
                        m_txtLevelName.text = curLevelInfo.Unlocked ? curLevelInfo.FriendlyName : m_strLocked;
                    }
                    
                    // The level number is shown for every trial group except tracks, including
                    // entries past the cutoff.
                    m_txtLevelNumber.text = curLevelInfo.Number;
                }
                else
                {
                    // A locked bonus entry shows how many items are still missing. A BTM
                    // requirement takes priority over a star requirement.
                    if ( m_bBonusGroup && !m_bFeatureLevel )
                    {
                        if (curLevelInfo.Unlocked)
                        {
                            m_txtLevelName.text = curLevelInfo.FriendlyName;
                        }
                        else
                        {
                            if (curLevelInfo.BtmNeededToUnlock > 0)
                            {
                                // For example, needing 10 BTMs with 7 found shows "3" followed by
                                // the BTM-to-unlock text.
                                m_txtLevelName.text = (curLevelInfo.BtmNeededToUnlock - m_numBtmFound) + " " + m_strBtmToUnlock;
                            }
                            else
                            {
                                m_txtLevelName.text = (curLevelInfo.StarNeededToUnlock - m_numStarFound) + " " + m_strStarToUnlock;
                            }
                        }
                    }
                    else
                    {
                        m_txtLevelName.text = curLevelInfo.Unlocked ? curLevelInfo.FriendlyName : m_strLocked;
                    }

                    m_txtLevelNumber.text = curLevelInfo.Number;
                }

                // BTM details are read only when the level's BTM was found. Otherwise curBtmInfo
                // stays null, and the text falls back to "???".
                bool bBTM = curLevelInfo.BTMFound;
                BTMInfo curBtmInfo = null;
                if (bBTM)
                {
                    curBtmInfo = curLevelInfo.BTM;
                }
                
                // Cinematic entries clear all three info lines and the trademark, whatever the
                // group.
                if ( curLevelInfo.Cinematic)
                {
                    m_txtGameName.text = "";
                    m_txtDevelName.text = "";
                    m_txtPlateform.text = "";
                    m_txtTM.visible = false;
                }
                else if (m_levelGroup.Flag == LevelGroup.eSpecialFlag.Bonuses)
                {
                    // For bonus levels, the game name line becomes a completion notice when the
                    // level is done.
                    m_txtGameName.text = curLevelInfo.Done ? m_strBonusLevelComplete : "";
                    m_txtDevelName.text = "";
                    m_txtPlateform.text = "";

                    if (GameVars.GameMode() == GameMode.GameMode_OnlineContent && curLevelInfo.Author != null)
                    {
                        m_txtDevelName.text = TextDataBase.Instance.getText("TXT_LEVEL_CREATED_BY") + curLevelInfo.Author;
                    }

                    m_txtTM.visible = false;
                }
                else if (m_bSlotSelection)
                {
                    // For slots, the game name line holds the progression label followed by that
                    // slot's completion string.
                    m_txtGameName.text = m_strDevelopedBy + LoginManager.Instance.getCompletionString(m_selectedLevelId);
                    m_txtTM.visible = false;
                }
                else if (m_bFeatureLevel)
                {
                    TextDataBase texts = TextDataBase.Instance;

                    // Feature levels show their credit lines only once done, and enlarge the first
                    // line to 3.5.
                    if (curLevelInfo.Done)
                    {
                        m_txtGameName.text = texts.getText("TXT_BASED_ON_CC");
                        m_txtGameName.scale = 3.5f;
                        m_txtDevelName.text = texts.getText("TXT_DEVELOPED_BY") + "Lexaloffle Games";
                        m_txtPlateform.text = texts.getText("TXT_AVAILABLE_ON") + "Win/Mac/Linux";
                    }
                    else
                    {
                        m_txtGameName.text = "";
                        m_txtDevelName.text = "";
                        m_txtPlateform.text = "";
                    }
                }
                else
                {
                    m_txtGameName.text = bBTM ? curBtmInfo.GameName : "???";
                    m_txtDevelName.text = bBTM ? m_strDevelopedBy + curBtmInfo.DevTeam : "";
                    m_txtPlateform.text = bBTM ? m_strAvailableOn + curBtmInfo.Platform : "";

                    // The trademark line is shown only when the BTM has a non-empty tmID. That id
                    // is itself looked up as a text key.
                    if (bBTM && curBtmInfo.tmID() != null && curBtmInfo.tmID().Length > 0)
                    {
                        m_txtTM.visible = true;
                        m_txtTM.changeText(TextDataBase.Instance.getText(curBtmInfo.tmID()));
                    }
                    else
                    {
                        m_txtTM.visible = false;
                    }
                }
            }

    // Reinit texts alpha
            if (_bReinitTextAlpha)
            {
                // After a skip or a reset, the texts become fully opaque at once instead of fading
                // in.
                m_txtGameName.alpha = 1.0f;
                m_txtDevelName.alpha = 1.0f;
                m_txtPlateform.alpha = 1.0f;
                m_txtTM.changeAlpha(1.0f);
            }
        }

    #endregion

    #region FLX OVERRIDE

        /// <summary>
        /// Use this function to create your game objects.
        /// Load graphics, generate levels, play intro music, etc.
        /// This function is called automatically once when the state switches.
        /// </summary>
        public override void create()
        {
            base.create();

            // _build runs after base.create, so the template's setup exists before this state adds
            // its own sprites.
            _build();

            if (m_bNeedFade)
            {
                // The fade starts after building, so everything is in place before it is revealed.
                FlxG.fade.start(Color.Black, m_timeFade, _fadeLevelEntranceComplete, true, false);
            }
        }


        public override void destroy()
        {
            base.destroy();
        }


        /// <summary>
        /// Each update handles, in order, a pending switch to the main menu, the one-frame wait,
        /// the circle rotation, the hold-speed timing, and finally navigation.
        /// </summary>
        public override void update()
        {
            base.update();

            // The switch is made here, on the frame after the slot change callback, and the rest
            // of update is skipped.
            if (m_bMainMenuStateNextFrame)
            {
                m_bMainMenuStateNextFrame = false;
                FlxG.state = new BELLERO.States.BTM.MenuMainState(false, false);
                return;
            }


            if (m_bWaitOneFrame)
            {
                m_bWaitOneFrame = false;
                return;
            }

            m_perfectCircle.angle += FlxG.elapsed * BtmPerfectCircleSpeed;

            // While a launch or slot change is pending, navigation is frozen, although the circle
            // keeps turning.
            if (!m_bLaunchingLevel)
            {
                _updateStickFlags();

                if (m_bLeftDown || m_bRightDown)
                {
                    m_timeElapsedTotal += FlxG.elapsed;

                    // Holding a direction shortens the tween step from 0.25 s down to 0.18 s over
                    // 1.25 s. Example: after 0.625 s held, Lerp gives 0.25 + (0.18 - 0.25) * 0.5 =
                    // 0.215 s. The amount is clamped, so past 1.25 s the step stays at
                    // 0.18.
                    m_maxTime = MathHelper.Lerp(m_maxTimeMax, m_maxTimeMin, MathHelper.Clamp(m_timeElapsedTotal / m_timeElapsedToUseMin, 0.0f, 1.0f));
                }
                else
                {
                    // Releasing both directions resets the hold timer, so the next press slides at
                    // the full 0.25 seconds again.
                    m_timeElapsedTotal = 0.0f;
                    m_maxTime = m_maxTimeMax;
                }


                // Only one input acts per frame, and the stick has priority over the shoulder
                // buttons. A held stick retriggers a slide as soon as the previous one ends.
                if (!m_bTweening)
                {
                    if (m_bLeftDown)
                    {
                        _selectNeighbourLevel(false);
                    }
                    else if (m_bRightDown)
                    {
                        _selectNeighbourLevel(true);
                    }
                    // right shoulder -> right
                    else if (InputManager.IsNewButtonPress(Buttons.RightShoulder))
                    {
                        _skipQuick(ShoulderStep);
                    }
                    // left shoulder -> left
                    else if (InputManager.IsNewButtonPress(Buttons.LeftShoulder))
                    {
                        _skipQuick(-ShoulderStep);
                    }
                }
            }
        }

    #endregion

        /// <summary>
        /// This jumps by _step entries without animating the carousel. It clamps to the list, snaps
        /// the layout and pops the new centre icon.
        /// </summary>
        protected void _skipQuick(int _step)
        {
            if (m_bSlotSelection)
            {
                m_bSlotSelectionEraseConfirm = false;
            }

            int oldSelectedLevelId = m_selectedLevelId;

    // move
            m_selectedLevelId += _step;
            // With 12 entries at index 9, +5 gives 14, which clamps to 11. At index 0, -5 gives
            // -5, which clamps to 0 and changes nothing.
            if (m_selectedLevelId < 0)
            {
                m_selectedLevelId = 0;
            }
            else if (m_selectedLevelId >= m_levelGroup.LevelInfos.Count)
            {
                m_selectedLevelId = m_levelGroup.LevelInfos.Count - 1;
            }

            if (oldSelectedLevelId != m_selectedLevelId)
            {
                // Pending tweens are cleared before the snap, so no leftover slide or fade
                // overwrites the new layout.
                m_tweenManager.Clear();
                _positionate(true);
                _triggerLockIconIfNecessary();
                _triggerParDoneIconIfNecessary();
                _triggerPerfectCircleIfNecessary();

                // The new centre starts at 0.8 and bounces up to the selected scale, using the
                // current m_maxTime.
                FlxSprite icon2 = m_icons[m_selectedLevelId];
                icon2.scale = 0.8f;
                m_tweenManager.ToScale(icon2, new Vector2(BtmScaleSelected), m_maxTime, BELLERO.Tween.EaseType.EASE_OUTBOUNCE);
            }
        }

        protected void _updateStickFlags()
        {
            m_bLeftDown  = (InputManager.IsButtonDown(Buttons.DPadLeft) || InputManager.IsButtonDown(Buttons.LeftThumbstickLeft));
            m_bRightDown = (InputManager.IsButtonDown(Buttons.DPadRight) || InputManager.IsButtonDown(Buttons.LeftThumbstickRight));
        }

    #region Flx FadeEvents

        /// <summary>
        /// This is the completion handler for the entrance fade started in create. It has nothing
        /// to do.
        /// </summary>
        protected void _fadeLevelEntranceComplete(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// This runs when the fade out from _onSelectPressed ends. It replaces the state with a
        /// cinematic replay or with gameplay for the selected entry.
        /// </summary>
        protected void _fadeLevelSelectComplete(object sender, EventArgs e)
        {
            LevelInfo curLevelInfo = m_levelGroup.LevelInfos[m_selectedLevelId];

            if (curLevelInfo.Cinematic)
            {
                // The following level's file is passed along so the replay knows what comes after
                // it. It is null when there is no next level.
                LevelInfo nextLevelInfo= m_levelGroup.getNextLevelInfoOrNil(curLevelInfo.TargetLevelFile, true);

                FlxG.state = new BELLERO.States.BTM.CinematicReplayState(curLevelInfo.TargetLevelFile, nextLevelInfo != null ? nextLevelInfo.TargetLevelFile : null, BELLERO.States.BTM.CinematicReplayState.eSpecialFlag.None, m_levelGroup);
                return;
            }
            
            FlxG.state = new PlayState(
                LauncherState.PlayOnStart, 
                LauncherState.AllowEdit,
                curLevelInfo.TargetLevelFile,
                m_levelGroup);
        }

    #endregion

        /// <summary>
        /// This moves the cursor one step in the given direction if that index exists. At either
        /// end, nothing happens.
        /// </summary>
        protected void _selectNeighbourLevel(bool _bNext)
        {
            if (!m_bTweening)
            {
                if (m_bSlotSelection)
                {
                    m_bSlotSelectionEraseConfirm = false;
                }

                int next = m_selectedLevelId + (_bNext ? 1 : -1);
                if ((next >= 0) && (next < m_icons.Count))
                {
                    // The tween must start before the cursor changes, because _launchTween reads
                    // m_selectedLevelId as the current centre.
                    _launchTween(m_selectedLevelId, _bNext);
                    m_selectedLevelId = next;
                    m_nextSelectedLevelId = next;
                }
            }
        }

        /// <summary>
        /// This is the third corner action. On the slot picker it erases a save after a second
        /// confirming press, and on every other group it opens the thanks map.
        /// </summary>
        override protected void _onThanks()
        {
            if (m_bSlotSelection)
            {
                if (!m_bSlotSelectionEraseConfirm)
                {
                    m_txtLevelName.text = TextDataBase.Instance.getText("TXT_CONFIRM");
                    m_bSlotSelectionEraseConfirm = true;
                }
                else
                {
                    // Erasing happens only when a storage mode exists. Otherwise the confirmed
                    // press does nothing, and the confirmation stays set.
                    if (SaveManager.Instance.isStorageModeExists())
                    {
                        FlxG.flash.start(Color.Red);

                        // If selectedLevel not equal to current, first change slot !
                        if (m_selectedLevelId != LoginManager.Instance.currentSlotId())
                        {
                            // Erasing another slot first makes it the current slot. Input is
                            // locked until _slotChangeForEraseComplete finishes the reset.
                            m_bLaunchingLevel = true;
                            LoginManager.Instance.changeSlot(m_selectedLevelId, _slotChangeForEraseComplete);
                        }
                        else
                        {
                            // The current slot is reset immediately, and completions are
                            // recomputed so the progression text shows the empty save.
                            SaveManager.Instance.resetGameData();
                            LoginManager.Instance.computeCompletions();
                            _positionate(true);
                        }
                    }
                }
            }
            else
            {
                _launchThanksMap();
            }
        }

        /// <summary>
        /// This finishes an erase of a slot other than the active one. Once the slot switch is
        /// done, it resets that slot, recolours so only the new current slot is yellow, and unlocks
        /// input.
        /// </summary>
        protected void _slotChangeForEraseComplete(object sender, object e)
        {
            SaveManager.Instance.resetGameData();
            LoginManager.Instance.computeCompletions();
            _positionate(true);

            for (int i=0; i<m_levelGroup.LevelInfos.Count; ++i)
            {
                LevelInfo levelInfo = m_levelGroup.LevelInfos[i];

                if (i == LoginManager.Instance.currentSlotId())
                {
                    levelInfo.changeColor(ColorU.YellowSub());
                    m_txtLevelName.text = levelInfo.FriendlyName; 
                }
                else
                {
                    levelInfo.changeColor(Color.White);
                }
            }

            m_bSlotSelectionEraseConfirm = false;
            m_bLaunchingLevel = false;
        }

        /// <summary>
        /// Return is ignored during a launch. Slot and feature groups, online content, and all
        /// other groups each lead back to a different menu.
        /// </summary>
        override protected void _onReturnPressed()
        {
            if (m_bLaunchingLevel)
            {
                return;
            }
        
            m_bLastEventProcessed = false;
            if (m_bSlotSelection || m_bFeatureLevel)
            {
                FlxG.state = new BELLERO.States.BTM.MenuMainState(false, true);
            }
            else if (GameVars.GameMode() == GameMode.GameMode_OnlineContent)
            {
                FlxG.state = new BELLERO.States.BTM.MenuMainState(false, false);
            }
            else
            {
                FlxG.state = new BELLERO.States.BTM.MenuChapterSelectionState();
            }
        }

        /// <summary>
        /// This selects the centred entry. A track starts its music in place, a slot switches the
        /// save, and any other entry fades out to gameplay.
        /// </summary>
        override protected void _onSelectPressed()
        {
            if (!m_bLaunchingLevel)
            {
                // The trial blocks tracks, bonuses, features, and any entry past index 10,
                // matching what _positionate labels as not in trial.
                if (Guide.IsTrialMode)
                {
                    if (m_bTracksSelection)
                    {
                        return;
                    }
                    else if (m_bBonusGroup)
                    {
                        return;
                    }
                    else if (m_bFeatureLevel)
                    {
                        return;
                    }
                    else if (m_selectedLevelId > 10)
                    {
                        return;
                    }
                }

                LevelInfo curLevelInfo = m_levelGroup.LevelInfos[m_selectedLevelId];

                // Locked entries are ignored, whatever their kind.
                if (!curLevelInfo.Unlocked)
                {
                    return;
                }

                if (curLevelInfo != null && curLevelInfo.TrackPlayer)
                {
                    if (curLevelInfo.Unlocked || GameVars.CheatCanSelectLockedContent)
                    {
                        // If unlocked, simulate a find
                        curLevelInfo.Done = true;

                        // Recording the playing entry lets _triggerPerfectCircleIfNecessary circle
                        // it whenever it is centred.
                        m_selectedLevelIdValidated = m_selectedLevelId;

                        // A track entry's TargetLevelFile holds two names separated by '|', and
                        // element 1 is read, so the separator must be present. For example, "a|b"
                        // plays a and b, and "a|" plays a with null.
                        var vartracks = curLevelInfo.TargetLevelFile.Split('|');
                        MusicManager.Instance.playTracks(vartracks[0].Length > 0 ? vartracks[0] : null, vartracks[1].Length > 0 ? vartracks[1] : null, 1.0f, false);

                        // Only the playing icon runs its play animation, and every other icon is
                        // set to stopped.
                        for (int i = 0; i < m_icons.Count; ++i)
                        {
                            if (i == m_selectedLevelId)
                            {
                                m_icons[i].play("play");
                            }
                            else
                            {
                                m_icons[i].play("stoped");
                            }
                        }

                        _triggerPerfectCircleIfNecessary();
                        _triggerLockIconIfNecessary();
                        _triggerParDoneIconIfNecessary();

                        m_txtLevelName.text = TextDataBase.Instance.getText("TXT_TRACKS_PLAYING") + curLevelInfo.BTM.GameName;
                    }
                }
                else
                {
                    // The white flash marks the slot switch. _slotChangeComplete then requests the
                    // main menu for the next update.
                    if (m_bSlotSelection)
                    {
                        FlxG.flash.start(Color.White);
                        m_bLaunchingLevel = true;
                        LoginManager.Instance.changeSlot(m_selectedLevelId, _slotChangeComplete);
                    }
                    else
                    {
                        // Input is locked before the fade so no second press restarts it.
                        // _fadeLevelSelectComplete swaps the state when the fade ends.
                        m_bLaunchingLevel = true;
                        FlxG.fade.start(Color.Black, m_timeFade, _fadeLevelSelectComplete, true, true);
                    }
                }
            }
        }

        /// <summary>
        /// This only sets a flag, so the state change happens in update instead of inside the
        /// LoginManager callback.
        /// </summary>
        protected void _slotChangeComplete(object sender, object e)
        {
            m_bMainMenuStateNextFrame = true;
        }

        // triggered when a level is selected to alignate icons horizontaly on arrival icon
        protected void _launchTween(int _curCenterBlocId, bool _bNext)
        {
            // This animates one carousel step from the current centre. Texts and indicators fade
            // out, the old centre shrinks aside, the neighbour grows into the centre, and nearby
            // icons shift by one small gap.
            Vector2 pos = Vector2.Zero;
            Vector2 scale = Vector2.Zero;
            m_bTweening = true;
            // The direction is -1 when moving to the next entry, so icons slide left, and +1 when
            // moving back.
            float direction = _bNext ? -1.0f : 1.0f;

            // This is the index that becomes the centre. The two loops below recognise it by
            // comparing against each icon index.
            int centerBlocIdAfterTween = m_selectedLevelId + (_bNext ? 1 : -1);
            
            m_tweenManager.ToAlpha(m_txtGameName, 0.0f, m_maxTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);
            m_tweenManager.ToAlpha(m_txtDevelName, 0.0f, m_maxTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);
            m_tweenManager.ToAlpha(m_txtPlateform, 0.0f, m_maxTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);

            if (GameVars.GameMode() == GameMode.GameMode_Main)
            {
                m_tweenManager.ToAlpha(m_txtTM, 0.0f, m_maxTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);
            }

            {
                // Indicators are faded only if they are showing, which avoids starting tweens on
                // invisible sprites.
                if (m_perfectCircle.alpha > 0.0f)
                {
                    m_tweenManager.ToAlpha(m_perfectCircle, 0.0f, m_maxTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);
                }
            }
            {
                if (m_lockedIcon.alpha > 0.0f)
                {
                    m_tweenManager.ToAlpha(m_lockedIcon, 0.0f, m_maxTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);
                }
            }
            if (m_parDoneIcon != null)
            {
                if (m_parDoneIcon.alpha > 0.0f)
                {
                    // The par star's looping pulse is removed first, because otherwise it would
                    // keep overriding the scale while the star fades.
                    m_tweenManager.RemoveTweenableLooped(m_parDoneIcon);
                    m_tweenManager.ToAlpha(m_parDoneIcon, 0.0f, m_maxTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);
                }
            }

            FlxSprite icon;

            //
            // Tween the next center level
            //
            icon = m_icons[m_selectedLevelId];

            // The old centre moves by the big gap. Targets are built as centre points (x plus half
            // the width). Only this tween carries _tweeningDone, so its end releases m_bTweening.
            pos = new Vector2((icon.x + icon.width * 0.5f + BtmDistanceBetweenBigAndLittle * direction), (icon.y + icon.height * 0.5f));
            m_tweenManager.ToPosition(icon, pos, m_maxTime, BELLERO.Tween.EaseType.EASE_INOUTSIN, 0.0f, _tweeningDone);

            scale = new Vector2(BtmScaleNotSelected, BtmScaleNotSelected);
            m_tweenManager.ToScale(icon, scale, m_maxTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);

            //
            // Tween the following
            //
            int iIconTop = 0;
            // iIconTop counts steps away from the old centre on the right, so 0 is the immediate
            // neighbour. When moving next, that neighbour becomes the new centre instead of
            // shifting.
            for (int iIcon = m_selectedLevelId + 1; iIcon < m_icons.Count; iIcon++)
            {
                icon = m_icons[iIcon];

                if (centerBlocIdAfterTween == iIcon)
                {
                    // first one down is the now center one

                    pos = new Vector2(FlxG.width * BtmMainPercX, FlxG.height * BtmMainPercY);
                    m_tweenManager.ToPosition(icon, pos, m_maxTime, BELLERO.Tween.EaseType.EASE_INOUTSIN, 0.0f, null);

                    scale = new Vector2(BtmScaleSelected, BtmScaleSelected);
                    m_tweenManager.ToScale(icon, scale, m_maxTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);
                }
                else
                {
                    // Only icons up to the visible window plus one are shifted. _positionate in
                    // _tweeningDone snaps all the others into place.
                    if (iIconTop <= BtmNumVisibleOnSide)
                    {
                        // next to the right are translated on the right
                        pos = new Vector2((icon.x + icon.width * 0.5f + BtmDistanceBetweenLittles * direction), (icon.y + icon.height * 0.5f));
                        m_tweenManager.ToPosition(icon, pos, m_maxTime, BELLERO.Tween.EaseType.EASE_INOUTSIN, 0.0f, null);
                    }

                    // fade out sprite in if _bNext and fade in sprite out otherwise
                    if (_bNext)
                    {
                        // For example, moving next with the icons at +290, +440 and +590: the one
                        // at +590, which was hidden, moves to +440 and fades in from 0.
                        if (iIconTop == BtmNumVisibleOnSide)
                        {
                            icon.alpha = 0.0f;
                            icon.visible = true;
                            m_tweenManager.ToAlpha(icon, 1.0f, m_maxTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);
                        }
                    }
                    else
                    {
                        // When moving back, the second right icon moves from +440 to +590, leaving
                        // the window, so it fades out.
                        if (iIconTop == (BtmNumVisibleOnSide - 1))
                        {
                            icon.alpha = 1.0f;
                            icon.visible = true;
                            m_tweenManager.ToAlpha(icon, 0.0f, m_maxTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);
                        }
                    }
                }
                
                ++iIconTop;
            }

        // inverse
            iIconTop = 0;
            // The left side mirrors the right one. When moving next, its second icon leaves the
            // window and fades out. When moving back, its third icon enters the window and fades
            // in.
            for (int iIcon = m_selectedLevelId - 1; iIcon >= 0; iIcon--)
            {
                icon = m_icons[iIcon];

                if (centerBlocIdAfterTween == iIcon)
                {
                    // first one down is the now center one

                    pos = new Vector2(FlxG.width * BtmMainPercX, FlxG.height * BtmMainPercY);
                    m_tweenManager.ToPosition(icon, pos, m_maxTime, BELLERO.Tween.EaseType.EASE_INOUTSIN, 0.0f, null);

                    scale = new Vector2(BtmScaleSelected, BtmScaleSelected);
                    m_tweenManager.ToScale(icon, scale, m_maxTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);
                }
                else
                {
                    if (iIconTop <= BtmNumVisibleOnSide)
                    {
                        pos = new Vector2((icon.x + icon.width * 0.5f + BtmDistanceBetweenLittles * direction), (icon.y + icon.height * 0.5f));
                        m_tweenManager.ToPosition(icon, pos, m_maxTime, BELLERO.Tween.EaseType.EASE_INOUTSIN, 0.0f, null);
                    }
                    
                    // fade out sprite in if _bNext and fade in sprite out otherwise
                    if (_bNext)
                    {
                        if (iIconTop == (BtmNumVisibleOnSide - 1))
                        {
                            icon.alpha = 1.0f;
                            icon.visible = true;
                            m_tweenManager.ToAlpha(icon, 0.0f, m_maxTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);
                        }
                    }
                    else
                    {
                        if (iIconTop == BtmNumVisibleOnSide)
                        {
                            icon.alpha = 0.0f;
                            icon.visible = true;
                            m_tweenManager.ToAlpha(icon, 1.0f, m_maxTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);
                        }
                    }
                }
                
                ++iIconTop;
            }
        }


        /// <summary>
        /// This is called when the centre icon's slide ends. It releases the tween lock and snaps
        /// the full layout without touching the text alpha.
        /// </summary>
        protected void _tweeningDone(object _sender, EventArgs _e)
        {
            m_bTweening = false;

            _positionate(false);

            _updateStickFlags();
            // If a direction is still held and there is room to move, the texts and indicators
            // stay hidden, because update will start the next slide immediately. At either end, or
            // on release, they reappear.
            if ( (!m_bLeftDown && !m_bRightDown) || (m_selectedLevelId == 0 || m_selectedLevelId == m_icons.Count -1) )
            {
                _triggerPerfectCircleIfNecessary();
                _triggerLockIconIfNecessary();
                _triggerParDoneIconIfNecessary();
                m_tweenManager.ToAlpha(m_txtGameName, 1.0f, TextReappearTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);
                m_tweenManager.ToAlpha(m_txtDevelName, 1.0f, TextReappearTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);
                m_tweenManager.ToAlpha(m_txtPlateform, 1.0f, TextReappearTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);

                if (GameVars.GameMode() == GameMode.GameMode_Main)
                {
                    m_tweenManager.ToAlpha(m_txtTM, 1.0f, TextReappearTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);
                }
            }
        }

        /// <summary>
        /// This shows the lock over the selected entry when it is locked, and hides it otherwise.
        /// Any running lock tween is cancelled when hiding.
        /// </summary>
        protected void _triggerLockIconIfNecessary()
        {
            bool bLockVisible = false;

            LevelInfo curLevelInfo = m_levelGroup.LevelInfos[m_selectedLevelId];
            if (!curLevelInfo.Unlocked)
            {
                bLockVisible = true;
            }

            if (bLockVisible)
            {
                // The lock restarts from its pop-in values every time, so each selection replays
                // the appearance.
                m_lockedIcon.scale = BtmLockedScaleBeginAppear;
                m_lockedIcon.alpha = 0.0f;
                m_tweenManager.ToAlpha(m_lockedIcon, BtmLockedMaxAlpha, TextReappearTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);
                m_tweenManager.ToScale(m_lockedIcon, new Vector2(BtmLockedScaleRegular), TextReappearTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);
            }
            else
            {
                m_tweenManager.RemoveTweenable(m_lockedIcon);
                m_lockedIcon.alpha = 0.0f;
            }
        }

        /// <summary>
        /// This shows the par star for an unlocked, non-cinematic entry whose par is done. The star
        /// pops in, then pulses.
        /// </summary>
        protected void _triggerParDoneIconIfNecessary()
        {
            if (m_parDoneIcon != null)
            {
                bool bParDoneIconVisible = false;

                LevelInfo curLevelInfo = m_levelGroup.LevelInfos[m_selectedLevelId];
                if (curLevelInfo.Unlocked && curLevelInfo.ParDone && !curLevelInfo.Cinematic)
                {
                    bParDoneIconVisible = true;
                }

                if (bParDoneIconVisible)
                {
                    m_parDoneIcon.scale = BtmParDoneScaleBeginAppear;
                    m_parDoneIcon.alpha = 0.0f;
                    
                    m_parDoneIcon.angle = 0.0f;

                    // The star is tinted green when ParBestValue is above ParToReachValue, and
                    // white otherwise, including when the two are equal.
                    if (curLevelInfo.ParBestValue > curLevelInfo.ParToReachValue)
                    {
                        m_parDoneIcon.color = new Color(0.0f, 1.0f, 0.0f);
                    }
                    else
                    {
                        m_parDoneIcon.color = new Color(1.0f, 1.0f, 1.0f);
                    }
                    
                    m_tweenManager.ToAlpha(m_parDoneIcon, BtmParDoneMaxAlpha, TextReappearTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);
                    m_tweenManager.ToScale(m_parDoneIcon, new Vector2(BtmParDoneScaleRegular), TextReappearTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);
                    // The looping pulse goes between 0.30 and 0.33 over 1 second (0.25 times 4) in
                    // PingPong. _launchTween removes it before the next slide.
                    m_tweenManager.ToScale(m_parDoneIcon, new Vector2(BtmParDoneScaleRegular * 1.1f), TextReappearTime * 4.0f, BELLERO.Tween.EaseType.EASE_INOUTSIN, TextReappearTime, BELLERO.Tween.LoopType.PingPong);
                }
                else
                {
                    m_tweenManager.RemoveTweenable(m_parDoneIcon);
                    m_parDoneIcon.alpha = 0.0f;
                }
            }
        }

        
        /// <summary>
        /// This decides whether the selected entry earns the rotating circle. The circle never
        /// appears on the slot picker, because that case returns before any change.
        /// </summary>
        protected void _triggerPerfectCircleIfNecessary()
        {
            if (m_bSlotSelection)
            { 
                return;
            }

            bool bVisible = false;
            // Regular and feature groups circle a non-cinematic entry whose BTM was found, and
            // bonus groups circle a done entry.
            if (!m_bTracksSelection)
            {
                LevelInfo curLevelInfo = m_levelGroup.LevelInfos[m_selectedLevelId];
                if (m_levelGroup.Flag == LevelGroup.eSpecialFlag.Bonuses)
                {
                    if( curLevelInfo.Done)
                    {
                        bVisible = true;
                    }
                }
                else
                {
                    if (curLevelInfo.BTMFound && !curLevelInfo.Cinematic )
                    {
                        bVisible = true;
                    }
                }
            }
            else
            {
                // In track selection, only the entry started by _onSelectPressed is circled. At
                // -1, nothing matches.
                if (m_selectedLevelId == m_selectedLevelIdValidated)
                {
                    bVisible = true;
                }
            }

            if (bVisible)
            {
                m_perfectCircle.alpha = 0.0f;
                m_tweenManager.ToAlpha(m_perfectCircle, BtmPerfectCircleMaxAlpha, TextReappearTime, BELLERO.Tween.EaseType.EASE_INOUTSIN);
            }
            else
            {
                m_tweenManager.RemoveTweenable(m_perfectCircle);
                m_perfectCircle.alpha = 0.0f;
            }
        }

    }
}
