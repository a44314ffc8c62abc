/*
 * Drives the in-level heads-up display: a centred bar of collected-material icons with have/need
 * counters, a tetromino counter, controller button panels whose look depends on the player mode,
 * and the end-of-level PAR star and BTM reveal sequences. The constructor builds every sprite into
 * one shared FlxGroup layer, and only in playable levels. During play, sync recomputes counters,
 * re-lays the bar and reapplies the current mode's button states, while update animates the panels
 * and polls input on the result screens. At level end enterNewMode starts the PAR result; its star
 * animation enables a key wait, and the key press in update calls _parDone, which switches to the
 * BTM reveal. Callers read DisplayResultBTMDone to learn that the reveal was dismissed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.flixel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BELLERO.Behaviours.BTM;
using BELLERO.Util;

namespace BELLERO.BTM
{
    /// <summary>
    /// Owns every HUD sprite and text it creates. All of them live in the layer passed to the
    /// constructor, so the order in which they are added to that layer decides what draws over
    /// what.
    /// </summary>
    public class CollectedMaterialHud
	{		
		#region MemberData
		
		/// <summary>
		/// Y button glyph drawn over the corner of the m_hudY panel. Each *_Alone sprite below
		/// pairs with its panel the same way and is shown or tinted together with it.
		/// </summary>
		protected FlxSprite  m_hud_Y_Alone;
		protected FlxText m_hud_Y_AloneKeyText;
		/// <summary>
		/// Static offsets added after the glyph is centred on its panel's bottom-right corner;
		/// _buildIcons does the arithmetic.
		/// </summary>
		protected static float m_hud_Y_Alone_offsetx = -33;
		protected static float m_hud_Y_Alone_offsety = -28;
		
		protected FlxSprite m_hud_LT_Alone;
		protected FlxText m_hud_LT_AloneKeyText;
		protected static float m_hud_LT_Alone_offsetx = -37;
		protected static float m_hud_LT_Alone_offsety = -28;
		
		protected FlxSprite m_hud_X_Alone;
		protected FlxText m_hud_X_AloneKeyText;
		protected static float m_hud_X_Alone_offsetx = -36;
		protected static float m_hud_X_Alone_offsety = -28;
		
		protected FlxSprite m_hud_A_Alone;
		protected FlxText m_hud_A_AloneKeyText;
		protected static float m_hud_A_Alone_offsetx = -33;
		protected static float m_hud_A_Alone_offsety = -28;
		
		protected FlxSprite m_hud_B_Alone;
		protected FlxText m_hud_B_AloneKeyText;
		protected static float m_hud_B_Alone_offsetx = -33;
		protected static float m_hud_B_Alone_offsety = -28;

        /// <summary>
        /// Per-button key colours passed to _setColor when the action is available; the unavailable
        /// case passes m_unvailableColor instead.
        /// </summary>
        protected Color m_hud_Y_AloneKeyTextColor = new Color(255, 210,   0);
        protected Color m_hud_LT_AloneKeyTextColor = new Color(191, 191, 191);
        protected Color m_hud_X_AloneKeyTextColor = new Color( 34, 159, 255 );
        protected Color m_hud_A_AloneKeyTextColor = new Color( 30, 255, 51 );
        protected Color m_hud_B_AloneKeyTextColor = new Color( 255, 53, 13 );

        /// <summary>
        /// Cleared when the PAR result sequence fades the small HUD star out, so the stock
        /// decreases that sequence performs no longer recolour or bounce the star.
        /// </summary>
        protected bool m_bCanRefreshHudPar = true;
		
		/// <summary>
		/// 0.2 serves both as the low end of the pulsing alpha on the press-any-key texts and as
		/// the vertical screen fraction where the title texts sit.
		/// </summary>
		protected const float HudAlpha = 0.2f;
        
        /// <summary>
        /// Set only by enterNewMode for the two result modes; it keeps a repeated result mode from
        /// rebuilding its tweens and tells update which key wait to poll.
        /// </summary>
        protected eHudState m_hudState;
		public enum eHudState
		{
			eHudState_InGame,		
			eHudState_DisplayingResultsPAR,			
			eHudState_DisplayingResultsBTM,					
		    eHudState_ResultsDisplayed,
		}
		
		protected eDisplayingResultState m_resultState;
		public enum eDisplayingResultState
		{
			eDisplayingResultState_Begin,
			eDisplayingResultState_MoveBTMChest,
			eDisplayingResultState_OpenBTMChest,
			eDisplayingResultState_ShowBTM,
			eDisplayingResultState_ShowText,
			eDisplayingResultState_End,
		}
		
		/// <summary>
		/// Down puts the material bar on the bottom edge rotated 180 degrees; Top puts it at y 0
		/// unrotated. Only _orderIcons reads it.
		/// </summary>
		private eDocking m_docking = eDocking.eDocking_Down;
        private enum eDocking { eDocking_Down, eDocking_Top }
		
		// material hud
        protected FlxSprite m_hudY;
        /// <summary>
        /// One panel sprite serves both the LT prompt in move and camera modes and the X prompt in
        /// bloc mode; _hudX_LT switches its animation.
        /// </summary>
        protected FlxSprite m_hudX_LT;
        protected FlxSprite m_hudA;
        protected FlxSprite m_hudB;
        protected FlxSprite m_hudTetromino;
        protected FlxText   m_hudTetrominoText;
        protected float TextShadowOffset = 2.0f;
        protected Color ColorTetrominoCounterRegularText = new Color(220, 220, 220);        
        protected Color ColorRegularText = new Color(254, 211, 8);
        protected Color ColorGreenText   = new Color(30,255,52);
        protected Color ColorRedText     = new Color(254,31,49);
        protected Color ColorLBRBText = new Color(197, 135, 244);
        
        protected FlxSprite m_hudChestBTM;
        protected FlxGroup m_hudParGroup;
        protected FlxSprite m_hudStarPAR;
        protected FlxSprite m_hudStarPARBackground;
        protected FlxSprite m_hudStarPARForeground;
        protected FlxText m_txtHudStarPAR_currentBlocNum;
        /// <summary>
        /// Last count shown on the small star, capped at 99; _refreshHudPar compares against it to
        /// detect changes and threshold crossings.
        /// </summary>
        protected int m_parCurValue;
        /// <summary>
        /// Threshold the small star compares against: the saved best when PAR was already done,
        /// otherwise the target, capped at 99.
        /// </summary>
        protected int m_parBestValue;
        /// <summary>
        /// Default target, replaced by the level database value or by initializeCustomPar.
        /// </summary>
        protected int m_parTargetValue = 99;
        protected bool m_parAlreadyDone = false;

        /// <summary>
        /// Fraction of the big result star revealed so far; grows by m_scalePARstep (1 / PAR) per
        /// consumed collectable and is clamped to 1 once past PAR.
        /// </summary>
        protected float m_scalePAR;
        protected float m_scalePARstep;
        
        /// <summary>
        /// m_numShake is the total number of reveal steps, m_numShakeLeft counts down once per
        /// step, and m_numShakePar is the step count at which PAR is reached.
        /// </summary>
        protected int m_numShakeLeft;
        protected int m_numShakePar;

        /// <summary>
        /// Duration of the next reveal step tween, recomputed in _scaleStepDone.
        /// </summary>
        protected float m_timeShake;
        
        /// <summary>
        /// True when more collectables are left than PAR requires; turns the result star green and
        /// unlocks the green star achievement.
        /// </summary>
        protected bool m_bGreenStar;

        protected int m_numShake;

		protected static float ShowResultChestPosPercX = 0.5f;
		protected static float ShowResultChestPosPercY = 0.5f;
        /// <summary>
        /// Chest centre as instanced and the screen centre, computed in _buildShowResultsStuff.
        /// </summary>
        protected Vector2 m_chestPositionMoveBegin = Vector2.Zero;
        protected Vector2 m_chestPositionMoveEnd = Vector2.Zero;
        /// <summary>
        /// False unless changed, which selects the fade-and-pop star path; when true the big star
        /// instead grows step by step from scale 0.
        /// </summary>
        protected bool m_bUseScaleAnim = false;
        protected bool m_bWaitForKeyPAR = false;
        /// <summary>
        /// Step durations slide from m_scaleTimeBeg down to m_scaleTimeEnd as steps run out and
        /// drop to m_scaleTimeOverPar once PAR is passed.
        /// </summary>
        protected float m_scaleTimeBeg = 0.2f;
        protected float m_scaleTimeEnd = 0.14f;
        protected float m_scaleTimeOverPar = 0.05f;
        /// <summary>
        /// The big star's alpha runs from m_colorGrayBeg with nothing revealed to m_colorGrayEnd
        /// fully revealed, stored in m_colorGrayLerp.
        /// </summary>
        protected float m_colorGrayBeg = 0.19f;
        protected float m_colorGrayLerp = 0.1f;
        protected float m_colorGrayEnd = 1.0f;

		// show result hud
		protected FlxSprite m_hudBackgroundPAR;

        /// <summary>
        /// Black full-screen cover faded in by _parDone before the BTM reveal; it is added to the
        /// layer after the PAR texts so it hides them and the big star.
        /// </summary>
        protected FlxSprite m_hudForegroundPAR;
        
        /// <summary>
        /// Black full-screen backdrop for the BTM reveal, drawn below the circle, chest, item and
        /// texts that are added after it.
        /// </summary>
        protected FlxSprite m_hudBackgroundBTM;
        protected FlxSprite m_hudBTM;
        protected FlxText m_txtCongratz;
        protected FlxText m_txtInfo;
        protected FlxText m_txtPress;
        /// <summary>
        /// Optional extra line of text under the revealed item, centred at 95 % of the screen
        /// height.
        /// </summary>
        protected MultipleLinesText m_txtTM;

        protected MultipleLinesText m_txtCongratzPAR;
        protected FlxText m_txtPressPAR;
        
        
        /// <summary>
        /// Rotating glow that grows behind the revealed item.
        /// </summary>
        protected FlxSprite m_perfectCircle;
        protected FlxSprite m_frame;

        /// <summary>
        /// Read from level info at construction: true when the BTM was found in an earlier play, in
        /// which case no reveal runs and the item icon shows in the corner instead of the chest.
        /// </summary>
        protected bool m_bBTM_alreadyFound = false;

		// coord
        protected int m_firstMatId;
        /// <summary>
        /// m_firstMatId, m_lastMatId and m_numMat are copied from Actor's collectable range;
        /// m_numMat sizes every per-material array.
        /// </summary>
        protected int m_lastMatId;
        protected int m_numMat;
        /// <summary>
        /// Number of materials with a non-zero amount or need; recomputed by
        /// _updateNumMatVisibleCount and used by _orderIcons to centre the bar.
        /// </summary>
        protected int m_numMatVisible;

		// result showing
		protected bool m_bWaitForKeyDisplayBTMDone = false;
		/// <summary>
		/// Set by update on a key press once m_bWaitForKeyDisplayBTMDone allows it, or immediately
		/// when no reveal is needed.
		/// </summary>
		protected bool m_bDisplayResultBTMDone = false;
		public bool DisplayResultBTMDone { get { return m_bDisplayResultBTMDone; } }
		
		protected bool m_bWaitForKeyDisplayPARDone = false;
		protected bool m_bDisplayResultPARDone = false;
		public bool DisplayResultPARDone { get { return m_bDisplayResultBTMDone; } }

		// Actors
		protected Actor[] m_iconMat;

		// flxsprites
		protected FlxSprite[] m_backgroundBlocbar;
		
		// text counter
		protected FlxText[] m_txtCounter;
		/// <summary>
		/// Last value written into each have counter; _updateDigits only replaces a text when the
		/// number differs from this cache.
		/// </summary>
		protected int[] m_valueTxtCounter;

		protected FlxText[] m_txtCounterNeeded;
		/// <summary>
		/// Same cache for the need counters.
		/// </summary>
		protected int[] m_valueTxtCounterNeeded;

        protected FlxText m_txt_LB;
        protected FlxText m_txt_RB;
        
        /// <summary>
        /// Tetromino counter offsets: the text sits near the icon's bottom-right corner, the icon
        /// 32 px below the bar's top edge.
        /// </summary>
        protected const float msTetrominosTextOffsetX = -12;
        protected const float msTetrominosTextOffsetY = -22;        
        protected const float msTetrominosIconOffsetX = -5;
        protected const float msTetrominosIconOffsetY = 32;

        // FlxGroup containing all stuffs
        protected FlxGroup m_layer;
        
		// Player Behaviour
        protected PlayerBehaviour m_contoller;
        
        protected float m_widthPercentage = 0.5f;
        protected float m_bottomMarginPercentage = 0.005f;

		protected bool m_bVisible;

        /// <summary>
        /// Camera-mode arrows, in order top, bottom, left, right; each is rotated to point
        /// outwards.
        /// </summary>
        protected FlxSprite[] m_arrows = new FlxSprite[4];

        /// <summary>
        /// Black tint for panels whose action is not currently possible.
        /// </summary>
        protected Color m_unvailableColor = Color.Black;

        /// <summary>
        /// Scale of the small HUD star; the text offset fractions below are applied to its
        /// displayed half-size.
        /// </summary>
        protected float HudStarPARscale = 0.22f;
        protected float HudStarPARTextTopOffsetPercX = 0.9f;
        protected float HudStarPARTextTopOffsetPercY = -0.5f;
        protected float HudStarPARTextBotOffsetPercX = 0.9f;
        protected float HudStarPARTextBotOffsetPercY = 0.4f;

        /// <summary>
        /// Each set achievement unlocks when the level's BTM id is in the set and the level group
        /// reports every id of the set done.
        /// </summary>
        protected static List<string> ACH_FrenchConnexionBTM = new List<string> { "pixel", "oneeye", "rayman" };
        protected static List<string> ACH_B_T_M = new List<string> { "boulderdash", "tetris", "minecraft" };
		#endregion

		#region Interface
		/// <summary>
		/// Builds nothing in non-playable levels; sync, update, updateHudDependingState and
		/// enterNewMode check PlayableMode and return before touching the unbuilt fields.
		/// </summary>
		public CollectedMaterialHud(PlayerBehaviour _contoller, FlxGroup _layer)
		{
			m_contoller = _contoller;
            if (m_contoller.Level.PlayableMode)
            {
                // exact coords for partial gold id's
                m_firstMatId = Actor.FirstCollectableMatIdHACK;
                m_lastMatId = Actor.LastCollectableMatIdHACK;
                // The order below matters: m_numMat sizes the arrays built next, _orderIcons reads
                // the bars, texts and tetromino sprite built before it, and the final enterNewMode
                // reaches the chest sprites made in _buildShowResultsStuff.
                m_numMat = Actor.NumCollectableMat;

                // Must be set before any _build call, since each of them adds its sprites to this
                // layer.
                m_layer = _layer;

                // build background blocbar
                _buildBackgrounds();

                // build icons
                _buildIcons();

                // build texts
                _buildTexts();

                // adjust
                _updateNumMatVisibleCount();

                // build show result
                _buildShowResultsStuff();

                // order icon
                _orderIcons();

                _buildCursor();

                // hide hud
                hide();

                // Starts in move mode, which hides the A and B panels and reapplies the bar's
                // visibility after hide().
                enterNewMode(PlayerBehaviour.ePlayerMode.ePlayerMode_Move);
            }
		}

        /// <summary>
        /// Builds the chest, the BTM item sprite, the optional small PAR star and every reveal text
        /// and overlay, then adds them to the layer in draw order.
        /// </summary>
        protected void _buildShowResultsStuff()
        {
            // TREASURE CHEST & BTM
            m_hudChestBTM = m_contoller.Level.instanciateSprite("chestBTMBlocSprite");
            m_hudChestBTM.play("idle");
            m_hudChestBTM.scrollFactor = Vector2.Zero;
            m_hudChestBTM.visible = false;
            // Begin point is the chest's scaled centre as instanced, before it is docked to the
            // bottom-left corner further down; the end point is the screen centre.
            m_chestPositionMoveBegin.X = m_hudChestBTM.x + m_hudChestBTM.width * m_hudChestBTM.scale * 0.5f;            
            m_chestPositionMoveBegin.Y = m_hudChestBTM.y + m_hudChestBTM.height * m_hudChestBTM.scale * 0.5f;
            m_chestPositionMoveEnd.X = FlxG.width * 0.5f;            
            m_chestPositionMoveEnd.Y = FlxG.height * 0.5f;
            
            BELLERO.Managers.BTM.LevelInfo levelinfo = BELLERO.Managers.BTM.LevelDataBase.Instance.getLevelInfo(m_contoller.Level);
            // Without level info the item sprite is a second chest sprite, so m_hudBTM is never
            // left null for the code below.
            if (levelinfo != null)
            {
                // The found flag is captured once here; later visibility checks compare the live
                // controller flag against it to tell a first find from a repeat.
                m_bBTM_alreadyFound = levelinfo.BTMFound;
                m_hudBTM = new FlxSprite(levelinfo.BTM.RevealedRepresentation);
                m_hudBTM.play(levelinfo.BTM.FoundAnimId);
                m_hudBTM.visible = false;

                // PAR
                {
                    m_parTargetValue = levelinfo.ParToReachValue;

                    // The small star only appears for completed main-adventure levels whose BTM
                    // was already found; other levels get it only through initializeCustomPar.
                    if (levelinfo.Done)
                    {
                        BELLERO.Managers.BTM.LevelGroup lg = m_contoller.Level.Group;
                        if (lg != null && lg.Id == precompiler.MACRO.MAIN_AVENTURE_NAME)
                        {
                            if (levelinfo.BTMFound)
                            {
                                _initializeHudPar(levelinfo.ParDone, levelinfo.ParBestValue, levelinfo.ParToReachValue);
                            }
                        }
                    }
                }                                
            }
            else
            {
                m_hudBTM = m_contoller.Level.instanciateSprite("chestBTMBlocSprite");
                m_hudBTM.play("idle");
            }
            // Zero scroll factor pins a sprite to the screen instead of following the world
            // camera, as for every HUD element in this class.
            m_hudBTM.scrollFactor = Vector2.Zero;
            
            // PAR
            {                   
                // Stuff
                m_perfectCircle = new FlxSprite();
                m_perfectCircle.loadGraphic(FlxG.Content.Load<Texture2D>("bellero/textures/menus/menu_perfect"));
                m_perfectCircle.visible = false;
                m_perfectCircle.scrollFactor = Vector2.Zero;
                m_perfectCircle.alpha = 0.0f;

                m_frame = new FlxSprite();
                m_frame.loadGraphic(FlxG.Content.Load<Texture2D>("bellero/textures/menus/menu_cadre"));
                m_frame.visible = false;
                m_frame.scrollFactor = Vector2.Zero;
                m_frame.alpha = 0.0f;
            }
            
            // BTM Hud Background
            {
                m_hudBackgroundBTM = new FlxSprite();
                m_hudBackgroundBTM.createGraphic(FlxG.width + 2, FlxG.height + 2, Color.Black);
                m_hudBackgroundBTM.scrollFactor = Vector2.Zero;
                m_hudBackgroundBTM.UseRounding = false;
                m_hudBackgroundBTM.visible = false;
                m_hudBackgroundBTM.alpha = 0.0f;
            }
			
			// PAR Foreground
			{ 
                m_hudForegroundPAR = new FlxSprite();
                m_hudForegroundPAR.createGraphic(FlxG.width + 2, FlxG.height + 2, Color.Black);
                m_hudForegroundPAR.scrollFactor = Vector2.Zero;
                m_hudForegroundPAR.UseRounding = false;
                m_hudForegroundPAR.visible = false;
                m_hudForegroundPAR.alpha = 0.0f;
            }            

            // Chest sits in the bottom-left corner; the item is centred on it and scaled to the
            // chest's width, e.g. a 64 px chest and a 128 px item give scale 0.5.
            m_hudChestBTM.x = 0;
            m_hudChestBTM.y = FlxG.height - m_hudChestBTM.height;            

            m_hudBTM.x = m_hudChestBTM.x + m_hudChestBTM.width * 0.5f - m_hudBTM.width * 0.5f;
            m_hudBTM.y = m_hudChestBTM.y + m_hudChestBTM.height * 0.5f - m_hudBTM.height * 0.5f;
            m_hudBTM.scale = m_hudChestBTM.width / m_hudBTM.width;	

            // The forced refresh sets the star's first colour and digit; because m_parCurValue
            // starts at 0, a count already at or above the best value bounces the star right away.
            _positionnateHudPar();
            _refreshHudPar(true);

            m_txtCongratz = new FlxText(0,0,FlxG.width);            
            m_txtCongratz.visible = false;

            m_txtInfo = new FlxText(0,0,FlxG.width);
            m_txtInfo.visible = false;

            m_txtPress = new FlxText(0,0,FlxG.width);
            m_txtPress.visible = false;

            m_txtTM = new MultipleLinesText();
            m_txtTM.initAttributes("", Color.White, FlxG.width * 0.5f, FlxG.height * 0.95f, 1, 1, 1);
            m_txtTM.scrollFactor = Vector2.Zero;
            m_txtTM.visible = false;

            m_txtCongratzPAR = new MultipleLinesText();
            m_txtCongratzPAR.Justification = FlxJustification.Center;            
            m_txtCongratzPAR.visible = false;

            m_txtPressPAR = new FlxText(0, 0, FlxG.width);            
            m_txtPressPAR.visible = false;

            // Add order is draw order: PAR texts, the PAR cover, the small star group, the BTM
            // backdrop, circle, chest, item, texts, frame and TM text.
            m_layer.add(m_txtCongratzPAR);
            m_layer.add(m_txtPressPAR);
            m_layer.add(m_hudForegroundPAR);

            // The small star lives in its own group so initializeCustomPar can add it later while
            // it keeps this slot in the draw order.
            m_hudParGroup = new FlxGroup();
            m_layer.add(m_hudParGroup);
            _registerHudPar();

            m_layer.add(m_hudBackgroundBTM);
            m_layer.add(m_perfectCircle);
            m_layer.add(m_hudChestBTM);
            m_layer.add(m_hudBTM);
            m_layer.add(m_txtCongratz);
            m_layer.add(m_txtInfo);
            m_layer.add(m_txtPress);
            m_layer.add(m_frame);            
            m_layer.add(m_txtTM);
        }

        /// <summary>
        /// Gives a level a PAR target outside the level database; nothing happens when the value is
        /// not positive or the star already exists, so only the first successful call counts.
        /// </summary>
        public void initializeCustomPar(int _customPar)
        {
            if (_customPar > 0 && m_hudStarPAR == null)
            {
                m_parTargetValue = _customPar;
                _initializeHudPar(false, 0, m_parTargetValue);
                _registerHudPar();
                _positionnateHudPar();
            }
        }

        /// <summary>
        /// Adds the small star and its digit to their group; does nothing while no star exists.
        /// </summary>
        protected void _registerHudPar()
        {
            if (m_hudStarPAR != null)
            {
                m_hudParGroup.add(m_hudStarPAR);
                m_hudParGroup.add(m_txtHudStarPAR_currentBlocNum);
            }
        }

        /// <summary>
        /// Creates the small HUD star, starting dim gray at 0.19 per channel, and its digit text,
        /// then sets the threshold it compares against: the saved best if PAR was done before,
        /// otherwise the target, so a target of 120 becomes 99.
        /// </summary>
        protected void _initializeHudPar(bool _parAlreadyDone, int _parBestValue, int _parToReachValue)
        {
            m_hudStarPAR = new FlxSprite();
            m_hudStarPAR.loadGraphic(FlxG.Content.Load<Texture2D>("bellero/textures/menus/Star_big"));
            m_hudStarPAR.scrollFactor = Vector2.Zero;
            m_hudStarPAR.visible = true;
            m_hudStarPAR.scale = HudStarPARscale;
            m_hudStarPAR.color = new Color(m_colorGrayBeg, m_colorGrayBeg, m_colorGrayBeg);

            m_txtHudStarPAR_currentBlocNum = new FlxText(0, 0, 50);
            m_txtHudStarPAR_currentBlocNum.UseShadow = true;
            m_txtHudStarPAR_currentBlocNum.scale = 2;
            m_txtHudStarPAR_currentBlocNum.alignment = FlxJustification.Center;
            m_txtHudStarPAR_currentBlocNum.text = BELLERO.Util.Utility.ArrayStringDigit[0];
            m_txtHudStarPAR_currentBlocNum.ShadowOffset = TextShadowOffset;
            m_txtHudStarPAR_currentBlocNum.color = ColorTetrominoCounterRegularText;
            m_txtHudStarPAR_currentBlocNum.visible = true;

            m_parAlreadyDone = _parAlreadyDone;
            m_parBestValue = m_parAlreadyDone ? _parBestValue : _parToReachValue;
            if (m_parBestValue > 99)
            {
                m_parBestValue = 99;
            }
        }

		/// <summary>
		/// Centres the small star on the chest, moves it one scaled chest width right when the
		/// chest or item is shown, and places the digit from the star's displayed size: a 256 px
		/// star at scale 0.22 is 56.3 px wide, so the digit centre lands 25.3 px right and 11.3 px
		/// below the star centre.
		/// </summary>
		protected void _positionnateHudPar()
		{
            if (m_hudStarPAR != null)
            {
                m_hudStarPAR.x = m_hudChestBTM.x + m_hudChestBTM.width * 0.5f - m_hudStarPAR.width * 0.5f;
                m_hudStarPAR.y = m_hudChestBTM.y + m_hudChestBTM.height * 0.5f - m_hudStarPAR.height * 0.5f;

                if(m_hudChestBTM.visible || m_hudBTM.visible)
                {
                    m_hudStarPAR.x += m_hudChestBTM.width * m_hudChestBTM.scale;
                }

                float cx = m_hudStarPAR.x + m_hudStarPAR.width * 0.5f;
                float cy = m_hudStarPAR.y + m_hudStarPAR.height * 0.5f;
                // Multiplying by HudStarPARscale turns texture size into displayed size, since the
                // star is drawn at that scale.
                float w = m_hudStarPAR.width * HudStarPARscale;
                float h = m_hudStarPAR.height * HudStarPARscale;

                m_txtHudStarPAR_currentBlocNum.x = cx + 0.5f * w * HudStarPARTextTopOffsetPercX - m_txtHudStarPAR_currentBlocNum.width * 0.5f;
                m_txtHudStarPAR_currentBlocNum.y = cy + 0.5f * h * HudStarPARTextBotOffsetPercY - m_txtHudStarPAR_currentBlocNum.height * 0.5f;
            }
		}

        /// <summary>
        /// Updates the small star from the player's collectables left; without force it does
        /// nothing when the count is unchanged. With threshold 12 and PAR not yet done: 11 to 12
        /// turns it white and bounces, 12 to 13 turns it green and bounces, 13 to 14 changes
        /// nothing, and any count below 12 makes it dim and half transparent.
        /// </summary>
        protected void _refreshHudPar(bool _bForce)
        {
            if (m_hudStarPAR != null && m_bCanRefreshHudPar)
            {
                int parCurValue = m_contoller.NumCollectableLeft;

                if (_bForce || m_parCurValue != parCurValue)
                {
                    // Keep the old value: the colour branches react only to crossing the
                    // threshold, not to every change.
                    int prevValue = m_parCurValue;
                    m_parCurValue = parCurValue;
                    // Counts shown through ArrayStringDigit are capped at 99 throughout this
                    // class.
                    if (m_parCurValue > 99)
                    {
                        m_parCurValue = 99;
                    }
                    m_txtHudStarPAR_currentBlocNum.text = BELLERO.Util.Utility.ArrayStringDigit[m_parCurValue];                    

                    bool bDoStarAnimBlow = false;
                    // A level whose PAR was done before shows the saved outcome at full alpha:
                    // green when the saved best beat the target, white otherwise, with no bounce.
                    if (m_parAlreadyDone)
                    {
                        if (m_parBestValue > m_parTargetValue)
                        {
                            m_hudStarPAR.color = new Color(0f, 1f, 0f);
                        }
                        else
                        {
                            m_hudStarPAR.color = new Color(1f, 1f, 1f);
                        }
                        m_hudStarPAR.alpha = 1.0f;
                    }
                    else if (m_parCurValue > m_parBestValue && prevValue <= m_parBestValue)
                    {
                        // beyond PAR
                        m_hudStarPAR.color = new Color(0f, 1f, 0f);
                        // Only the crossing step bounces: the previous value had to be at or below
                        // the threshold, so further increases leave the star green without
                        // replaying the animation.
                        bDoStarAnimBlow = true;                        
                    }
                    else if (m_parCurValue >= m_parBestValue && prevValue <= m_parBestValue)
                    {
                        // reach PAR                        
                        m_hudStarPAR.color = new Color(1f, 1f, 1f);
                        // Reaching this branch means the count equals the threshold exactly,
                        // because counts above it with a previous value at or below it were taken
                        // by the branch before.
                        bDoStarAnimBlow = true;
                    }
                    else if (m_parCurValue < m_parBestValue)
                    {
                        // not reach
                        m_hudStarPAR.color = new Color(0.3f,0.3f,0.3f);
                        m_hudStarPAR.alpha = 0.5f;                    
                    }

                    if (bDoStarAnimBlow)
                    {
                        // Bounce from 2.8 times the HUD scale (0.616) back to 0.22 over 3 s while
                        // the alpha eases from 0.5 to 1 over 1 s.
                        m_hudStarPAR.scale = HudStarPARscale * 2.8f;
                        m_contoller.Level.TweenManager.ToScale(m_hudStarPAR, new Vector2(HudStarPARscale), 3.0f, BELLERO.Tween.EaseType.EASE_OUTBOUNCE, 0.0f, null);

                        m_hudStarPAR.alpha = 0.5f;
                        m_contoller.Level.TweenManager.ToAlpha(m_hudStarPAR, 1.0f, 1.0f, BELLERO.Tween.EaseType.EASE_INOUTSIN, 0.0f, null);
                    }                    
                }                
            }            
        }
		
        /// <summary>
        /// Creates the PAR result overlays and one blocbar background per material. The two big
        /// stars share a texture and are centred on screen; the dark gray (50 per channel)
        /// background copy is only faded in when m_bUseScaleAnim is set.
        /// </summary>
        protected void _buildBackgrounds()
        {
            m_hudBackgroundPAR = new FlxSprite();
            m_hudBackgroundPAR.createGraphic(FlxG.width + 2, FlxG.height + 2, Color.Black);
            m_hudBackgroundPAR.scrollFactor = Vector2.Zero;
            m_hudBackgroundPAR.UseRounding = false;
            m_hudBackgroundPAR.visible = false;
            m_hudBackgroundPAR.alpha = 0.0f;
            m_layer.add(m_hudBackgroundPAR);

            m_hudStarPARBackground = new FlxSprite();
            m_hudStarPARBackground.loadGraphic(FlxG.Content.Load<Texture2D>("bellero/textures/menus/Star_big"));
            m_hudStarPARBackground.scrollFactor = Vector2.Zero;
            m_hudStarPARBackground.x = FlxG.width * 0.5f - m_hudStarPARBackground.width * 0.5f;
            m_hudStarPARBackground.y = FlxG.height * 0.5f - m_hudStarPARBackground.height * 0.5f;
            m_hudStarPARBackground.visible = false;
            m_hudStarPARBackground.alpha = 0.0f;
            int gray = 50;
            m_hudStarPARBackground.color = new Color(gray, gray, gray);
            m_layer.add(m_hudStarPARBackground);

            m_hudStarPARForeground = new FlxSprite();
            m_hudStarPARForeground.loadGraphic(FlxG.Content.Load<Texture2D>("bellero/textures/menus/Star_big"));
            m_hudStarPARForeground.scrollFactor = Vector2.Zero;
            m_hudStarPARForeground.x = FlxG.width * 0.5f - m_hudStarPARForeground.width * 0.5f;
            m_hudStarPARForeground.y = FlxG.height * 0.5f - m_hudStarPARForeground.height * 0.5f;
            m_hudStarPARForeground.visible = false;
            m_hudStarPARForeground.alpha = 0.0f;            
            m_layer.add(m_hudStarPARForeground);

            // One blocbar per material, so bars, icons and counters share the same index.
            m_backgroundBlocbar = new FlxSprite[m_numMat];
            for (int i = 0; i < m_backgroundBlocbar.Length; i++)
            {
                FlxSprite f = m_contoller.Level.instanciateSprite( "blocbar" );
                m_layer.add(f, true);
                m_backgroundBlocbar[i] = f;
            }
        }

        protected void _buildCursor()
        {
        }

        /// <summary>
        /// Creates one icon actor per material, the four button panels with their glyphs, the
        /// camera arrows and the tetromino counter; all are pinned to the screen and start hidden
        /// until a mode update shows them.
        /// </summary>
        protected void _buildIcons()
        {
            m_iconMat = new Actor[m_numMat];

            // add ICONS - material icons
            for (int i = 0; i < m_iconMat.Length; i++)
            {
                // getBlocActorId maps the material index to the actor id that is instantiated for
                // its icon.
                Actor a = m_contoller.Level.instanciateActor(m_contoller.getBlocActorId(i));
                m_layer.add(a, true);
                a.reinitValueBBoxTweakRelated();
                m_iconMat[i] = a;
            }

            // Add HUD
            {
                m_hudY = m_contoller.Level.instanciateSprite("HUD_sheet");
                m_hudX_LT = m_contoller.Level.instanciateSprite("HUD_sheet");
                m_hudA = m_contoller.Level.instanciateSprite("HUD_sheet");
                m_hudB = m_contoller.Level.instanciateSprite("HUD_sheet");

                m_hud_LT_Alone = m_contoller.Level.instanciateSprite("buttons_plalette2");
                m_hud_LT_Alone.play("XBOX_LT");

                m_hud_X_Alone = m_contoller.Level.instanciateSprite("buttons_plalette");
                m_hud_X_Alone.play("XBOX_X");
                
                m_hud_Y_Alone = m_contoller.Level.instanciateSprite("buttons_plalette");
                m_hud_Y_Alone.play("XBOX_Y");

                m_hud_A_Alone = m_contoller.Level.instanciateSprite("buttons_plalette");
                m_hud_A_Alone.play("XBOX_A");

                m_hud_B_Alone = m_contoller.Level.instanciateSprite("buttons_plalette");
                m_hud_B_Alone.play("XBOX_B");

                // arrows
                for (int i = 0; i < m_arrows.Length; i++)
                {
                    m_arrows[i] = m_contoller.Level.instanciateSprite("look_arrow");
                    m_arrows[i].scrollFactor = Vector2.Zero;
                    m_arrows[i].visible = false;
                    m_layer.add(m_arrows[i]);
                }
                
                m_hudY.scrollFactor = Vector2.Zero;
                m_hudX_LT.scrollFactor = Vector2.Zero;
                m_hudA.scrollFactor = Vector2.Zero;
                m_hudB.scrollFactor = Vector2.Zero;
                m_hud_LT_Alone.scrollFactor = Vector2.Zero;
                m_hud_X_Alone.scrollFactor = Vector2.Zero;
                m_hud_Y_Alone.scrollFactor = Vector2.Zero;
                m_hud_A_Alone.scrollFactor = Vector2.Zero;
                m_hud_B_Alone.scrollFactor = Vector2.Zero;
                
                // Left
                m_hudX_LT.x = 10;
                // X/LT panel sits top-left, 10 px from both edges.
                m_hudX_LT.y = 10;

                // Glyph placement centres the glyph on the panel's bottom-right corner, then adds
                // the fixed offset: a panel at x 10 and 100 px wide has its corner at 110, so a 40
                // px glyph with offset -37 lands at 110 - 20 - 37 = 53.
                m_hud_LT_Alone.x = (m_hudX_LT.x + m_hudX_LT.width) - m_hud_LT_Alone.width * 0.5f + m_hud_LT_Alone_offsetx;
                m_hud_LT_Alone.y = (m_hudX_LT.y + m_hudX_LT.height) - m_hud_LT_Alone.height * 0.5f + m_hud_LT_Alone_offsety;

                m_hud_X_Alone.x = (m_hudX_LT.x + m_hudX_LT.width) - m_hud_X_Alone.width * 0.5f + m_hud_X_Alone_offsetx;
                m_hud_X_Alone.y = (m_hudX_LT.y + m_hudX_LT.height) - m_hud_X_Alone.height * 0.5f + m_hud_X_Alone_offsety;

                // Top

                m_hudY.x = FlxG.width - m_hudY.width - 10;
                // Y panel sits top-right, 10 px from the edges, mirroring X/LT.
                m_hudY.y = 10;
                
                m_hud_Y_Alone.x = (m_hudY.x + m_hudY.width) - m_hud_Y_Alone.width * 0.5f + m_hud_Y_Alone_offsetx;
                m_hud_Y_Alone.y = (m_hudY.y + m_hudY.height) - m_hud_Y_Alone.height * 0.5f + m_hud_Y_Alone_offsety;

                // Right
                m_hudB.x = FlxG.width - m_hudB.width - 10;
                // B sits bottom-right; A is then placed left of B with a gap of a quarter of A's
                // width.
                m_hudB.y = FlxG.height - m_hudB.height - 10;

                m_hud_B_Alone.x = (m_hudB.x + m_hudB.width) - m_hud_B_Alone.width * 0.5f + m_hud_B_Alone_offsetx;
                m_hud_B_Alone.y = (m_hudB.y + m_hudB.height) - m_hud_B_Alone.height * 0.5f + m_hud_B_Alone_offsety;

                m_hudA.x = m_hudB.x - m_hudA.width - m_hudA.width * 0.25f;
                m_hudA.y = m_hudB.y;

                m_hud_A_Alone.x = (m_hudA.x + m_hudA.width) - m_hud_A_Alone.width * 0.5f + m_hud_A_Alone_offsetx;
                m_hud_A_Alone.y = (m_hudA.y + m_hudA.height) - m_hud_A_Alone.height * 0.5f + m_hud_A_Alone_offsety;

                // arrows
                FlxSprite arrow;
                arrow = m_arrows[0];
                // Top arrow is centred on the top edge in its unrotated orientation; the others
                // are turned 180, -90 and 90 degrees for bottom, left and right.
                arrow.x = FlxG.width * 0.5f - arrow.width * 0.5f;
                arrow.y = 0;

                arrow = m_arrows[1];
                arrow.x = FlxG.width * 0.5f - arrow.width * 0.5f;
                arrow.y = FlxG.height - arrow.height;
                arrow.angle = 180;

                arrow = m_arrows[2];
                arrow.x = 0;
                arrow.y = FlxG.height * 0.5f - arrow.height * 0.5f;
                arrow.angle = -90;

                arrow = m_arrows[3];
                arrow.x = FlxG.width - arrow.width;
                arrow.y = FlxG.height * 0.5f - arrow.height * 0.5f;
                arrow.angle = 90;
                
                // add
                m_layer.add(m_hudY);
                m_layer.add(m_hudX_LT);
                m_layer.add(m_hudA);              
                m_layer.add(m_hudB);

                m_layer.add(m_hud_LT_Alone);
                m_layer.add(m_hud_X_Alone);
                m_layer.add(m_hud_Y_Alone); 
                m_layer.add(m_hud_A_Alone);  
                m_layer.add(m_hud_B_Alone);  
                
                // Hidden until enterNewMode or one of the _hud refreshers decides per mode.
                m_hudY.visible = false;
                m_hudX_LT.visible = false;
                m_hudA.visible = false;
                m_hudB.visible = false;

                m_hud_LT_Alone.visible = false;
                m_hud_X_Alone.visible = false;
                m_hud_Y_Alone.visible = false;
                m_hud_A_Alone.visible = false;
                m_hud_B_Alone.visible = false;
            }

            // tetromino counter and icon
            {
                // Tetromino icon reuses the blocbar sprite with its tetromino animation.
                m_hudTetromino = m_contoller.Level.instanciateSprite("blocbar");
                m_hudTetromino.play("tetromino");
                m_hudTetromino.visible = false;
                m_hudTetromino.scrollFactor = Vector2.Zero;
            }
            
            // tetromino counter text
            {
                // Counter text is 50 px wide, drawn at double scale with a drop shadow and starts
                // at digit zero.
                m_hudTetrominoText = new FlxText(0,0,50);
                m_hudTetrominoText.UseShadow = true;
                m_hudTetrominoText.scale = 2;
                m_hudTetrominoText.alignment = FlxJustification.Center;
                m_hudTetrominoText.text = BELLERO.Util.Utility.ArrayStringDigit[0];                
                m_hudTetrominoText.ShadowOffset = TextShadowOffset;

                m_hudTetrominoText.color = ColorTetrominoCounterRegularText;
                m_hudTetrominoText.visible = false;

                m_layer.add(m_hudTetromino);
                m_layer.add(m_hudTetrominoText);                
            }
        }

        /// <summary>
        /// Creates the have and need counters per material plus the LB/RB labels. Both caches start
        /// at zero to match the zero digit each text starts with, so _updateDigits rewrites a text
        /// only once its real value differs.
        /// </summary>
        protected void _buildTexts()
        {
            // add TEXT - counter text
            {
                m_txtCounter = new FlxText[m_numMat];
                m_txtCounterNeeded = new FlxText[m_numMat];

                m_valueTxtCounter = new int[m_numMat];
                m_valueTxtCounterNeeded = new int[m_numMat];

                System.Array.Clear(m_valueTxtCounter, 0, m_valueTxtCounter.Length);
                System.Array.Clear(m_valueTxtCounterNeeded, 0, m_valueTxtCounterNeeded.Length);

                for (int i = 0; i < m_txtCounter.Length; i++)
                {
                    FlxText counter = new FlxText(0, 0, 50);
                    FlxText neededCounter = new FlxText(0, 0, 50);

                    counter.UseShadow = true;
                    counter.scale = 2;
                    counter.alignment = FlxJustification.Right;
                    counter.text = BELLERO.Util.Utility.ArrayStringDigit[0];                    
                    counter.color = ColorRegularText;
                    counter.ShadowOffset = TextShadowOffset;
                    
                    m_txtCounter[i] = counter;
                    m_layer.add(counter, true);
                                        
                    neededCounter.UseShadow = true;
                    neededCounter.scale = 2;
                    neededCounter.alignment = FlxJustification.Right;
                    neededCounter.text = BELLERO.Util.Utility.ArrayStringDigit[0];
                    // Need counters start hidden; _orderIcons and _hudMaterialBar decide when they
                    // show.
                    neededCounter.visible = false;
                    // Gray is only the starting colour; _updateDigits recolours each need counter
                    // red or green.
                    neededCounter.color = Color.Gray;
                    
                    m_txtCounterNeeded[i] = neededCounter;
                    m_layer.add(neededCounter, true);
                }
            }

            // LB RB text
            {
                // LB/RB labels flank the bar when the player can cycle between several stocked
                // materials in bloc mode.
                m_txt_LB = new FlxText(0, 0, 20);
                m_txt_LB.text = "<LB";
                m_txt_LB.setFormat(null, 2, ColorLBRBText, FlxJustification.Right, m_txt_LB.backColor);
                m_txt_LB.visible = false;

                m_txt_RB = new FlxText(0, 0, 20);
                m_txt_RB.text = "RB>";
                m_txt_RB.setFormat(null, 2, ColorLBRBText, FlxJustification.Left, m_txt_RB.backColor);
                m_txt_RB.visible = false;

                m_layer.add(m_txt_LB, true);
                m_layer.add(m_txt_RB, true);
            }
        }
        
        /// <summary>
        /// Lays out the bar: visible materials are packed left to right, centred on screen, with
        /// the selected one highlighted in bloc mode; then places the LB/RB labels and the
        /// tetromino counter left of the bar. m_numMatVisible must be current, so callers run
        /// _updateNumMatVisibleCount first, and at least one blocbar must exist because the first
        /// is read here.
        /// </summary>
        protected void _orderIcons()
        {
            // Each bar advances the next by its width minus 4 px, so neighbours overlap. With a
            // screen 800 wide, bars 68 wide and three visible, the step is 64 and the first x is
            // 400 - 64 * 3 / 2 = 304, giving bars at 304, 368 and 432.
            float BackW = m_backgroundBlocbar[0].width - 4f;
            
            // Icons are drawn at half size; the scale is assigned to every icon at the end of each
            // loop pass, visible or not.
            float scale = 0.5f;
            float dy = 0.0f;
            float dx = FlxG.width * 0.5f - BackW * m_numMatVisible * 0.5f;

            // Docked bars sit flush with the bottom edge and are turned upside down; the labels
            // and tetromino counter below take their y from this value.
            float yblocbar = (m_docking == eDocking.eDocking_Down) ? FlxG.height - m_backgroundBlocbar[0].height : 0;
            float angle = (m_docking == eDocking.eDocking_Down) ? 180 : 0;

            Actor icon = null;
            FlxText labelTextCounter = null;
            FlxText labelTextCounterNeeded = null;
            
            int currentAmt = 0;
            int currentAmtNeeded = 0;
            FlxSprite currentBlocbar = null;

            // -1 matches no index, so outside bloc mode no bar is drawn as selected.
            int bufferedMatID = (m_contoller.PlayMode == PlayerBehaviour.ePlayerMode.ePlayerMode_Bloc) ? m_contoller.getCollectableSelectedIndex() : -1;
            bool bIsModeBloc = m_contoller.PlayMode == PlayerBehaviour.ePlayerMode.ePlayerMode_Bloc;

            int iNumIconIsVisible = 0;
            int iNumGoldVisible = 0;

            // Horizontal extent of the visible bars, used to place LB, RB and the tetromino
            // counter.
            float minposx = float.MaxValue;
            float maxposx = float.MinValue;

            for (int i = 0; i < m_iconMat.Length; i++)
            {
                currentBlocbar = m_backgroundBlocbar[i];
                icon = m_iconMat[i];
                labelTextCounter = m_txtCounter[i];
                labelTextCounterNeeded = m_txtCounterNeeded[i];
                currentAmt = m_contoller.getCollectableAmount(i);
                currentAmtNeeded = m_contoller.getCollectableNeededAmount(i);

                // Materials with nothing held and nothing needed are hidden and take no slot in
                // the bar.
                if (currentAmt > 0 || currentAmtNeeded > 0)
                {
                    // blocbar
                    currentBlocbar.x = dx;
                    currentBlocbar.y = yblocbar;
                    currentBlocbar.angle = angle;

                    if (currentBlocbar.x < minposx)
                    {
                        minposx = currentBlocbar.x;
                    }

                    if ((currentBlocbar.x + currentBlocbar.width) > maxposx)
                    {
                        maxposx = (currentBlocbar.x + currentBlocbar.width);
                    }
                    
                    if (bufferedMatID == i)
                    {
                        currentBlocbar.play("sel");
                    }
                    else
                    {
                        currentBlocbar.play("notsel");
                    }

                    ++iNumIconIsVisible;
                    if (currentAmt > 0) ++iNumGoldVisible;

                    currentBlocbar.visible = true;
                    icon.visible = true;
                    labelTextCounter.visible = true;

                    // center icon on blocbar
                    icon.x = currentBlocbar.x + currentBlocbar.width * 0.5f - icon.width * icon.scaleX;
                    icon.y = currentBlocbar.y + currentBlocbar.height * 0.5f - icon.height * icon.scaleY;
                    // Advancing dx only for visible bars keeps the packed bar free of gaps left by
                    // hidden materials.
                    dx += BackW;

                    // label x
                    labelTextCounter.x = (icon.x + icon.width * icon.scale) - labelTextCounter.width * 0.5f;
                    labelTextCounter.y = icon.y + icon.height * 0.5f + labelTextCounter.height * 0.5f;

                    // The need counter shares the have counter's x but sits higher on the icon,
                    // and is hidden in bloc mode.
                    if (currentAmtNeeded > 0)
                    {
                        labelTextCounterNeeded.visible = !bIsModeBloc;
                        labelTextCounterNeeded.x = labelTextCounter.x;
                        labelTextCounterNeeded.y = icon.y + icon.height * icon.scale * 0.45f;
                    }
                    else
                    {
                        labelTextCounterNeeded.visible = false;
                    }
                }
                else
                {
                    currentBlocbar.visible = false;
                    icon.visible = false;
                    labelTextCounter.visible = false;
                    labelTextCounterNeeded.visible = false;
                }

                icon.scale = scale;
            }

            // LB/RB appear only in bloc mode and only when at least two visible materials actually
            // hold stock to switch between.
            if (iNumIconIsVisible > 1 && iNumGoldVisible > 1 && bIsModeBloc != false)
            {
                m_txt_LB.x = minposx - m_txt_LB.width - 5;
                m_txt_RB.x = maxposx + 5;
                m_txt_LB.y = yblocbar + currentBlocbar.height * 0.5f - m_txt_LB.height * 0.5f;
                m_txt_RB.y = yblocbar + currentBlocbar.height * 0.5f - m_txt_RB.height * 0.5f;

                m_txt_LB.visible = true;
                m_txt_RB.visible = true;
            }
            else
            {
                m_txt_LB.visible = false;
                m_txt_RB.visible = false;
            }

            // With two or more bars the tetromino counter goes left of the LB label when shown,
            // otherwise left of the leftmost bar; with none it goes to screen centre and shows
            // only in bloc mode.
            if (iNumIconIsVisible > 1)
            {
                float maxx = m_txt_LB.visible ? m_txt_LB.x : minposx;
                updateTetrominosCounterAttribs(maxx - m_hudTetromino.width + msTetrominosIconOffsetX,
                                                yblocbar + msTetrominosIconOffsetY, true);
            }
            else if (iNumIconIsVisible == 1)
            {
                updateTetrominosCounterAttribs(minposx - m_hudTetromino.width + msTetrominosIconOffsetX,
                                                yblocbar + msTetrominosIconOffsetY, true);
            }
            else
            {
                updateTetrominosCounterAttribs(FlxG.width * 0.5f, yblocbar + msTetrominosIconOffsetY, bIsModeBloc);
            }
        }
        
        /// <summary>
        /// Shows or hides the tetromino icon and count. The count is the collectables left divided
        /// by the blocks per piece, truncated and capped at 99, so 10 left with 4 per piece shows
        /// 2. The icon is centred on the given point and the text is tied to the icon's
        /// bottom-right corner.
        /// </summary>
        protected void updateTetrominosCounterAttribs(float _centerx, float _centery, bool _bVisible)
        {
            if (_bVisible)
            {
                // tetrominos counter
                int hudTetrominoValue = (int)(m_contoller.NumCollectableLeft / GameVars.BlocCountToFormPiece);
                if (hudTetrominoValue > 99)
                {
                    hudTetrominoValue = 99;
                }

                m_hudTetromino.x = _centerx - m_hudTetromino.width * 0.5f;
                m_hudTetromino.y = _centery - m_hudTetromino.height * 0.5f;
                m_hudTetrominoText.text = BELLERO.Util.Utility.ArrayStringDigit[hudTetrominoValue];

                m_hudTetrominoText.x = (m_hudTetromino.x + m_hudTetromino.width) + msTetrominosTextOffsetX - m_hudTetrominoText.width * 0.5f;
                m_hudTetrominoText.y = (m_hudTetromino.y + m_hudTetromino.height) + msTetrominosTextOffsetY - m_hudTetrominoText.height * 0.5f;
            }

            // Visibility is applied even when hidden, so a hidden counter keeps its last position
            // and text.
            m_hudTetromino.visible = _bVisible;
            m_hudTetrominoText.visible = _bVisible;
        }

		public void show()
		{
			_setVisible(true);
		}
		
		public void hide()
		{
			_setVisible(false);
		}

        /// <summary>
        /// Shows or hides each material's icon, have counter and bar, showing only materials with
        /// an amount or need, and shows LB/RB when more than one shown material holds stock in bloc
        /// mode. Need counters are left untouched. When showing it also recounts and re-lays the
        /// bar, which applies the layout's own visibility rules.
        /// </summary>
        protected void _setVisible(bool _bVisible)
        {
            m_bVisible = _bVisible;

            bool bVisible;
            int numBlocGoldIsVisible = 0;
            int numGold = 0;
			for (int i=0; i<m_iconMat.Length; i++)
            {
                numGold = m_contoller.getCollectableAmount(i);
                // Amount and need are read live from the controller, so visibility reflects the
                // stock at the moment of the call.
                bVisible = _bVisible && (numGold > 0 || m_contoller.getCollectableNeededAmount(i) > 0);

                if (bVisible && numGold > 0)
                {
                    ++numBlocGoldIsVisible;
                }

                m_iconMat[i].visible = bVisible;
				m_txtCounter[i].visible = bVisible;
				m_backgroundBlocbar[i].visible = bVisible;
			}

            if (numBlocGoldIsVisible > 1 && m_contoller.PlayMode == PlayerBehaviour.ePlayerMode.ePlayerMode_Bloc)
            {
                m_txt_LB.visible = true;
                m_txt_RB.visible = true;
            }
            else
            {
                m_txt_LB.visible = false;
                m_txt_RB.visible = false;
            }

			if (_bVisible)
			{
                // Recount before _orderIcons, which centres the bar with m_numMatVisible.
                _updateNumMatVisibleCount();
				_orderIcons();
			}
		}

        /// <summary>
        /// Counts the materials with an amount or need above zero; the same test decides visibility
        /// in _orderIcons and _setVisible, so the bar width and the shown bars agree.
        /// </summary>
        protected void _updateNumMatVisibleCount()
        {
            m_numMatVisible = 0;
            for (int i = 0; i < m_iconMat.Length; i++)
            {
                if (m_contoller.getCollectableAmount(i) > 0 || m_contoller.getCollectableNeededAmount(i) > 0)
                {
                    ++m_numMatVisible;
                }
            }            
        }

		/// <summary>
		/// Refreshes the bar on every call: recount, re-lay, update changed digits and colour each
		/// need counter red while the need exceeds the amount (3 needed with 2 held) and green
		/// otherwise. When bloc or move mode is reported new it reapplies full visibility, then
		/// lets the small star react to the current count.
		/// </summary>
		protected void _updateDigits()
		{
            _updateNumMatVisibleCount();
            _orderIcons();
            
            int value;
            int neededvalue;
            FlxText neededtext = null;

			for (int i=0; i<m_txtCounter.Length; i++)
			{
                neededtext = null;
                value = m_contoller.getCollectableAmount(i);
                neededvalue = m_contoller.getCollectableNeededAmount(i);

				// Text is only rebuilt when the cached value differs, so unchanged counters cost
				// no string assignment.
				if (m_valueTxtCounter[i] != value)
				{
					m_txtCounter[i].text = BELLERO.Util.Utility.ArrayStringDigit[value];
					m_valueTxtCounter[i] = value;
				}

                neededtext = m_txtCounterNeeded[i];
                if (m_valueTxtCounterNeeded[i] != neededvalue)
                {
                    neededtext.text = BELLERO.Util.Utility.ArrayStringDigit[neededvalue];
                    m_valueTxtCounterNeeded[i] = neededvalue;
                }

                if(neededtext != null)
                {
                    if (neededvalue > value)
                    {
                        neededtext.color = ColorRedText;
                    }
                    else
                    {
                        neededtext.color = ColorGreenText;
                    }
                }
			}

            _syncPuzzleGauge();

            if(m_contoller.Level.PlayableMode)
            {
                // When the controller reports bloc or move mode as newly entered, visibility is
                // reapplied in full.
                if (m_contoller.isModeNew(PlayerBehaviour.ePlayerMode.ePlayerMode_Bloc)
                || m_contoller.isModeNew(PlayerBehaviour.ePlayerMode.ePlayerMode_Move))
                {
                    _setVisible(true);
                }
            }

            // Non-forced refresh: the star only reacts when the collectables-left count changed
            // since the last refresh.
            _refreshHudPar(false);            
		}

        /// <summary>
        /// Public entry for a counter-only refresh; unlike sync it does not check PlayableMode or
        /// reapply the mode's button states.
        /// </summary>
        public void syncDigits()
        {
            _updateDigits();
        }
		
		/// <summary>
		/// Refresh in playable levels: counters and layout first, then the current mode's button
		/// states, then chest or item visibility and the small star's position.
		/// </summary>
		public void sync()
		{
            if (!m_contoller.Level.PlayableMode)
            {
                return;
            }

			_updateDigits();
            updateHudDependingState();

            _updateChestOrBTM_visibility();
		}

        public void updateHudDependingState()
        {
            if (!m_contoller.Level.PlayableMode)
            {
                return;
            }
            enterNewMode(m_contoller.PlayMode);
        }

		/// <summary>
		/// Per-frame tick: animates the four button panels and, during result screens, waits for
		/// any button. In the PAR state the key is accepted only after the PAR moment in
		/// _scaleStepDone enables it, and it leads to _parDone; in the BTM state it is accepted
		/// once the info text has faded in and marks the reveal done.
		/// </summary>
		public void update()
		{
            if (!m_contoller.Level.PlayableMode)
            {
                return;
            }

			m_hudY.update();
			m_hudX_LT.update();
			m_hudA.update();
			m_hudB.update();
            
			if (m_hudState == eHudState.eHudState_DisplayingResultsPAR)
			{
				if (m_bWaitForKeyPAR && BELLERO.Util.InputManager.IsAnyButtonPress(true))
				{					
                    // Cleared before _parDone so a held key does not trigger it twice while the
                    // state changes.
                    m_bWaitForKeyPAR = false;
                    _parDone();
				}									
			}
			else if (m_hudState == eHudState.eHudState_DisplayingResultsBTM)
			{
			    if (m_bWaitForKeyDisplayBTMDone && BELLERO.Util.InputManager.IsAnyButtonPress(true))
				{
					m_bDisplayResultBTMDone = true;
				}			
            }
        }

        /// <summary>
        /// Applies the HUD for a player mode. Play modes reapply their button layout on every call;
        /// the two result modes start their sequence only when the HUD is not already in that
        /// state, so repeated calls do not restart the tweens.
        /// </summary>
        public void enterNewMode(PlayerBehaviour.ePlayerMode _mode)
        {
            if (!m_contoller.Level.PlayableMode)
            {
                return;
            }

            if (!m_contoller.Level.PlayableMode)
            {
                return;
            }

            switch(_mode)
            {
                case PlayerBehaviour.ePlayerMode.ePlayerMode_Bloc:
                    _enterBlocModeUpdate();
                    break;

                case PlayerBehaviour.ePlayerMode.ePlayerMode_Camera:
                    _enterCameraModeUpdate();
                    break;

                case PlayerBehaviour.ePlayerMode.ePlayerMode_Move:
                    _enterMoveModeUpdate();
                    break;
                    
                case PlayerBehaviour.ePlayerMode.ePlayerMode_ShowLevelResultBTM:
                    {
                        if (m_hudState != eHudState.eHudState_DisplayingResultsBTM)
                        {                        
                            m_hudState = eHudState.eHudState_DisplayingResultsBTM;    
                            _buildShowResultTweens();
                            
                            // Community levels report whether the BTM was found when the reveal
                            // starts.
                            if (GameVars.GameCommunityMode())
                            {
                                GameVars.LastCommunityPlayedLevelBTMChestFound(m_contoller.BTM_Found);
                            }                                    
                        }
                    }
                    break;

                case PlayerBehaviour.ePlayerMode.ePlayerMode_ShowLevelResultPAR:
                    {
                        if (m_hudState != eHudState.eHudState_DisplayingResultsPAR)
                        {
                            m_hudState = eHudState.eHudState_DisplayingResultsPAR;
                            _buildShowPARResultTweens();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Unlocks the one-hundred achievement once the current slot's main completion, recomputed
        /// here, reaches 100; skipped entirely when already unlocked.
        /// </summary>
        protected void _checkOneHundredAchievement()
        {
            // check One hundred achiev
            if (!BELLERO.Managers.BTM.AchievementManager.Instance().isAchievementUnlocked("ACH_ONE_HUNDRED"))
            {
                BELLERO.Managers.LoginManager.Instance.computeCurrentMainCompletion();
                float mainCompletion = BELLERO.Managers.LoginManager.Instance.getCurrentSlotMainCompletionValue();
                if (mainCompletion >= 100)
                {
                    BELLERO.Managers.BTM.AchievementManager.Instance().unlockAchievement("ACH_ONE_HUNDRED");
                }
            }
        }

        /// <summary>
        /// Starts the PAR result when the player set a new record, otherwise passes straight to
        /// _parDone and the BTM result. The default path fades the screen to black over 2 s, fades
        /// in a dim big star over 1 s while fading the small HUD star out, then starts the step
        /// chain with a 0.1 s tween whose completion calls _scaleStepDone.
        /// </summary>
        protected void _buildShowPARResultTweens()
        {
            if (m_contoller.PAR_NewRecord)
            {
                BELLERO.Tween.TweenManager tweener = m_contoller.Level.TweenManager;
                float delay = 0;
                float durationFade = 0;

                // background black
                m_hudBackgroundPAR.alpha = 0.0f;
                m_hudBackgroundPAR.visible = true;

                durationFade = 2.0f;
                // 2 s fade of the black backdrop; every later tween is delayed by the accumulated
                // delay so the steps play in sequence.
                tweener.ToAlpha(m_hudBackgroundPAR, 1.0f, 2.0f, BELLERO.Tween.EaseType.EASE_INOUTSIN, 0.0f);
                delay += durationFade;

                // background star
                if (m_bUseScaleAnim)
                {
                    m_hudStarPARBackground.alpha = 0.0f;
                    m_hudStarPARBackground.visible = true;

                    durationFade = 2.0f;
                    tweener.ToAlpha(m_hudStarPARBackground, 1.0f, durationFade, BELLERO.Tween.EaseType.EASE_INOUTSIN, delay);
                    delay += durationFade + delay;
                }
            
                // scales
                int numStep = m_contoller.NumCollectableLeft;
                int numStepPar = m_contoller.PAR_RequiredNum;
                // Green when more collectables are left than PAR requires.
                m_bGreenStar = numStep > numStepPar;
                // A PAR of 0 is treated as 1 so the per-step increment 1 / PAR stays finite and
                // the PAR moment still fires, on the first step.
                if (numStepPar == 0)
                {
                    numStepPar++;
                }

                m_hudStarPARForeground.visible = true;

                if (m_bUseScaleAnim)
                {
                    m_hudStarPARForeground.alpha = 1.0f;
                    m_hudStarPARForeground.scale = 0;
                }
                else
                {
                    m_hudStarPARForeground.scale = 0;
                    m_hudStarPARForeground.alpha = 0.0f;

                    durationFade = 1.0f;
                    // Big star fades to the dim start alpha while growing from 0 to full size,
                    // after the backdrop has faded in.
                    tweener.ToAlpha(m_hudStarPARForeground, m_colorGrayBeg, durationFade, BELLERO.Tween.EaseType.EASE_INOUTSIN, delay);
                    tweener.ToScale(m_hudStarPARForeground, Vector2.One, durationFade, BELLERO.Tween.EaseType.EASE_INOUTSIN, delay);

                    if (m_hudStarPAR != null)
                    {
                        // Freeze the small star so the stock decreases below do not recolour or
                        // bounce it while it fades away.
                        m_bCanRefreshHudPar = false;
                        tweener.ToAlpha(m_hudStarPAR, 0, durationFade, BELLERO.Tween.EaseType.EASE_INOUTSIN, delay);
                        tweener.ToAlpha(m_txtHudStarPAR_currentBlocNum, 0, durationFade, BELLERO.Tween.EaseType.EASE_INOUTSIN, delay);
                    }

                    delay += durationFade;
                }

                // With 10 left and PAR 8: step 0.125, ten steps to run, and the PAR moment after
                // the eighth.
                m_scalePARstep = 1.0f / numStepPar;
                m_scalePAR = 0;
                m_numShakePar = numStepPar;
                m_numShakeLeft = numStep;
                m_numShake = numStep;

                if( m_bUseScaleAnim )
                {
                    m_scaleTimeBeg = 0.2f;
                    m_scaleTimeEnd = 0.14f;
                    m_scaleTimeOverPar = 0.05f;
                
                    ++m_numShake;

                    _scaleStepDone(delay);
                }
                else
                {
                    // Default timing: m_scaleTimeBeg is 0.4 s whatever the count, since the total
                    // of count * 0.4 is divided by the count again, and m_scaleTimeEnd is a
                    // quarter of it, 0.1 s.
                    float fTotalTimeAnim = m_numShake * 0.4f;
                    float fgeomFactor = 0.25f;
                    m_scaleTimeBeg = fTotalTimeAnim / m_numShake;
                    m_scaleTimeEnd = m_scaleTimeBeg * fgeomFactor;

                    m_timeShake = 0.1f;
                    m_scaleTimeOverPar = 0.05f;
                    // First link of the chain: a short scale tween whose completion callback runs
                    // the first real step.
                    m_contoller.Level.TweenManager.ToScale(m_hudStarPARForeground, new Vector2(1), m_timeShake, BELLERO.Tween.EaseType.EASE_LINEAR, delay,
                        tweenCompleteCallbackPAR);
                }     
                
                BELLERO.Managers.MusicManager.Instance.playTracks(null, null, 3.0f, false);
            }
            else
            {
                _parDone();
            }  
        }

        /// <summary>
        /// Completion callback for each step tween; continues the chain with no delay, so each
        /// callback is a real step.
        /// </summary>
        protected void tweenCompleteCallbackPAR(object sender, object args)
        {
            _scaleStepDone(0);
        }

        /// <summary>
        /// One step of the PAR reveal. The next tween's duration slides linearly from
        /// m_scaleTimeBeg to m_scaleTimeEnd as steps run out: with 10 steps, 0.4 s and 0.1 s, the
        /// first step takes 0.4 s and one with 5 left 0.25 s. The chain continues while
        /// m_numShakeLeft is not negative and ends in the shine loop.
        /// </summary>
        protected void _scaleStepDone(float _delay)
        {
            // change shake time
            m_timeShake = m_numShakeLeft / (float)m_numShake;
            m_timeShake = m_scaleTimeBeg * m_timeShake + (1.0f - m_timeShake) * m_scaleTimeEnd;
            
            // A positive delay marks the scale-anim path's opening call, which only schedules the
            // first tween without consuming a step.
            if (!(_delay > 0))
            {
                m_scalePAR += m_scalePARstep;
                --m_numShakeLeft;
            }
            
            // PAR moment: fires when the completed step count equals PAR, e.g. the 8th of 10 steps
            // with PAR 8. It flashes white, plays the bonus track and special block sound, checks
            // PAR achievements, colours the star and shows the title and press texts before
            // enabling the key wait.
            if(m_numShakePar == (m_numShake - m_numShakeLeft))
            {
                FlxG.flash.start(Color.White);
                BELLERO.Managers.MusicManager.Instance.playTracks("bonus01", null, 1.0f, false);

                m_contoller.Level.BlocSoundManager.triggerBlocSoundEvent(BELLERO.Managers.BTM.BlocksSoundsManager.eBlocSoundEvent.eBlocSoundEvent_BlockSpecial, m_contoller.Owner);
                
                _checkAchivementPAR();
                
                if(m_bGreenStar)
                {
                    m_hudStarPARForeground.color = new Color(0f, 1f, 0f);    
                }
                else
                {
                    m_hudStarPARForeground.color = new Color(1f, 1f, 1f);   
                }

                m_txtCongratzPAR.visible = true;
                m_txtPressPAR.visible = true;

                m_txtCongratzPAR.alpha = 0.0f;
                m_txtPressPAR.alpha = 0.0f;

                // The title is centred horizontally at HudAlpha (20 %) of the screen height and
                // fades in with a bounce.
                m_txtCongratzPAR.initAttributes(BELLERO.Managers.BTM.TextDataBase.Instance.getText("TXT_PAR"), Color.White, FlxG.width * 0.5f, FlxG.height * HudAlpha - m_txtCongratz.height * 0.5f, 3, 0, 1);
                
                m_txtPressPAR.text = BELLERO.Managers.BTM.TextDataBase.Instance.getText("TXT_PRESS_ANYTHING");
                m_txtPressPAR.x = FlxG.width * 0.5f - m_txtPress.width * 0.5f;
                m_txtPressPAR.y = FlxG.height * 0.85f - m_txtPress.height * 0.5f;

                m_txtPressPAR.scale = 1.5f;

                BELLERO.Tween.TweenManager tweener = m_contoller.Level.TweenManager;
                tweener.ToAlpha(m_txtCongratzPAR, 1.0f, 0.8f, BELLERO.Tween.EaseType.EASE_OUTBOUNCE);
                tweener.ToAlpha(m_txtPressPAR, 1.0f, 0.8f, BELLERO.Tween.EaseType.EASE_OUTBOUNCE);
                // The second press-text tween starts after 1 s and loops its alpha between full
                // and HudAlpha.
                tweener.ToAlpha(m_txtPressPAR, HudAlpha, 1.0f, BELLERO.Tween.EaseType.EASE_INOUTSIN, 1.0f, BELLERO.Tween.LoopType.Loop);

                // From here update accepts a key press; steps still running keep consuming stock
                // in the background.
                m_bWaitForKeyPAR = true;
            }
				
            // black and white star reveal
            if (m_numShakeLeft >= 0)
            {
                if (m_scalePAR > 1)
                {
                    if (m_bUseScaleAnim)
                    {
                        m_hudStarPARForeground.scale = 0.9f;
                    }

                    // Past PAR the revealed fraction stays at 1 and every further step uses the
                    // quick over-PAR duration.
                    m_scalePAR = 1;
                    m_timeShake = m_scaleTimeOverPar;
                }

                if (!(_delay > 0))
                {
                    // Each real step takes one collectable from the player's stock, so the
                    // counters elsewhere drop in step with the animation.
                    m_contoller.decreaseCollectableStock();

                    if (!m_bUseScaleAnim)
                    {
                        // Default path pops the star: it drops to 0.9 and bounces back to 1 over
                        // the step time, while its alpha follows the revealed fraction, e.g. half
                        // revealed gives 0.19 * 0.5 + 1 * 0.5 = 0.595.
                        m_hudStarPARForeground.scale = 0.9f;
                    }
                }

                if (m_bUseScaleAnim)
                {
                    // Scale-anim path tweens the star to the revealed fraction itself, so it grows
                    // visibly one step at a time.
                    m_contoller.Level.TweenManager.ToScale(m_hudStarPARForeground, new Vector2(m_scalePAR), m_timeShake, BELLERO.Tween.EaseType.EASE_OUTBOUNCE, _delay,
                        tweenCompleteCallbackPAR);
                    m_hudStarPARForeground.scale = 0.0f;
                }
                else
                {
                    m_contoller.Level.TweenManager.ToScale(m_hudStarPARForeground, new Vector2(1.0f), m_timeShake, BELLERO.Tween.EaseType.EASE_OUTBOUNCE, _delay, 
                        tweenCompleteCallbackPAR);

                    m_colorGrayLerp = (1.0f-m_scalePAR) * m_colorGrayBeg + m_scalePAR * m_colorGrayEnd;
                    m_hudStarPARForeground.alpha = m_colorGrayLerp;
                }

                // does the sound
                if (!m_bWaitForKeyPAR)
                {
                    m_contoller.Level.BlocSoundManager.triggerBlocSoundEvent(BELLERO.Managers.BTM.BlocksSoundsManager.eBlocSoundEvent.eBlocSoundEvent_BlockBreak, m_contoller.Owner);
                }
            }
            // shine star
            else
            {
                // Chain finished: pulse the star between its scale and 1.1 and rock it between +2
                // and -2 degrees, both looping until the screen changes.
                m_hudStarPARBackground.visible = false;
                
                float time = 0.8f;
                m_contoller.Level.TweenManager.ToScale(m_hudStarPARForeground, new Vector2(1.1f), time, BELLERO.Tween.EaseType.EASE_INOUTSIN, 0.0f, BELLERO.Tween.LoopType.PingPong);
                m_contoller.Level.TweenManager.ToAngle(m_hudStarPARForeground, 2.0f, time, BELLERO.Tween.EaseType.EASE_INOUTSIN, 0.0f);
                m_contoller.Level.TweenManager.ToAngle(m_hudStarPARForeground, -2.0f, time, BELLERO.Tween.EaseType.EASE_INOUTSIN, time, BELLERO.Tween.LoopType.PingPong);
            }
        }

        /// <summary>
        /// Ends the PAR result: when a new record was shown and a first-time BTM reveal follows,
        /// the black cover fades in over 0.5 s to hide the PAR scene; then the BTM result starts,
        /// also when no PAR screen was shown at all.
        /// </summary>
        protected void _parDone()
        {
            if(m_contoller.PAR_NewRecord)
            {
                if (m_contoller.BTM_Found && !m_bBTM_alreadyFound)
                {
                    m_hudForegroundPAR.alpha = 0;
                    m_hudForegroundPAR.visible = true;

                    m_contoller.Level.TweenManager.ToAlpha(m_hudForegroundPAR, 1.0f, 0.5f, BELLERO.Tween.EaseType.EASE_INOUTSIN, 0.0f);
                }
            }
            
            enterNewMode(PlayerBehaviour.ePlayerMode.ePlayerMode_ShowLevelResultBTM);
        }

        /// <summary>
        /// Builds the BTM reveal when the BTM was found in this play for the first time, otherwise
        /// marks the result done at once. Timeline: 0 to 2 s the chest moves to centre as the
        /// backdrop fades in; 2.2 s the frame pops from 1.2 to 1; 2.5 s the spinning circle grows
        /// and appears; 3 s the chest fades; 3.5 s the item fades and bounces in; 4.5 s texts fade
        /// in; 6.5 s the press text appears and from 7 s pulses.
        /// </summary>
        protected void _buildShowResultTweens()
		{
            if (m_contoller.BTM_Found && !m_bBTM_alreadyFound)
            {
                m_hudBTM.color = Color.White;
                m_hudBTM.scrollFactor = Vector2.Zero;
                m_contoller.Level.TweenManager.ToPosition(m_hudChestBTM, new Vector2(FlxG.width * 0.5f, FlxG.height * 0.5f), 2.0f, BELLERO.Tween.EaseType.EASE_INOUTSIN, 0.0f);

                // background appears
                m_hudBackgroundBTM.alpha = 0.0f;
                m_hudBackgroundBTM.visible = true;
                m_contoller.Level.TweenManager.ToAlpha(m_hudBackgroundBTM, 1.0f, 2.0f, BELLERO.Tween.EaseType.EASE_INOUTSIN, 0.0f);

                m_contoller.Level.TweenManager.TriggerTracks("bonus01", null, 1.0f, 3.0f);

                // frame
                m_frame.visible = true;
                m_frame.alpha = 0;
                m_frame.x = FlxG.width * 0.5f - m_frame.width * 0.5f;
                m_frame.y = FlxG.height * 0.5f - m_frame.height * 0.5f;
                m_frame.scale = 1.2f;
                m_contoller.Level.TweenManager.ToAlpha(m_frame, 1.0f, 0.1f, BELLERO.Tween.EaseType.EASE_INOUTSIN, 2.2f);
                m_contoller.Level.TweenManager.ToScale(m_frame, new Vector2(1.0f), 0.2f, BELLERO.Tween.EaseType.EASE_OUTBOUNCE, 2.2f);

                // perfect circle
                m_perfectCircle.alpha = 0;
                m_perfectCircle.visible = true;
                m_perfectCircle.scrollFactor = Vector2.Zero;
                m_perfectCircle.x = FlxG.width * 0.5f - m_perfectCircle.width * 0.5f;
                m_perfectCircle.y = FlxG.height * 0.5f - m_perfectCircle.height * 0.5f;

                // One full turn every 10 s, looping for as long as the circle is shown.
                m_contoller.Level.TweenManager.ToAngle(m_perfectCircle, -360, 10, BELLERO.Tween.EaseType.EASE_LINEAR, 0, BELLERO.Tween.LoopType.Loop);
                m_contoller.Level.TweenManager.ToScale(m_perfectCircle, new Vector2(2.5f), 1.2f, BELLERO.Tween.EaseType.EASE_INOUTSIN, 2.5f);
                m_contoller.Level.TweenManager.ToAlpha(m_perfectCircle, 0.8f, 0.2f, BELLERO.Tween.EaseType.EASE_INOUTSIN, 2.5f);

                // fade out chest closed
                m_contoller.Level.TweenManager.ToAlpha(m_hudChestBTM, 0, 0.5f, BELLERO.Tween.EaseType.EASE_INOUTSIN, 3.0f);

                // fade in revealed item
                m_hudBTM.scale = 0;
                // The item starts invisible at scale 0 in the screen centre so its fade and bounce
                // at 3.5 s replace the fading chest.
                m_hudBTM.alpha = 0.0f;
                m_hudBTM.scrollFactor = Vector2.Zero;
                m_hudBTM.visible = true;                
                m_hudBTM.x = FlxG.width * ShowResultChestPosPercX - m_hudBTM.width * 0.5f;
                m_hudBTM.y = FlxG.height * ShowResultChestPosPercY - m_hudBTM.height*0.5f;                

                m_contoller.Level.TweenManager.ToAlpha(m_hudBTM, 1.0f, 0.8f, BELLERO.Tween.EaseType.EASE_INOUTSIN, 3.5f);
                m_contoller.Level.TweenManager.ToScale(m_hudBTM, new Vector2(1), 1.2f, BELLERO.Tween.EaseType.EASE_OUTBOUNCE, 3.5f);

                // texts
                m_txtCongratz.visible = true;
                m_txtInfo.visible = true;
                m_txtPress.visible = true;

                // fade text
                m_txtCongratz.alpha = 0.0f;
                m_txtInfo.alpha = 0.0f;
                m_txtPress.alpha = 0.0f;

                BELLERO.Managers.BTM.LevelInfo li = BELLERO.Managers.BTM.LevelDataBase.Instance.getLevelInfo(m_contoller.Level);

                // The TM text appears only when the level's BTM has a non-empty tm id; its fade is
                // then scheduled with the title.
                if (li != null && li.BTM.tmID() != null && li.BTM.tmID().Length > 0)
                {
                    m_txtTM.changeText(BELLERO.Managers.BTM.TextDataBase.Instance.getText(li.BTM.tmID()));
                    m_txtTM.visible = true;
                    m_txtTM.changeAlpha(0);
                }
                else
                {
                    m_txtTM.visible = false;
                }

                m_txtCongratz.text = BELLERO.Managers.BTM.TextDataBase.Instance.getText("TXT_FOUND_BTM");
                // Info line shows the BTM's game name, or stays empty without level info.
                m_txtInfo.text = (li != null) ? li.BTM.GameName : "";
                m_txtPress.text = BELLERO.Managers.BTM.TextDataBase.Instance.getText("TXT_PRESS_ANYTHING");

                m_txtCongratz.x = FlxG.width * 0.5f - m_txtCongratz.width * 0.5f;
                m_txtInfo.x = FlxG.width * 0.5f - m_txtInfo.width * 0.5f;
                m_txtPress.x = FlxG.width * 0.5f - m_txtPress.width * 0.5f;

                m_txtCongratz.y = FlxG.height * HudAlpha - m_txtCongratz.height * 0.5f;
                m_txtInfo.y = FlxG.height * 0.75f - m_txtInfo.height * 0.5f;
                m_txtPress.y = FlxG.height * 0.85f - m_txtPress.height * 0.5f;

                m_txtCongratz.scale = 3;
                m_txtInfo.scale = 3;
                m_txtPress.scale = 1.5f;

                m_contoller.Level.TweenManager.ToAlpha(m_txtCongratz, 1.0f, 0.8f, BELLERO.Tween.EaseType.EASE_OUTBOUNCE, 4.5f);
                if (m_txtTM.visible)
                {
                    m_contoller.Level.TweenManager.ToAlpha(m_txtTM, 1.0f, 0.8f, BELLERO.Tween.EaseType.EASE_OUTBOUNCE, 4.5f);
                }

                // The info fade's completion enables the key wait and checks BTM achievements, so
                // no key can end the reveal before 4.5 + 0.8 = 5.3 s.
                m_contoller.Level.TweenManager.ToAlpha(m_txtInfo, 1.0f, 0.8f, BELLERO.Tween.EaseType.EASE_OUTBOUNCE, 4.5f, 
                    tweenShowResultDone);

                m_contoller.Level.TweenManager.ToAlpha(m_txtPress, 1.0f, 0.8f, BELLERO.Tween.EaseType.EASE_OUTBOUNCE, 5.0f + 1.5f);
                m_contoller.Level.TweenManager.ToAlpha(m_txtPress, HudAlpha, 1.0f, BELLERO.Tween.EaseType.EASE_INOUTSIN, 5.5f+1.5f, BELLERO.Tween.LoopType.Loop);

                // Cleared so callers keep waiting until update sees a key after the reveal.
                m_bDisplayResultBTMDone = false;
            }
            else
            {
                m_bDisplayResultBTMDone = true;
            }
		}
		
		/// <summary>
		/// Runs when the info text has faded in: allows update to end the reveal and checks BTM
		/// achievements once.
		/// </summary>
		protected void tweenShowResultDone(object _sender, System.EventArgs _e)
		{
            m_bWaitForKeyDisplayBTMDone = true;
            _checkAchivementBTM();
		}

        /// <summary>
        /// Main-mode achievements for a new BTM: milestones unlock only at exactly 1, 10, 20 or 40
        /// found in the level group, a set achievement unlocks when this BTM belongs to a set whose
        /// members are all done, then the completion check runs.
        /// </summary>
        protected void _checkAchivementBTM()
        {
            if (GameVars.GameMode() == GameMode.GameMode_Main)
            {
                BELLERO.Managers.BTM.LevelGroup levelgroup = m_contoller.Level.Group;
                if (levelgroup != null)
                {
                    int numBTMFound = levelgroup.getBTMFoundNumber();
                    if (numBTMFound == 1)
                    {
                        BELLERO.Managers.BTM.AchievementManager.Instance().unlockAchievement("ACH_FIRST_BTM");
                    }
                    else if (numBTMFound == 10)
                    {
                        BELLERO.Managers.BTM.AchievementManager.Instance().unlockAchievement("ACH_10_BTM");
                    }
                    else if (numBTMFound == 20)
                    {
                        BELLERO.Managers.BTM.AchievementManager.Instance().unlockAchievement("ACH_20_BTM");
                    }
                    else if (numBTMFound == 40)
                    {
                        BELLERO.Managers.BTM.AchievementManager.Instance().unlockAchievement("ACH_40_BTM");
                    }                    

                    BELLERO.Managers.BTM.LevelInfo currli = levelgroup.getLevelInfoOrNil(m_contoller.Level);
                    if (currli != null && currli.BTM != null)
                    {
                        string btmid = currli.BTM.ID();
                        // Only the set containing this level's BTM is checked, and the sets are
                        // tested in order, so at most one set is considered per call.
                        if (ACH_FrenchConnexionBTM.Contains(btmid))
                        {
                            if(!BELLERO.Managers.BTM.AchievementManager.Instance().isAchievementUnlocked("ACH_FRENCH_TOUCH")
                                && levelgroup.hasBTMdone(ACH_FrenchConnexionBTM))
                            {
                                BELLERO.Managers.BTM.AchievementManager.Instance().unlockAchievement("ACH_FRENCH_TOUCH");
                            }
                        }
                        else if (ACH_B_T_M.Contains(btmid))
                        {
                            if (!BELLERO.Managers.BTM.AchievementManager.Instance().isAchievementUnlocked("ACH_B_T_M")
                                && levelgroup.hasBTMdone(ACH_B_T_M))
                            {
                                BELLERO.Managers.BTM.AchievementManager.Instance().unlockAchievement("ACH_B_T_M");
                            }
                        }
                    }
                }
                _checkOneHundredAchievement();
            }
        }

        /// <summary>
        /// Main-mode PAR achievements: the green star, star milestones at exactly 10, 20 or 40, and
        /// the completion check when no first-time BTM reveal follows; after such a reveal
        /// _checkAchivementBTM runs that check instead.
        /// </summary>
        protected void _checkAchivementPAR()
        {
            if (GameVars.GameMode() == GameMode.GameMode_Main)
            {
                BELLERO.Managers.BTM.LevelGroup levelgroup = m_contoller.Level.Group;
                if (levelgroup != null)
                {
                    int numPARFound = levelgroup.getPARFoundNumber();

                    if (m_bGreenStar)
                    {
                        BELLERO.Managers.BTM.AchievementManager.Instance().unlockAchievement("ACH_GREEN_STAR");
                    }

                    if (numPARFound == 10)
                    {
                        BELLERO.Managers.BTM.AchievementManager.Instance().unlockAchievement("ACH_10_STARS");
                    }
                    else if (numPARFound == 20)
                    {
                        BELLERO.Managers.BTM.AchievementManager.Instance().unlockAchievement("ACH_20_STARS");
                    }
                    else if (numPARFound == 40)
                    {
                        BELLERO.Managers.BTM.AchievementManager.Instance().unlockAchievement("ACH_40_STARS");
                    }
                }

                if(!m_contoller.BTM_Found || m_bBTM_alreadyFound)
                {
                    _checkOneHundredAchievement();
                }                
            }
        }

        /// <summary>
        /// Called after a line scan: the X/LT and Y prompts depend on the spawner's scan state.
        /// </summary>
        public void onLineScanDone()
        {
            _hudX_LT();
            _hudY();
        }

        /// <summary>
        /// Called when the puzzle cursor moves: the A prompt depends on whether the current cursor
        /// pose is available.
        /// </summary>
        public void onPuzzleCursorMove()
        {
            _hudA();
        }

        /// <summary>
        /// Arrows are shown only in camera mode and hidden in every other mode.
        /// </summary>
        protected void _hudArrows()
        {
            for (int i=0; i<m_arrows.Length; i++)
            {
                m_arrows[i].visible = (m_contoller.PlayMode == PlayerBehaviour.ePlayerMode.ePlayerMode_Camera);
            }	
        }

        /// <summary>
        /// The A panel stays visible in both states: available shows the on animation untinted with
        /// the A key colour, unavailable the off animation tinted m_unvailableColor.
        /// </summary>
        protected void _hudA()
        {
            if (m_contoller.BlocSpawner.cursorPoseAvailable())
            {
                m_hudA.visible = true;
                m_hudA.play("a_puzz_on");
                m_hudA.color = Color.White;
                
                _setVisibility(m_hud_A_Alone, m_hud_A_AloneKeyText, m_hudA.visible);
                _setColor(m_hud_A_Alone, m_hud_A_AloneKeyText, m_hudA.color, m_hud_A_AloneKeyTextColor );
            }
            else
            {
                m_hudA.visible = true;
                m_hudA.play("a_puzz_off");
                m_hudA.color = m_unvailableColor;

                _setVisibility(m_hud_A_Alone, m_hud_A_AloneKeyText, m_hudA.visible);
                _setColor(m_hud_A_Alone, m_hud_A_AloneKeyText, m_hudA.color, m_unvailableColor);
            }
        }

        /// <summary>
        /// Same pattern as _hudA, driven by whether the spawner can undo.
        /// </summary>
        protected void _hudB()
        {            
            if (m_contoller.BlocSpawner.canUndo())
            {
                m_hudB.visible = true;
                m_hudB.play("b_puzz_on");
                m_hudB.color = Color.White;

                _setVisibility(m_hud_B_Alone, m_hud_B_AloneKeyText, m_hudB.visible);
                _setColor(m_hud_B_Alone, m_hud_B_AloneKeyText, m_hudB.color, m_hud_B_AloneKeyTextColor);
            }
            else
            {
                m_hudB.visible = true;
                m_hudB.play("b_puzz_off");
                m_hudB.color = m_unvailableColor;

                _setVisibility(m_hud_B_Alone, m_hud_B_AloneKeyText, m_hudB.visible);
                _setColor(m_hud_B_Alone, m_hud_B_AloneKeyText, m_hudB.color, m_unvailableColor);
            }
        }

        /// <summary>
        /// Move mode shows the LT prompt when camera mode is allowed and hides it otherwise; camera
        /// mode shows LT tinted unavailable; bloc mode shows the X prompt when lines are allowed,
        /// on or off by destroy-scan availability, and hides it otherwise. Other modes leave the
        /// panel as it is.
        /// </summary>
        protected void _hudX_LT()
        {
            if (m_contoller.PlayMode == PlayerBehaviour.ePlayerMode.ePlayerMode_Move)
            {
                if (!GameVars.CanGoCameraMode())
                {
                    m_hudX_LT.visible = false;
                    _setVisibility(m_hud_X_Alone, m_hud_X_AloneKeyText, false);
                    _setVisibility(m_hud_LT_Alone, m_hud_LT_AloneKeyText, false);
                }
                else
                {
                    m_hudX_LT.visible = true;
                    m_hudX_LT.play("lt_move");
                    m_hudX_LT.color = Color.White;

                    _setVisibility(m_hud_X_Alone, m_hud_X_AloneKeyText, false);
                    _setVisibility(m_hud_LT_Alone, m_hud_LT_AloneKeyText, true);
                    
                    _setColor(m_hud_X_Alone, m_hud_X_AloneKeyText, m_hudX_LT.color, m_hud_X_AloneKeyTextColor);                    
                    _setColor(m_hud_LT_Alone, m_hud_LT_AloneKeyText, m_hudX_LT.color, m_hud_LT_AloneKeyTextColor);
                }
            }
            else if (m_contoller.PlayMode == PlayerBehaviour.ePlayerMode.ePlayerMode_Camera)
            {
                m_hudX_LT.visible = true;
                m_hudX_LT.play("lt_move");
                m_hudX_LT.color = m_unvailableColor;

                _setVisibility(m_hud_X_Alone, m_hud_X_AloneKeyText, false);
                _setVisibility(m_hud_LT_Alone, m_hud_LT_AloneKeyText, true);

                _setColor(m_hud_X_Alone, m_hud_X_AloneKeyText, m_hudX_LT.color, m_unvailableColor);
                _setColor(m_hud_LT_Alone, m_hud_LT_AloneKeyText, m_hudX_LT.color, m_unvailableColor);
            }
            else if (m_contoller.PlayMode == PlayerBehaviour.ePlayerMode.ePlayerMode_Bloc)
            {
                if (GameVars.PlayerCanDoLines > 0)
                {
                    if (m_contoller.BlocSpawner.isDestroyScanAvailable())
                    {
                        m_hudX_LT.visible = true;
                        m_hudX_LT.play("x_puzz_on");
                        m_hudX_LT.color = Color.White;

                        _setVisibility(m_hud_X_Alone, m_hud_X_AloneKeyText, true);
                        _setVisibility(m_hud_LT_Alone, m_hud_LT_AloneKeyText, false);

                        _setColor(m_hud_X_Alone, m_hud_X_AloneKeyText, m_hudX_LT.color, m_hud_X_AloneKeyTextColor);
                        _setColor(m_hud_LT_Alone, m_hud_LT_AloneKeyText, m_hudX_LT.color, m_hud_LT_AloneKeyTextColor);
                    }
                    else
                    {
                        m_hudX_LT.visible = true;
                        m_hudX_LT.play("x_puzz_off");
                        m_hudX_LT.color = m_unvailableColor;

                        _setVisibility(m_hud_X_Alone, m_hud_X_AloneKeyText, true);
                        _setVisibility(m_hud_LT_Alone, m_hud_LT_AloneKeyText, false);

                        _setColor(m_hud_X_Alone, m_hud_X_AloneKeyText, m_hudX_LT.color, m_unvailableColor);
                        _setColor(m_hud_LT_Alone, m_hud_LT_AloneKeyText, m_hudX_LT.color, m_unvailableColor);
                    }
                }
                else
                {
                    m_hudX_LT.visible = false;
                    _setVisibility(m_hud_X_Alone, m_hud_X_AloneKeyText, false);
                    _setVisibility(m_hud_LT_Alone, m_hud_LT_AloneKeyText, false);
                }
            }
        }

        /// <summary>
        /// Sets bar visibility without re-laying it. The tetromino counter shows in bloc mode, or
        /// in move mode with collectables left. A material shows when the counter shows and it has
        /// stock, or when it has a need outside camera mode, and its need counter shows on need
        /// outside camera mode; in camera mode everything here is hidden.
        /// </summary>
        protected void _hudMaterialBar()
        {
            bool bVisibleTetrominos = (m_contoller.PlayMode == PlayerBehaviour.ePlayerMode.ePlayerMode_Move && m_contoller.NumCollectableLeft > 0)
                                    || (m_contoller.PlayMode == PlayerBehaviour.ePlayerMode.ePlayerMode_Bloc);
            bool isModeCamera = (m_contoller.PlayMode == PlayerBehaviour.ePlayerMode.ePlayerMode_Camera);
            bool bVisible = false;
            bool numNeededValueVisible = false;
            bool numValueMatVisible = false;
            bool neededVisible = false;
            for (int i=0; i<m_iconMat.Length; i++)
            {
                numNeededValueVisible = m_contoller.getCollectableNeededAmount(i) > 0;
                numValueMatVisible = m_contoller.getCollectableAmount(i) > 0;
                bVisible = (bVisibleTetrominos && numValueMatVisible != false) || (numNeededValueVisible && !isModeCamera);
                neededVisible = numNeededValueVisible && !isModeCamera;

                m_iconMat[i].visible = bVisible;
                m_backgroundBlocbar[i].visible = bVisible;

                m_txtCounter[i].visible = bVisible;
                m_txtCounterNeeded[i].visible = neededVisible;
            }

            m_hudTetromino.visible = bVisibleTetrominos;
            m_hudTetrominoText.visible = bVisibleTetrominos;
        }

        /// <summary>
        /// Move mode shows Y only when puzzles are allowed; camera mode shows it tinted
        /// unavailable; bloc mode shows it on unless the spawner is scanning or destroying. The
        /// glyph copies the panel's colour each time.
        /// </summary>
        protected void _hudY()
        {
            if (m_contoller.PlayMode == PlayerBehaviour.ePlayerMode.ePlayerMode_Move)
            {
                m_hudY.visible = GameVars.PlayerCanDoPuzzle > 0;
                m_hudY.play("y_move");
                m_hudY.color = Color.White;

                _setVisibility(m_hud_Y_Alone, m_hud_Y_AloneKeyText, m_hudY.visible);
                m_hud_Y_Alone.color = m_hudY.color;
            }
            else if (m_contoller.PlayMode == PlayerBehaviour.ePlayerMode.ePlayerMode_Camera)
            {
                m_hudY.visible = true;
                m_hudY.play("y_move");
                m_hudY.color = m_unvailableColor;

                _setVisibility(m_hud_Y_Alone, m_hud_Y_AloneKeyText, m_hudY.visible);
                m_hud_Y_Alone.color = m_hudY.color;
            }
            else if (m_contoller.PlayMode == PlayerBehaviour.ePlayerMode.ePlayerMode_Bloc)
            {
                if (!m_contoller.BlocSpawner.isScanningOrDestoring())
                {
                    m_hudY.visible = true;
                    m_hudY.play("y_puzz_on");
                    m_hudY.color = Color.White;

                    _setVisibility(m_hud_Y_Alone, m_hud_Y_AloneKeyText, m_hudY.visible);
                    m_hud_Y_Alone.color = m_hudY.color;
                }
                else
                {
                    m_hudY.visible = true;
                    m_hudY.play("y_puzz_off");
                    m_hudY.color = m_unvailableColor;

                    _setVisibility(m_hud_Y_Alone, m_hud_Y_AloneKeyText, m_hudY.visible);
                    m_hud_Y_Alone.color = m_hudY.color;
                }
            }
        }

        /// <summary>
        /// Applies visibility to the button glyph sprite only.
        /// </summary>
        protected void _setVisibility(FlxSprite _spriteButton, FlxText _textOrNil, bool _bVisible)
        {
            _spriteButton.visible = _bVisible;
        }

        /// <summary>
        /// Applies the button colour to the glyph sprite only.
        /// </summary>
        protected void _setColor(FlxSprite _spriteButton, FlxText _textOrNil, Color _colorButton, Color _colorText)
        {
            _spriteButton.color = _colorButton;
        }

        /// <summary>
        /// The chest shows when the BTM was found in this play for the first time, the item icon
        /// when it was found and already known, neither before it is found; the small star is then
        /// repositioned beside whichever shows.
        /// </summary>
        protected void _updateChestOrBTM_visibility()
        {            
            m_hudChestBTM.visible = m_contoller.BTM_Found && !m_bBTM_alreadyFound;
            m_hudBTM.visible = m_contoller.BTM_Found && m_bBTM_alreadyFound;
            _positionnateHudPar();
        }

        /// <summary>
        /// Bloc mode: all four panels and the X glyph are shown first, then the refreshers give
        /// each panel its on or off look, so the two halves must run in this order.
        /// </summary>
        protected void _enterBlocModeUpdate()
        {
            m_hudA.visible = true;
            m_hudB.visible = true;
            m_hudY.visible = true; // always true
            m_hudX_LT.visible = true;
            
            _setVisibility(m_hud_LT_Alone, m_hud_LT_AloneKeyText, false);
            _setVisibility(m_hud_X_Alone, m_hud_X_AloneKeyText, true);
            _setVisibility(m_hud_Y_Alone, m_hud_Y_AloneKeyText, m_hudY.visible);
            _setVisibility(m_hud_A_Alone, m_hud_A_AloneKeyText, m_hudA.visible);            
            _setVisibility(m_hud_B_Alone, m_hud_B_AloneKeyText, m_hudB.visible);

            _hudA();
            _hudB();
            _hudY();
            _hudX_LT();

            _updateChestOrBTM_visibility();
        }

        /// <summary>
        /// Move mode: hides A and B, shows LT, lets _hudY and _hudX_LT hide Y or LT when the action
        /// is not allowed, then reapplies arrows, which hide, and bar visibility.
        /// </summary>
        protected void _enterMoveModeUpdate()
        {
            // remove puzzle buttons
            m_hudA.visible = false;
            m_hudB.visible = false;
            m_hudY.visible = true; // always true
            m_hudX_LT.visible = true;
            
            _setVisibility(m_hud_LT_Alone, m_hud_LT_AloneKeyText, true );
            _setVisibility(m_hud_X_Alone, m_hud_X_AloneKeyText, false);
            _setVisibility(m_hud_Y_Alone, m_hud_Y_AloneKeyText, m_hudY.visible);
            _setVisibility(m_hud_A_Alone, m_hud_A_AloneKeyText, m_hudA.visible);
            _setVisibility(m_hud_B_Alone, m_hud_B_AloneKeyText, m_hudB.visible);

            _hudY();
            _hudX_LT();
            _hudArrows();
            _hudMaterialBar();

            _updateChestOrBTM_visibility();
        }

        /// <summary>
        /// Camera mode: hides every panel and glyph, shows the arrows and hides the material bar.
        /// </summary>
        protected void _enterCameraModeUpdate()
        {
            // all puzzle push buttons disapear
            m_hudA.visible = false;
            m_hudB.visible = false;
            m_hudY.visible = false;
            m_hudX_LT.visible = false;

            _setVisibility(m_hud_LT_Alone, m_hud_LT_AloneKeyText, false);
            _setVisibility(m_hud_X_Alone, m_hud_X_AloneKeyText, false);
            _setVisibility(m_hud_Y_Alone, m_hud_Y_AloneKeyText, m_hudY.visible);
            _setVisibility(m_hud_A_Alone, m_hud_A_AloneKeyText, m_hudA.visible);
            _setVisibility(m_hud_B_Alone, m_hud_B_AloneKeyText, m_hudB.visible);
            
            _hudArrows();
            _hudMaterialBar();

            _updateChestOrBTM_visibility();
        }

        protected void _syncPuzzleGauge()
        {
		}
		#endregion		
    }
}
