/*
 * Runs two screen-wide scan sprites across the visible part of the level's block grid. The green
 * scan finds horizontal runs of actors that reach the run-length threshold, and the destroy scan
 * then sweeps over those runs and explodes them, pausing at each hit. launchLineScanner takes the
 * visible grid rectangle, clears stale flags and flags the runs, preparing pooled number texts for
 * each run. Each frame, update moves the active sprite by elapsed time, and
 * _updateBlocDependingScanTypeAndSense acts on the grid columns the sprite crossed since the last
 * frame. When the green scan ends, it copies its line count and raises LineScanDone, after which
 * launchDestroyScanner can start from Off if at least one line was found. Actor flags (InALine,
 * LastActorInALine, MustBlink, MarkAsDestroyed) and the grid bounds stored at launch are the state
 * the phases share.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using org.flixel;

using BELLERO.Managers.BTM;
using BELLERO.Tween;
using BELLERO.Util;

namespace BELLERO.BTM {
  /// <summary>
  /// Owned by a level; the caller must call update every frame, and use launchLineScanner before
  /// launchDestroyScanner, because the destroy pass only acts on actors the green pass flagged.
  /// </summary>
  internal class LineScanner {
    #region Vars
    #region Members
    /// <summary>
    /// Bounds of the blink alpha: the cosine wave in _updateBlinking is remapped into this range,
    /// so blinking actors never drop below 30% opacity.
    /// </summary>
    protected const float m_minAlphaBlink			 = 0.3f;
    protected const float m_maxAlphaBlink			 = 1.0f;

    /// <summary>
    /// The sweep starts and ends this far off screen so the band fully enters and leaves; the right
    /// end adds RightMargin, so a horizontal sweep runs from -256 to width + 512.
    /// </summary>
    private const float Margin                       = 256.0f;
    private const float RightMargin                  = 256.0f;

    private LineScanDoneDelegate m_lineScanDone;
    /// <summary>
    /// Subscribers are added and removed without a lock: the combined delegate is swapped in with
    /// CompareExchange, and the loop retries if another thread replaced the delegate between the
    /// read and the swap.
    /// </summary>
    public event LineScanDoneDelegate LineScanDone {
      add {
        LineScanDoneDelegate subscribers = m_lineScanDone;
        LineScanDoneDelegate orig;
        do {
          orig = subscribers;
          LineScanDoneDelegate updated = (LineScanDoneDelegate)System.Delegate.Combine (orig, value);
          subscribers = System.Threading.Interlocked.CompareExchange<LineScanDoneDelegate> (ref m_lineScanDone, updated, orig);
        } while (subscribers != orig);
      }
      remove {
        LineScanDoneDelegate subscribers = m_lineScanDone;
        LineScanDoneDelegate orig;
        do {
          orig = subscribers;
          LineScanDoneDelegate updated = (LineScanDoneDelegate)System.Delegate.Remove (orig, value);
          subscribers = System.Threading.Interlocked.CompareExchange<LineScanDoneDelegate> (ref m_lineScanDone, updated, orig);
        } while (subscribers != orig);
      }
    }

    /// <summary>
    /// Sweep direction; horizontal senses move the sprite on x and vertical senses move it on y.
    /// </summary>
    protected enum eScanSense {
      eScanSense_LeftRight,
      eScanSense_RightLeft,
      eScanSense_TopBottom,
      eScanSense_BottomTop,
    }
    private eScanSense m_scanLineSense               = eScanSense.eScanSense_LeftRight;
    private eScanSense m_destroyLineSense            = eScanSense.eScanSense_LeftRight;

    /// <summary>
    /// Green scan: Off, ScanningLine, ScanningLineShowResult, Off. Destroy scan: Off,
    /// DestroyingLine alternating with DestroyingLinePausing, DestroyingLineShowResult, Off. Each
    /// ShowResult state lasts exactly one update.
    /// </summary>
    public enum eScanState {
      eScanState_Off	,
      eScanState_ScanningLine,
      eScanState_DestroyingLine,
      eScanState_DestroyingLinePausing,
      eScanState_ScanningLineShowResult,
      eScanState_DestroyingLineShowResult,
    }
    protected eScanState m_state                    = eScanState.eScanState_Off;
    /// <summary>
    /// Holds the state at the start of the latest update, so callers can compare it with ScanState
    /// to detect a transition in that frame.
    /// </summary>
    protected eScanState m_stateOld                 = eScanState.eScanState_Off;
    public eScanState ScanState {get {return m_state;}}
    public eScanState ScanStateOld {get {return m_stateOld;}}

    /// <summary>
    /// The blink phase grows by elapsed seconds times this speed, in radians; at 10 one full blink
    /// lasts 2π/10, about 0.63 s.
    /// </summary>
    protected double m_blinkSpeed                   = 10;
    protected double m_blinkTimeElapsed				= 0;
    protected float m_alphaBlink                    = 1.0f;
    /// <summary>
    /// Each destroy sweep starts with a 0.2 s pause per hit; every finished pause multiplies the
    /// next one by the accel factor, down to 0.02 s. At 0.85 this gives 0.2, 0.17, 0.1445, … and
    /// the floor is reached after about 15 pauses.
    /// </summary>
    protected float m_timePausingMax				= 0.2f;
    protected float m_timePausingMaxBegin			= 0.2f;
    protected float m_timePausingMaxEnd				= 0.02f;
    protected float m_timePausingAccelFactor		= 0.85f;
    protected float m_timePausingElapsed			= 0f;

    /// <summary>
    /// Sweep end points in screen coordinates, read from FlxG sizes when the scanner is
    /// constructed.
    /// </summary>
    private float	m_positionRight					= FlxG.width + LineScanner.Margin + LineScanner.RightMargin;
    private float	m_positionLeft					= -LineScanner.Margin;
    private float	m_positionTop					= -LineScanner.Margin;
    private float	m_positionBot					= FlxG.height + LineScanner.Margin;
    /// <summary>
    /// Destroy sweep duration in seconds; the green sweep uses this value multiplied by
    /// GreenScanSpeed.
    /// </summary>
    private float	m_LineScanTimeMax				= 1f;

    protected FlxGroup m_layer;
    protected Level m_level;
    private FlxSprite m_DBG_min;
    private FlxSprite m_DBG_max;
    private float	m_timeElapsed                   = 0;
    private float	m_percentageProgression         = 0;

    private static float TweenTextMaxScale = 5.0f;
    private static float TweenTextTweenTotalDuration = 0.5f;
    private int m_indexPanSound = 0;

    /// <summary>
    /// Inclusive grid bounds of the screen area, set at green-scan launch and reused by blinking,
    /// flagging and both sweeps; line ids grow upward.
    /// </summary>
    private int m_blocMgrLineIdMin = 0;
    private int m_blocMgrLineIdMax = 0;
    private int m_blocMgrColIdMin = 0;
    private int m_blocMgrColIdMax = 0;

    /// <summary>
    /// Current and previous grid column and line under the sweep; -1 until the first sweep step.
    /// </summary>
    private int	m_scanColId = -1;
    private int	m_scanColOld = -1;
    private int	m_scanLineId = -1;
    private int	m_scanLineOld = -1;

    private FlxSprite m_dbgVisualLineScan;
    private FlxSprite m_dbgVisualDestroyScan;

    /// <summary>
    /// m_numLine counts runs found at the latest green launch; m_numLineScanned gets that value
    /// only when the green sweep ends and feeds NumLineScanned and the four-line achievement check.
    /// </summary>
    private int m_numLine = 0;
    private int m_numLineScanned;

    /// <summary>
    /// Thirty texts are created once. m_toTween holds texts prepared for a run but not yet reached
    /// by the green sweep, with their grid coordinates kept in x and y as a lookup key. m_inTween
    /// holds texts that are visible and tweening.
    /// </summary>
    private Stack<FlxText> m_poolText= new Stack<FlxText>(30);
    private List<FlxText> m_toTween = new List<FlxText>(30);
    private List<FlxText> m_inTween = new List<FlxText>(30);

    /// <summary>
    /// Offsets that place a run's number text over its last actor; the half-width scale is used for
    /// the right-edge clipping in _launchTweenText.
    /// </summary>
    private static float TextOffsetX = 10;
    private static float TextOffsetY = -15;
    private static float TextHalfWidthScale = 0.25f;

    private bool m_bCheck4LinesAchievement;

    private FlxSound m_sndLineFound;
    private FlxSound m_sndGreenScan;
    #endregion
    #region API
    /// <summary>
    /// Lets the caller turn the four-line achievement check on or off, overriding what the
    /// constructor decided.
    /// </summary>
    public void check4LinesAchievement(bool value) {
      m_bCheck4LinesAchievement = value;
    }
    public int NumLineScanned {
      get {
        return m_numLineScanned;
      }
    }
    #endregion
    #endregion

    #region Initialization.
    /// <summary>
    /// The achievement check starts enabled only in bonus mode, only while the achievement is
    /// locked, and only for a level whose friendly name matches one specific value; _build runs
    /// last because it needs the layer and level.
    /// </summary>
    public LineScanner(FlxGroup _layer, Level _level) {
      m_layer = _layer;
      m_level = _level;
      if(GameVars.GameMode() == GameMode.GameMode_Bonus && !AchievementManager.Instance().isAchievementUnlocked("ACH_TETRIS")) {
        LevelInfo _levelInfo = LevelDataBase.Instance.getLevelInfo(_level);
        if(_levelInfo != null) {
          if(_levelInfo.FriendlyName == "MANUAL TETRIS") {
            m_bCheck4LinesAchievement = true;
          }
        }
      }
      _build();
    }
    #endregion

    #region Building
    /// <summary>
    /// Creates both scan sprites and the 30 hidden pooled texts, then hides the sprites. Sounds and
    /// the pause acceleration factor are set only when the level has a main player behaviour, and
    /// those parameters name the sound assets.
    /// </summary>
    protected void _build() {
      _buildSprite(out m_dbgVisualLineScan, m_scanLineSense, Color.Green);
      _buildSprite(out m_dbgVisualDestroyScan, m_destroyLineSense, GameVars.PuzzleColorLine);
      FlxText _txt = null;
      for(int i = 0; i < 30; i++) {
        _txt = new FlxText(0, 0, 20);
        _txt.UseShadow = false;
        _txt.visible = false;
        m_poolText.Push(_txt);
        m_layer.add(_txt, true);
      }
      _setVisible(false);
      if(m_level.MainPlayerBehaviour != null) {
        m_sndLineFound = new FlxSound();
        m_sndLineFound.loadEmbedded(m_level.MainPlayerBehaviour.getStringParameter("SndLinesFound"), false, true, true);
        m_sndGreenScan = new FlxSound();
        m_sndGreenScan.loadEmbedded(m_level.MainPlayerBehaviour.getStringParameter("SndGreenScan"), false, true, true);
        int _numPanSounds = m_level.MainPlayerBehaviour.getIntParameter("NumPanSound");
        m_sndNoDestroyPans = new FlxSound[_numPanSounds];
        m_sndDestroyPans = new FlxSound[_numPanSounds];
        FlxSound _sound = null;
        string _strIndex;
        string _baseNameDestroy = m_level.MainPlayerBehaviour.getStringParameter("SndColDestroyBasePan");
        string _baseNameIntact = m_level.MainPlayerBehaviour.getStringParameter("SndColIntactBasePan");
        for(int i = 0; i < _numPanSounds; i++) {
          // Pan sound names take a two-digit suffix: index 3 gives base + "03" and index 12 gives
          // base + "12".
          _strIndex = i.ToString("00");
          _sound = new FlxSound();
          _sound.loadEmbedded(_baseNameDestroy + _strIndex, false, true, true);
          m_sndDestroyPans[i] = _sound;
          _sound = new FlxSound();
          _sound.loadEmbedded(_baseNameIntact + _strIndex, false, true, true);
          m_sndNoDestroyPans[i] = _sound;
        }
        // Replaces the 0.85 default with the behaviour's value, which sets how fast destroy pauses
        // shrink.
        m_timePausingAccelFactor = m_level.MainPlayerBehaviour.getFloatParameter("DestroyScanPauseAccel");
      }
    }

    private FlxSound[] m_sndDestroyPans;
    private FlxSound[] m_sndNoDestroyPans;
    /// <summary>
    /// For horizontal senses, the sprite is scaled to full screen height, centred vertically and
    /// parked left of the start point. Vertical senses rotate it 90 degrees and park it at the top.
    /// A zero scroll factor keeps the sprite fixed on screen while the camera moves.
    /// </summary>
    protected void _buildSprite(out FlxSprite _sprite, eScanSense _sense, Color _color) {
      _sprite = m_level.instanciateSprite("scan");
      if(_sense == eScanSense.eScanSense_LeftRight || _sense == eScanSense.eScanSense_RightLeft) {
        // Scale is the screen height over the sprite height; for example, 720 / 64 gives 11.25.
        _sprite.scale = FlxG.height / _sprite.height;
        _sprite.scrollFactor = Vector2.Zero;
        _sprite.y = FlxG.height * 0.5f - _sprite.height * 0.5f;
        _sprite.x = m_positionLeft - _sprite.width;
      } else {
        _sprite.angle = 90f;
        _sprite.scrollFactor = Vector2.Zero;
        _sprite.x = 0f;
        _sprite.y = m_positionTop;
      }
      _sprite.color = _color;
      m_layer.add(_sprite);

      // The red and yellow markers are recreated on every call, so the pair made for the second
      // sprite replaces the first pair.
      m_DBG_min = new FlxSprite();
      m_DBG_min.createGraphic(100, 100, Color.Red);
      m_DBG_max = new FlxSprite();
      m_DBG_max.createGraphic(100, 100, Color.Yellow);
    }
    #endregion

    #region API
    /// <summary>
    /// Works only from Off. Leftover texts are recycled even when no run was found, and with zero
    /// runs the state stays Off and nothing is shown.
    /// </summary>
    public void launchDestroyScanner() {
      if(m_state == eScanState.eScanState_Off) {
        _reinitTweenTextPool();
        if(m_numLine > 0) {
          m_state = eScanState.eScanState_DestroyingLine;
          _initPositionning();
          _setVisible(true);
        }
      }
    }
    /// <summary>
    /// A forced-opaque blink pass restores every blinking actor, clears its line flags and restains
    /// it before the counts are zeroed; the scan state is not changed here.
    /// </summary>
    public void cancelDestroyScanner() {
      _reinitTweenTextPool();
      if(m_numLine > 0) {
        _updateBlinking(true);
        m_numLineScanned = m_numLine = 0;
      }
    }
    /// <summary>
    /// Can restart a green scan that is already running. Bounds must be computed before flagging,
    /// because flagging and flag clearing both use them. The state must also be set before
    /// _initPositionning, which picks the sprite by state.
    /// </summary>
    public void launchLineScanner(bool _bFirstOne) {
      if(m_state == eScanState.eScanState_Off || m_state == eScanState.eScanState_ScanningLine) {
        _reinitTweenTextPool();
        m_state = eScanState.eScanState_ScanningLine;
        _initPositionning();
        _setVisible(true);
        _buildBlocManagerCornersIds(_bFirstOne);
        _flagActorsInALine();
        m_sndGreenScan.play();
      }
    }
    /// <summary>
    /// Returns every text to the pool. Tweens on active texts are removed first so that a pooled
    /// text is not still being animated.
    /// </summary>
    protected void _reinitTweenTextPool() {
      if(m_inTween.Count > 0) {
        for(int iInTween = 0; iInTween < m_inTween.Count; iInTween++) {
          m_level.TweenManager.RemoveTweenable(m_inTween[iInTween]);
          _refillPool(m_inTween[iInTween]);
        }
        m_inTween.Clear();
      }
      if(m_toTween.Count > 0) {
        for(int iToTween = 0; iToTween < m_toTween.Count; iToTween++) {
          _refillPool(m_toTween[iToTween]);
        }
        m_toTween.Clear();
      }
    }
    #endregion

    #region Line Scanning.

    /// <summary>
    /// The world rectangle of the screen comes from the camera scroll, with the margin currently
    /// zero. The bottom-left corner gives the minimum column and line and the top-right gives the
    /// maximums, and both are clamped to the grid. Flags from an earlier scan are then cleared
    /// inside that rectangle.
    /// </summary>
    protected void _buildBlocManagerCornersIds(bool _bFirstTime) {
      
      float _margin = 0;

      float _left = -FlxG.scroll.X + _margin;
      float _right = _left + FlxG.width - 2 * _margin;
      float _top = -FlxG.scroll.Y + _margin;
      float _bot = _top + FlxG.height - 2 * _margin;

      m_level.BlocManager.getPointGridLocationClamped(_left, _bot, out m_blocMgrColIdMin, out m_blocMgrLineIdMin);
      m_level.BlocManager.getPointGridLocationClamped(_right, _top, out m_blocMgrColIdMax, out m_blocMgrLineIdMax);

      // Markers sit centred on the corner cells; y is negated because line ids grow upward while
      // screen y grows downward.
      m_DBG_min.x = m_blocMgrColIdMin * GameVars.TileStep;
      m_DBG_min.y = -m_blocMgrLineIdMin * GameVars.TileStep;
      m_DBG_max.x = m_blocMgrColIdMax * GameVars.TileStep;
      m_DBG_max.y = -m_blocMgrLineIdMax * GameVars.TileStep;
      m_DBG_min.x -= m_DBG_min.width * 0.5f;
      m_DBG_min.y -= m_DBG_min.height * 0.5f;
      m_DBG_max.x -= m_DBG_max.width * 0.5f;
      m_DBG_max.y -= m_DBG_max.height * 0.5f;

      Actor _actor = null;
      for(int lines = m_blocMgrLineIdMin; lines <= m_blocMgrLineIdMax; lines++) {
        for(int cols = m_blocMgrColIdMin; cols <= m_blocMgrColIdMax; cols++) {
          _actor = m_level.BlocManager.getActorInBlocSlot(lines, cols, true);
          if(_actor != null) {
            _actor.removeFlag(Actor.eSpecialFlag.eSpecialFlag_InALine);
            _actor.removeFlag(Actor.eSpecialFlag.eSpecialFlag_LastActorInALine);
          }
        }
      }
    }
    #endregion

    #region Visual State Handling
    /// <summary>
    /// Starts endless ping-pong alpha tweens on both sprites: a fast fade for the green scan and a
    /// slower bouncing one for the destroy scan. endUse removes them.
    /// </summary>
    public void beginUse() {
      m_dbgVisualLineScan.alpha = 1;
      m_level.TweenManager.ToAlpha(m_dbgVisualLineScan, 0.5f, 0.1f, EaseType.EASE_INOUTSIN, 0, BELLERO.Tween.LoopType.PingPong);
      m_dbgVisualDestroyScan.alpha = 1;
      m_level.TweenManager.ToAlpha(m_dbgVisualDestroyScan, 0.5f, 0.4f, EaseType.EASE_INOUTBOUNCE, 0, BELLERO.Tween.LoopType.PingPong);
    }
    public void endUse() {
      m_level.TweenManager.RemoveTweenable(m_dbgVisualLineScan);
      m_level.TweenManager.RemoveTweenable(m_dbgVisualDestroyScan);
    }
    /// <summary>
    /// The blink alpha is cos(phase) mapped from [-1, 1] to [0, 1], then into [0.3, 1]. Phase 0
    /// gives 1.0 and phase π gives 0.3. Forced opaque skips the wave, sets alpha 1 and undoes all
    /// line marking. Nothing happens when no run was found.
    /// </summary>
    protected void _updateBlinking(bool _bForceOpaque) {
      m_blinkTimeElapsed += FlxG.elapsed * m_blinkSpeed;
      m_alphaBlink = _bForceOpaque ? 1 : (float)((Math.Cos(m_blinkTimeElapsed) * 0.5 + 0.5));
      if(!_bForceOpaque) {
        m_alphaBlink = MathHelper.Lerp(m_minAlphaBlink, m_maxAlphaBlink, m_alphaBlink);
      }
      if(m_numLine > 0) {
        Actor _actor = null;
        for(int lines = m_blocMgrLineIdMin; lines <= m_blocMgrLineIdMax; lines++) {
          for(int cols = m_blocMgrColIdMin; cols <= m_blocMgrColIdMax; cols++) {
            _actor = m_level.BlocManager.getActorInBlocSlot(lines, cols, true);
            if(_actor != null && _actor.hasFlag(Actor.eSpecialFlag.eSpecialFlag_MustBlink)) {
              _actor.alpha = m_alphaBlink;
              if(_bForceOpaque) {
                _actor.removeFlag(Actor.eSpecialFlag.eSpecialFlag_MustBlink);
                _actor.removeFlag(Actor.eSpecialFlag.eSpecialFlag_InALine);
                _actor.removeFlag(Actor.eSpecialFlag.eSpecialFlag_LastActorInALine);
                _stainColor(_actor);
              } else {
                _actor.color = GameVars.PuzzleColorLine;
              }
            }
          }
        }
      }
    }
    /// <summary>
    /// For paint actors, the default colour is restored and then multiplied by the stain colour
    /// channel by channel; byte products are divided by 255 × 255 to get 0..1 floats. For example,
    /// stain R 128 on actor R 255 gives 32640 / 65025, about 0.50. Other materials take the flat
    /// stain colour, and actors flagged to avoid staining get their default colour or white.
    /// </summary>
    protected void _stainColor(Actor _actor) {
      if(!_actor.hasFlag(Actor.eSpecialFlag.eSpecialFlag_AvoidStainColor)) {
        if(_actor.Material == Actor.eActorMaterial.eActorMaterial_Paint) {
          _actor.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_ActorInitDefaultColor, null);
          _actor.color = new Color((GameVars.PuzzleColorStain.R * _actor.color.R) / 65025f, (GameVars.PuzzleColorStain.G * _actor.color.G) / 65025f, (GameVars.PuzzleColorStain.B * _actor.color.B) / 65025f);
        } else {
          _actor.color = GameVars.PuzzleColorStain;
        }

      } else { // RESET Color.
        if(_actor.Material == Actor.eActorMaterial.eActorMaterial_Paint) {
          _actor.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_ActorInitDefaultColor, null);
        } else {
          _actor.color = Color.White;
        }
      }
    }
    #endregion

    #region Destruction Line Scanning.
    /// <summary>
    /// Returns before the counters are reset when the player cannot make lines, so they keep their
    /// earlier values. Each grid line is walked left to right: a run is a stretch of consecutive
    /// occupied cells, and only its first cell is tested against the excluded materials. For
    /// example, with a threshold of 10 and cells 2 to 13 occupied, the run is 12 long and counts as
    /// one line.
    /// </summary>
    protected void _flagActorsInALine() {
      if(GameVars.PlayerCanDoLines == 0) {
        return;
      }
      Actor _actor = null;
      Actor _lastActor = null;
      int _colStartId;
      int _colResult = 0;
      int _col;

      m_numLine = 0;
      m_numLineScanned = 0;
      for(int _line = m_blocMgrLineIdMin; _line <= m_blocMgrLineIdMax; _line++) {
        _col = m_blocMgrColIdMin;
        for(; _col <= m_blocMgrColIdMax; _col++) {

          _lastActor = m_level.BlocManager.getActorInBlocSlot(_line, _col, true);
          _colStartId = _col;
          _colResult = 0;
          if(_lastActor != null && Actor.IsRemovableNotLineParticipating(_lastActor.Material)) {
            _lastActor = null;
          }
          // Advances _col past every occupied cell. The outer for then adds one more step, which
          // skips the empty cell that ended the run.
          while(_lastActor != null && _col <= m_blocMgrColIdMax) {
            _lastActor = m_level.BlocManager.getActorInBlocSlot(_line, _col, true);
            if(_lastActor != null) {
              _colResult++;
              _col++;
            }
          }

            if(_colResult >= GameVars.BlocManagerTick) {
              m_numLine++;
              _actor = null;
              for(int _col_prep = _colStartId; _col_prep < _colStartId + _colResult; _col_prep++) {
                _lastActor = m_level.BlocManager.getActorInBlocSlot(_line, _col_prep, true);
                if(_lastActor != null) {
                  _actor = _lastActor;
                  _lastActor.addFlag(Actor.eSpecialFlag.eSpecialFlag_InALine);
                }
              }
              // The last actor of the run carries the run length as a number text; checking the
              // flag first prevents a second text for the same actor.
              if(_actor != null) {
                if(!_lastActor.hasFlag(Actor.eSpecialFlag.eSpecialFlag_LastActorInALine)) {
                  _lastActor.addFlag(Actor.eSpecialFlag.eSpecialFlag_LastActorInALine);
                  _prepareTweenText(_lastActor,_colResult);
                }
              }
            }
        }
      }
    }

    /// <summary>
    /// Converts the sprite's right edge, the leading edge of a left-to-right sweep, into a grid
    /// cell, then shifts the previous and current column. Both columns are clamped to the visible
    /// bounds, so before the sprite enters they are equal and nothing happens. In the horizontal
    /// case, every column from the previous one to the current one is processed, so a fast frame
    /// does not skip columns.
    /// </summary>
    protected void _updateBlocDependingScanTypeAndSense(FlxSprite _visual, bool _bDestroying, eScanSense _sense) {
      int _lineId;
      int _colId;
      float _posX = -FlxG.scroll.X + _visual.x + _visual.width;
      float _posY = -FlxG.scroll.Y + _visual.y;
      m_level.BlocManager.getPointGridLocationNoCheck(_posX, _posY, out _colId, out _lineId);
      _lineId += 1;

      m_scanColOld = m_scanColId;
      m_scanColId = _colId;
      m_scanLineOld = m_scanLineId;
      m_scanLineId = _lineId;

      // The clamping lets the sprite's off-screen start and end positions map onto edge columns
      // instead of invalid ids.
      m_scanColOld = Utility.Clamp(m_scanColOld, m_blocMgrColIdMin, m_blocMgrColIdMax);
      m_scanColId = Utility.Clamp(m_scanColId, m_blocMgrColIdMin, m_blocMgrColIdMax);

      bool _bMustPause = false;
      bool _bNoDestroyOneOrMore = false;
      if(_sense == eScanSense.eScanSense_LeftRight || _sense == eScanSense.eScanSense_RightLeft) { // HORIZONTAL.

        if(m_scanColOld >= m_blocMgrColIdMin && m_scanColOld <= m_blocMgrColIdMax &&
           m_scanColId >= m_blocMgrColIdMin && m_scanColId <= m_blocMgrColIdMax && m_scanColId != m_scanColOld) {
          Actor _actor = null;
          for(int _col = m_scanColOld; _col <= m_scanColId; _col++) {
            for(int _line = m_blocMgrLineIdMin; _line <= m_blocMgrLineIdMax; _line++) {
              _actor = m_level.BlocManager.getActorInBlocSlot(_line, _col, true);
              if(_actor != null) {
                if(_actor.hasFlag(Actor.eSpecialFlag.eSpecialFlag_InALine)) {
                  // In the destroy pass, MarkAsDestroyed makes the previous column, which is
                  // processed again on the next step, explode nothing twice. Every unmarked actor
                  // crossed in this step explodes, and one pause covers them all.
                  if(_bDestroying) {
                    if(!_actor.hasFlag(Actor.eSpecialFlag.eSpecialFlag_MarkAsDestroyed)) {
                      _goToPause();
                      _bMustPause = true;
                      if(GameVars.BlueScanShakeAmplitudeDuration.X > 0 && GameVars.BlueScanShakeAmplitudeDuration.Y > 0)
                        FlxG.quake.start(GameVars.BlueScanShakeAmplitudeDuration.X, GameVars.BlueScanShakeAmplitudeDuration.Y);
                      _actor.addFlag(Actor.eSpecialFlag.eSpecialFlag_MarkAsDestroyed);
                      _actor.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_PuzzleModeExplode, null);
                    }
                  } else {
                    // In the green pass, flagged actors start blinking, and reaching a run's last
                    // actor shows its number text once.
                    _actor.addFlag(Actor.eSpecialFlag.eSpecialFlag_MustBlink);
                    if(_actor.hasFlag(Actor.eSpecialFlag.eSpecialFlag_LastActorInALine)) {
                      _launchTweenText(_actor);
                      _actor.removeFlag(Actor.eSpecialFlag.eSpecialFlag_LastActorInALine);
                    }
                  }
                } else {
                  // Actors outside any run lose blinking and get full opacity and the stained
                  // colour as the sweep passes.
                  _actor.removeFlag(Actor.eSpecialFlag.eSpecialFlag_MustBlink);
                  _actor.alpha = 1;
                  _stainColor(_actor);
                }
              }
            }
          }
        }
      } else { // VERTICAL.
        if(m_scanLineOld >= m_blocMgrLineIdMin && m_scanLineOld <= m_blocMgrLineIdMax &&
           m_scanLineId >= m_blocMgrLineIdMin && m_scanLineId <= m_blocMgrLineIdMax && m_scanLineId != m_scanLineOld) {
          Actor _actor = null;
          for(int _col = m_blocMgrColIdMin; _col <= m_blocMgrColIdMax; _col++) {
            _actor = m_level.BlocManager.getActorInBlocSlot(m_scanLineId, _col, true);
            if(_actor != null && _actor.hasFlag(Actor.eSpecialFlag.eSpecialFlag_InALine)) {
              if(_actor.hasFlag(Actor.eSpecialFlag.eSpecialFlag_InALine)) {
                if(_bDestroying) {
                  _actor.Level.removeActorsToPhysic(_actor);
                } else {
                  _actor.addFlag(Actor.eSpecialFlag.eSpecialFlag_MustBlink);
                }
              } else {
                _actor.removeFlag(Actor.eSpecialFlag.eSpecialFlag_MustBlink);
                _actor.alpha = 1;
                _stainColor(_actor);
              }
            }
          }
        }
      }

      // Once per column change during destruction, a sound is played from the set panned by the
      // sprite position: the destroy set if something exploded, otherwise the intact set.
      if(_bDestroying && (m_scanColOld != m_scanColId)) {
        if(!_bMustPause) {
          _bNoDestroyOneOrMore = true;
        }
        
        if(_bMustPause) {
          _playSoundDependingProgression(m_dbgVisualDestroyScan, m_sndDestroyPans);
        }
        if(_bNoDestroyOneOrMore) {
          _playSoundDependingProgression(m_dbgVisualDestroyScan, m_sndNoDestroyPans);
        }
      }
    }
    /// <summary>
    /// Finds the prepared text whose stored x and y match the actor's grid cell, moves it over the
    /// actor in world space, and starts it invisible at scale 5. Its alpha rises to 0.7 over 0.5 s,
    /// then ping-pongs toward 0.2 over 1.25 s after a 0.5 s delay. The text then moves from
    /// m_toTween to m_inTween, and an actor without a matching text is ignored.
    /// </summary>
    protected void _launchTweenText(Actor _actor) {
      int _xPos;
      int _yPos;
      m_level.BlocManager.getActorGridLocation(_actor, out _xPos, out _yPos);
      int _gridX, _gridY;
      bool _bFind = false;
      int _i = 0;
      FlxText _txt = null;
      float _lastTextX, _texRightClippingLimit;

      _texRightClippingLimit = -FlxG.scroll.X + FlxG.width;

      while(!_bFind && _i < m_toTween.Count) {
        _txt = m_toTween[_i];
        _gridX = (int)_txt.x;
        _gridY = (int)_txt.y;
        
        if(_gridX == _xPos && _gridY == _yPos) {
          _txt.x = _actor.x + _actor.width * 0.5f - _txt.width * 0.5f + TextOffsetX;
          _txt.y = _actor.y + _actor.height * 0.5f - _txt.height * 0.5f + TextOffsetY;
          _txt.alignment = FlxJustification.Center;
          _txt.alpha = 0;
          _txt.visible = true;
          _txt.scale = TweenTextMaxScale;
          m_level.TweenManager.ToAlpha(_txt, 0.7f, TweenTextTweenTotalDuration, EaseType.EASE_INOUTSIN, 0);
          m_level.TweenManager.ToAlpha(_txt, 0.2f ,TweenTextTweenTotalDuration * 2.5f, EaseType.EASE_INOUTSIN, TweenTextTweenTotalDuration, BELLERO.Tween.LoopType.PingPong);
          // If the text's right end, less a quarter of its width, passes the screen's right edge,
          // the text is pulled left by the overflow plus its full width. With the limit at 1280, x
          // at 1260 and width 40, the right end is 1290, so x becomes 1210.
          _lastTextX = _txt.x + _txt.width - TextHalfWidthScale * _txt.width;
          if(_lastTextX > _texRightClippingLimit) {
            _txt.x -= (_lastTextX - _texRightClippingLimit + _txt.width);
          }
          _bFind = true;
        }
        _i++;
      }
      if(_bFind && _txt != null) {
        m_toTween.Remove(_txt);
        m_inTween.Add(_txt);
      }
    }

    protected void _refillPool(FlxText _tweenerText) {
      _tweenerText.visible = false;
      m_poolText.Push(_tweenerText);
    }

    /// <summary>
    /// Takes a text from the pool and keeps the actor's grid cell in its x and y until the green
    /// sweep reaches it. An empty pool means the run gets no text. The run length indexes the digit
    /// string table, so it must stay within that table.
    /// </summary>
    protected void _prepareTweenText(Actor _actor, int _value) {
      if(m_poolText.Count > 0) {
        int _xPos;
        int _yPos;
        m_level.BlocManager.getActorGridLocation(_actor, out _xPos, out _yPos);
        FlxText _txt = m_poolText.Pop();
        m_toTween.Add(_txt);
        _txt.x = _xPos;
        _txt.y = _yPos;
        _txt.text = Utility.ArrayStringDigit[_value];
      }
    }

    /// <summary>
    /// Returns a text to the pool when its tween ends; the sender must be a Tweener whose tweenable
    /// is an FlxText.
    /// </summary>
    protected void _tweenTextDone(object _sender, EventArgs _e) {
      Tweener _tweener = _sender as Tweener;
      FlxText _txt = _tweener.Tweenable as FlxText;
      _refillPool(_txt);
      m_inTween.Remove(_txt);
    }

    /// <summary>
    /// Maps the sprite's centre across the screen width to a sound index. With 8 sounds and the
    /// centre at 640 of 1280, the index is 4. Positions off either edge are clamped to the first or
    /// last sound.
    /// </summary>
    protected void _playSoundDependingProgression(FlxSprite _visual, FlxSound[] _arrSoundPans) {
      float _x = _visual.x + _visual.width * 0.5f;
      _x /= FlxG.width;
      int _indexSound = (int)(_x * _arrSoundPans.Length);
      if(_indexSound < 0) {
        _indexSound = 0;
      } else if(_indexSound >= _arrSoundPans.Length) {
        _indexSound = _arrSoundPans.Length - 1;
      }
      _arrSoundPans[_indexSound].play();
    }

    /// <summary>
    /// Switching state here stops the sweep; update resumes DestroyingLine after the current pause
    /// length.
    /// </summary>
    protected void _goToPause() {
      m_timePausingElapsed = 0;
      m_state = eScanState.eScanState_DestroyingLinePausing;
    }

    protected void _updateDestroyLineId() {
    }
    #endregion

    #region Common Stuff.
    /// <summary>
    /// Each launch restarts the pause sequence at its longest value and resets the sweep timer.
    /// </summary>
    protected void _initPositionning() {
      m_indexPanSound = 0;
      m_timePausingMax = m_timePausingMaxBegin;
      switch(m_state) {
        case eScanState.eScanState_DestroyingLine: {
            _initPositionning(m_dbgVisualDestroyScan, m_destroyLineSense);
            break;
          }
        case eScanState.eScanState_ScanningLine: {
            _initPositionning(m_dbgVisualLineScan, m_scanLineSense);
            break;
          }
      }
    }
    /// <summary>
    /// Places the sprite at the start of its sweep for the given sense; only the axis of movement
    /// is set.
    /// </summary>
    protected void _initPositionning(FlxSprite _sprite, eScanSense _scanSense) {
      switch(_scanSense) {
        case eScanSense.eScanSense_LeftRight: {
            _sprite.x = m_positionLeft - _sprite.width;
            break;
          }
        case eScanSense.eScanSense_RightLeft: {
            _sprite.x = m_positionRight;
            break;
          }
        case eScanSense.eScanSense_BottomTop: {
            _sprite.y = m_positionBot;
            break;
          }
        case eScanSense.eScanSense_TopBottom: {
            _sprite.y = m_positionTop - _sprite.width;
            break;
          }
      }
      m_timeElapsed = 0;
    }
    protected void _setVisible(bool _bVisible) {
      m_dbgVisualLineScan.visible = _bVisible;
      m_dbgVisualDestroyScan.visible = _bVisible;
    }
    #endregion

    #region Update
    /// <summary>
    /// Per-frame driver. The state changes inside _updateVisual, so the green-scan result is copied
    /// and LineScanDone is raised only on the frame the sweep ends. Blinking updates every frame,
    /// even while Off.
    /// </summary>
    public void update()
    {
      m_stateOld = m_state;
      switch(m_state) {
        case eScanState.eScanState_DestroyingLine: {
            _updateVisual(m_dbgVisualDestroyScan, m_destroyLineSense, true, eScanState.eScanState_DestroyingLineShowResult, m_LineScanTimeMax);
            break;
          }
        case eScanState.eScanState_DestroyingLinePausing: {
            m_timePausingElapsed += FlxG.elapsed;
            // When a pause ends, the next one is shortened but never below m_timePausingMaxEnd;
            // for example, 0.02 × 0.85 is raised back to 0.02.
            if(m_timePausingElapsed > m_timePausingMax) {
              m_timePausingMax *= m_timePausingAccelFactor;
              if(m_timePausingMax < m_timePausingMaxEnd) {
                m_timePausingMax = m_timePausingMaxEnd;
              }
              m_timePausingElapsed = 0;
              m_state = eScanState.eScanState_DestroyingLine;
            }
            break;
          }
        case eScanState.eScanState_ScanningLine: {
            _updateVisual(m_dbgVisualLineScan, m_scanLineSense, false, eScanState.eScanState_ScanningLineShowResult, m_LineScanTimeMax * GameVars.GreenScanSpeed);
            if(m_state == eScanState.eScanState_ScanningLineShowResult) {
              m_numLineScanned = m_numLine;
              if(m_lineScanDone != null) {
                m_lineScanDone(this, null);
              }
            }
            break;
          }
        case eScanState.eScanState_ScanningLineShowResult: {
            if(m_numLineScanned > 0) {
              m_sndLineFound.play();
            }
            m_state = eScanState.eScanState_Off;
            break;
          }
        case eScanState.eScanState_DestroyingLineShowResult: {
            m_state = eScanState.eScanState_Off;
            // The achievement unlocks only when the green scan that preceded this destroy pass
            // counted exactly four runs, and the check is then switched off so it fires once.
            if(m_bCheck4LinesAchievement && m_numLineScanned == 4) {
              AchievementManager.Instance().unlockAchievement("ACH_TETRIS");
              m_bCheck4LinesAchievement = false;
            }
            break;
          }
        case eScanState.eScanState_Off: {
            break;
          }
      }
      _updateBlinking(false);
    }

    /// <summary>
    /// Elapsed time is clamped at the sweep duration, so the last frame places the sprite exactly
    /// at the end point and still processes the cells there. For a left-to-right sweep at progress
    /// 0.5 on a 1280-wide screen, the lerp from -256 to 1792 gives 768, and then the sprite width
    /// is subtracted.
    /// </summary>
    protected void _updateVisual(FlxSprite _visual, eScanSense _sense, bool _bDestroying, eScanState _nextState, float _lineScanTime) {
      m_timeElapsed += FlxG.elapsed;
      if(m_timeElapsed > _lineScanTime) {
        m_state = _nextState;
        m_timeElapsed = _lineScanTime;
      }

      m_percentageProgression = m_timeElapsed / _lineScanTime;
      switch(m_scanLineSense) {
        case eScanSense.eScanSense_LeftRight: {
            _visual.x = MathHelper.Lerp(m_positionLeft, m_positionRight, m_percentageProgression);
            _visual.x -= _visual.width;
            break;
          }
        case eScanSense.eScanSense_RightLeft: {
            _visual.x = MathHelper.Lerp(m_positionRight, m_positionLeft, m_percentageProgression);
            break;
          }
        case eScanSense.eScanSense_TopBottom: {
            _visual.y = MathHelper.Lerp(m_positionTop, m_positionBot, m_percentageProgression);
            break;
          }
        case eScanSense.eScanSense_BottomTop: {
            _visual.y = MathHelper.Lerp(m_positionBot, m_positionTop, m_percentageProgression);
            break;
          }
      }
      _updateBlocDependingScanTypeAndSense(_visual, _bDestroying, _sense);
    }
    #endregion
  }
}
