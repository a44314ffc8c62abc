/*
 * Holds one level: a fixed set of BelleroGroup layers built once, the managers rebuilt on each
 * load, the player and the editor, and it moves between Edit, Test and Play modes. Loading parses
 * level XML from content or from LevelCache and fills the layers through addActorToLayer. _loadEnd
 * then finds the player and spawn point, creates actor components and raises LevelJustLoaded.
 * Saving shifts the layout so its bounds start at zero and writes each layer as XML. Each update
 * flushes deferred removals and ground recomputes, handles input, and runs collisions and managers
 * when playing and unpaused. Last, it acts on the navigation requests that other methods only
 * flag.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using org.flixel;
using BELLERO.BTM;
using BELLERO.editor;
using BELLERO.Managers;
using BELLERO.Managers.BTM;
using BELLERO.Managers.BTM.Particle;
using BELLERO.States.BTM;
using BELLERO.Tween;
using BELLERO.UI;
using BELLERO.Util;
using Microsoft.Xna.Framework;
using System.IO;

namespace BELLERO
{
	public class Level
	{

		/// <summary>
		/// Unknown is only the starting value. PlayableMode treats Test and Play alike, and Edit is
		/// the editor mode.
		/// </summary>
		public enum eLevelMode : int
		{
			eLevelMode_Unknown = 0,
			eLevelMode_Edit,
			eLevelMode_Test,
			eLevelMode_Play
		};

		/// <summary>
		/// Actors queued by removeActorFromLayer are removed and killed at the start of the next
		/// update. Each one remembers its layer in TmpDeleteLayer.
		/// </summary>
		protected List<Actor>		m_actorsGarbage = new List<Actor>(30);
		/// <summary>
		/// Actors whose ground animation must be recomputed. The GroundToBeRecomputed flag keeps
		/// each one in the list at most once per flush.
		/// </summary>
		protected List<Actor>		m_toRecomputeGroundAnim = new List<Actor>(30);

		protected string 			m_name = "tmp";
		public string				Name
		{
			get { return m_name; }
		}
		protected string			m_version = "0.0.0.0";

		private LevelGroup			m_group = null;
		public LevelGroup			Group
		{
			get { return m_group; }
		}

        protected bool              m_bGuidePauseAllowed = true;
		public bool					GuidePauseAllowed
		{
			get { return m_bGuidePauseAllowed; }
            set { m_bGuidePauseAllowed = value; }
		}

		/// <summary>
		/// Bounds use a Y axis that grows downward: leftBottom.Y holds the largest bottom edge and
		/// rightTop.Y the smallest top, so getWidth and getHeight both come out positive.
		/// </summary>
		protected Vector2			m_leftBottom	= new Vector2(0, 0);
		public Vector2				LeftBottom
		{
			get { return m_leftBottom; }
		}
		/// <summary>
		/// Starts inverted at (MaxValue, MinValue) until a load or a bounding-box computation
		/// writes real bounds.
		/// </summary>
		protected Vector2			m_rightTop	= new Vector2(float.MaxValue, float.MinValue);
		public Vector2				RightTop
		{
			get { return m_rightTop; }
		}
		public float getWidth()
		{
			return m_rightTop.X - m_leftBottom.X;
		}
		/// <summary>
		/// For the empty level, lby 0 and rty -64 give a height of 0 - (-64) = 64.
		/// </summary>
		public float getHeight()
		{
			return m_leftBottom.Y - m_rightTop.Y;
		}
		
		/// <summary>
		/// Offset added to every saved actor so the saved bounds start at zero. m_bboxShiftOld
		/// keeps the last one after _reinitShift, so a switch to Test mode can move the player by
		/// the same amount.
		/// </summary>
		protected Vector2			m_bboxShift	= Vector2.Zero;
		protected Vector2			m_bboxShiftOld = Vector2.Zero;
		private string m_LoadLevelSequenceRequestedName;

		protected bool 				m_bAllowMaincharacterMove = true;
		public bool 				AllowMaincharacterMove
		{
			get { return m_bAllowMaincharacterMove; }
			set { m_bAllowMaincharacterMove = value; }
		}

		protected bool 				m_bAllowEnnemiesMove = true;
		public bool 				AllowEnnemiesMove
		{
			get { return m_bAllowEnnemiesMove; }
			// Setting it broadcasts AllowEnemies or ForbidEnemies to every Actor in the player
			// layer, with the player as sender, so those actors can start or stop themselves.
			// Before the player layer exists, only the flag changes.
			set 
			{ 
				m_bAllowEnnemiesMove = value;
				if(m_layerPlayer != null)
				{
					//send message for stop or start cogwork machine
					Actor actorPlaying = null;
					Actor.eGenericMessage message = value ? Actor.eGenericMessage.eGenericMessage_AllowEnemies : Actor.eGenericMessage.eGenericMessage_ForbidEnemies;
					for(int i = 0; i < m_layerPlayer.members.Count; i++)			
					{				
						actorPlaying = m_layerPlayer.members[i] as Actor;
						if(actorPlaying != null)
						{
							actorPlaying.handleGenericMessage(message, m_player);
						}
					}
				}
			}
		}

		private bool m_bAllowEdit = true;
		private bool m_bPause = false;
		public bool Pause
		{
			get { return m_bPause; }
		}
		//MANAGERS
		protected SwitchObserver 	m_switchObserver = null;
		public SwitchObserver 		SwitchObserver
		{
			get { return m_switchObserver; }
		}
		protected DialogManager 	m_dialogManager = null;
		public DialogManager 		DialogManager
		{
			get { return m_dialogManager; }
		}
		protected ParticleManager 	m_particlesManager = null;
		public ParticleManager 		ParticleManager
		{
			get { return m_particlesManager; }
		}
		protected BlocksSoundsManager m_blocSoundManager = null;
		public BlocksSoundsManager 	BlocSoundManager
		{
			get { return m_blocSoundManager; }
		}
        protected TweenManager 		m_tweenerManager = null;
		public TweenManager 		TweenManager
		{
			get { return m_tweenerManager; }
		}
		protected BlocManager 		m_blocManager = null;
		public BlocManager 			BlocManager
		{
			get { return m_blocManager; }
		}
		/// <summary>
		/// Set when managers are cleared. While it is true, update returns early in playable modes,
		/// and destroy uses it to clear the managers only once.
		/// </summary>
		private bool				m_bManagerDestroyed = false;


		/// <summary>
		/// Request flags set by save callbacks and deferred launch methods. update reads and clears
		/// them after the frame's simulation, so state changes and level swaps happen from the main
		/// loop.
		/// </summary>
		private bool 				m_bReturnToHubRequested = false;
		private bool 				m_bReturnToMainMenu = false;
		private bool 				m_bGoToThanks = false;
		private bool 				m_bLoadLevelInUniverseRequested = false;
		private bool 				m_bLoadLevelSequenceRequested = false;
		/// <summary>
		/// Direction for both universe and sequence requests: true means next, false means
		/// previous.
		/// </summary>
		private bool m_bNextLevel = true;
		private bool m_bRestart;

		//LEVEL EVENTS
		public event EditorLevelJustLoaded LevelJustLoaded;

		public event EditorLevelBeingDestroy LevelBeingDestroy;

		public event EditorLevelModeChanged LevelModeChanged;

		protected Level.eLevelMode	m_mode = Level.eLevelMode.eLevelMode_Unknown;
		public Level.eLevelMode		Mode
		{
			get { return m_mode; }
		}
		public bool					PlayableMode
		{
			get { return Mode == Level.eLevelMode.eLevelMode_Test || Mode == Level.eLevelMode.eLevelMode_Play; }
		}

		private BELLERO.editor.Editor m_editor = null;
		protected Actor 			m_player = null;
		public Actor 				MainPlayer
		{
			get { return m_player; }
		}
		protected BELLERO.Behaviours.BTM.PlayerBehaviour m_playerBehaviour = null;
		public BELLERO.Behaviours.BTM.PlayerBehaviour MainPlayerBehaviour
		{
			get { return m_playerBehaviour; }
		}

		/// <summary>
		/// m_bPuzzleMode only changes through _changlePuzzleMode, which notifies
		/// m_puzzleOnOffListeners.
		/// </summary>
		protected bool				m_bPuzzleMode = false;
		protected List<Actor>		m_puzzleOnOffListeners = new List<Actor>(30);

		/// <summary>
		/// Each playable frame, these actors are collided against the bloc manager;
		/// overlapActorWithEnnemies also tests against them. unload destroys the group.
		/// </summary>
		protected BelleroGroup			m_ennemiesToCollide = new BelleroGroup();

		/// <summary>
		/// unload clears the listener list, so actors must register again after each load to hear
		/// puzzle mode changes.
		/// </summary>
		public void addPuzzleModeChangedListener(Actor _actor)
		{
			m_puzzleOnOffListeners.Add(_actor);
		}
		public void removePuzzleModeChangedListener(Actor _actor)
		{
			m_puzzleOnOffListeners.Remove(_actor);
		}

		public BelleroGroup Ennemies
		{
			get { return m_ennemiesToCollide; }
		}
		public void addEnnemyToCollide(Actor _actor)
		{
			m_ennemiesToCollide.add(_actor);
		}
		public void removeEnnemyToCollide(Actor _actor)
		{
			m_ennemiesToCollide.remove(_actor);
		}

		public bool PuzzleMode
		{
			get { return m_bPuzzleMode; }
			set { _changlePuzzleMode(value); }
		}
		/// <summary>
		/// Does nothing if the value is unchanged. On a change it sends PuzzleModeEnter or
		/// PuzzleModeLeave to each registered listener in order, then mutes or unmutes looped bloc
		/// sounds. That needs m_blocSoundManager, which _buildManagers creates only in Test or Play
		/// mode.
		/// </summary>
		protected void _changlePuzzleMode(bool _newValue)
		{
			if(_newValue != m_bPuzzleMode)
			{
				m_bPuzzleMode = _newValue;
				//LAUNCH EVENT
				if(m_bPuzzleMode)
				{
					for(int i = 0; i < m_puzzleOnOffListeners.Count; i++)
					{
						m_puzzleOnOffListeners[i].handleGenericMessage(Actor.eGenericMessage.eGenericMessage_PuzzleModeEnter, null);
					}
					m_blocSoundManager.muteLoopedSounds(true);
				}
				else
				{
					for(int i = 0; i < m_puzzleOnOffListeners.Count; i++)
					{
						m_puzzleOnOffListeners[i].handleGenericMessage(Actor.eGenericMessage.eGenericMessage_PuzzleModeLeave, null);
					}
					m_blocSoundManager.muteLoopedSounds(false);
				}
			}
		}

		//Soundtracks related code
		protected int m_soundSpawnerCount = 0;

		/// <summary>
		/// Lets _checkTracks run at most once in this Level's life, on the first update.
		/// incrementSoundSpawnerCount clears it, so then no default tracks are started.
		/// </summary>
		private bool m_bCheckTracks = true;

		public void incrementSoundSpawnerCount()
		{
			m_bCheckTracks = false;
		}

		//LAYERS
		protected BelleroGroup 			m_layerActiveIsoDisplay = null;//iso rendering for physics layer objects
		public BelleroGroup 			LayerIso
		{
			get { return m_layerActiveIsoDisplay; }
		}
		protected BelleroGroup 			m_layerPassiveIsoDisplay = null;//iso rendering for objects that are no more part of blocManager but must still be clipped in foreground
		public BelleroGroup 			LayerPassiveIso
		{
			get { return m_layerPassiveIsoDisplay; }
		}
		/// <summary>
		/// _buildLayers fills the background and foreground lists with two layers each. Saved Layer
		/// ids index these lists.
		/// </summary>
		protected List<BelleroGroup> 	m_layersBackground	= null;
		public List<BelleroGroup> 		LayerBackGround
		{
			get { return m_layersBackground; }
		}
		protected BelleroGroup 			m_layerPhysics = null;
		public BelleroGroup 			LayerPhysics
		{
			get { return m_layerPhysics; }
		}
		protected BelleroGroup 			m_layerPieceProjection	= null;
		public BelleroGroup 			LayerPieceProjection
		{
			get { return m_layerPieceProjection; }
		}
		protected BelleroGroup 			m_layerBlocDelimiter	= null;
		public BelleroGroup 			LayerBlocDelimiter
		{
			get { return m_layerBlocDelimiter; }
		}
		protected BelleroGroup 			m_layerPostProcess	= null;
		public BelleroGroup 			LayerPostProcess
		{
			get { return m_layerPostProcess; }
		}
		protected BelleroGroup 			m_layerPlayer	= null;
		public BelleroGroup 			LayerPlayer
		{
			get { return m_layerPlayer; }
		}
		protected List<BelleroGroup> 	m_layersForeground	= null;
		public List<BelleroGroup> 		LayerForeGround
		{
			get { return m_layersForeground; }
		}
		protected BelleroGroup			m_layerPortal = null;
		public BelleroGroup 			LayerPortal
		{
			get { return m_layerPortal; }
		}
		protected BelleroGroup			m_layerParticleEffects = null;
		public BelleroGroup 			LayerParticleEffects
		{
			get { return m_layerParticleEffects; }
		}	
        protected BelleroGroup          m_layerVignettage = null;
        public BelleroGroup             LayerVignettage
        {
            get { return m_layerVignettage; }
        }	
        protected BelleroGroup			m_layerHud = null;
		public BelleroGroup				LayerHud
		{
			get { return m_layerHud; }
		}


        /// <summary>
        /// LoadLevel creates this sprite on each playable load and adds it to the vignettage layer.
        /// </summary>
        protected FlxSprite m_vignettage = null;

		protected Actor				m_playerSpawnpoint = null;
		/// <summary>
		/// Both spawn coordinates read 0 while no spawn point is known.
		/// </summary>
		public float				PlayerSpawnX
		{
			get
			{
				if(m_playerSpawnpoint == null)
				{
					return 0.0f;
				}
				return m_playerSpawnpoint.getCenterX();
			}
		}
		public float				PlayerSpawnY
		{
			get
			{
				if(m_playerSpawnpoint == null)
				{
					return 0.0f;
				}
				return m_playerSpawnpoint.getCenterY();
			}
		}
		/// <summary>
		/// A different actor replaces the current spawn point: the old one is removed from the
		/// player layer at once and killed. Passing the current spawn point again changes nothing.
		/// </summary>
		public void setPlayerSpawnPoint(Actor _actor)
		{
			if(m_playerSpawnpoint != null && !m_playerSpawnpoint.Equals(_actor))
			{
				removeActorFromLayer(m_layerPlayer, m_playerSpawnpoint, true);
				m_playerSpawnpoint.kill();
				m_playerSpawnpoint = null;
				m_playerSpawnpoint = _actor;
			}
			else if(m_playerSpawnpoint == null)
			{
				m_playerSpawnpoint = _actor;
			}
		}

		
		//-----------

		public Level(BELLERO.BTM.PlayState _state, Level.eLevelMode _mode)
		{
			// Order matters here. The mode is set before layers exist; from Unknown,
			// _checkLoadSave reloads nothing. Layers exist before the editor and menus. The pause
			// menu is created before registerLayer calls its registerLayer. The player is
			// instanced last so it can join the player layer. m_lastUpdateFrameId starts one frame
			// ahead.
			FlxG.DoFollowAvailable = true;

			m_bManagerDestroyed = false;
			_setMode(_mode, false);
			_buildLayers();
			m_editor = new BELLERO.editor.Editor(this);
			m_editor.initDefaultLevel();
            
            m_menu = new MenuEditor(this);
            m_pauseMenu = new PauseFakeState(_state, null);
            m_pauseMenu.create();
            
            registerLayer(_state);

			m_player = m_editor.instanciateActor("player", this);
			m_player.createComponents(this);
			m_playerBehaviour = m_player.getBehaviour("player") as BELLERO.Behaviours.BTM.PlayerBehaviour;
			addActorToLayer(LayerPlayer, m_player);
			_levelJustLoaded(null, null);

			_syncEditorDependingMode();
			m_lastUpdateFrameId = FlxG.FrameId+1;
		}

		public bool hasLevelsSequence(string _sequenceName)
		{
			return m_editor.hasLevelsSequence(_sequenceName);
		}

		public List<string> getLevelsSequences()
		{
			return m_editor.getLevelsSequences();
		}

		public void allowEdit(bool _bAllowEdit)
		{
			m_bAllowEdit = _bAllowEdit;
		}

		public bool allowEdit()
		{
			return m_bAllowEdit;
		}

        /// <summary>
        /// Records the sequence name in GameVars.LevelSequence before loading the sequence's first
        /// level.
        /// </summary>
        public void launchFirstLevelInSequence(string _sequenceName)
        {
            string levelName = m_editor.getFirstLevelInSequence(_sequenceName);
			GameVars.LevelSequence = _sequenceName;
			loadLevel(levelName, null);
        }

        /// <summary>
        /// Switches fully to a named level in Play mode. It leaves the editor, unloads, loads, and
        /// enters Play; coming from Edit, that step saves and reloads through _checkLoadSave. It
        /// then places the player at the spawn point and hides the editor menu.
        /// </summary>
        public void loadLevel(string name, LevelGroup group)
        {
            m_group = group;
			m_editor.leaveEditMode();
			unload();
			LoadLevel(name, false);
			enterPlayMode(false);
			_placePlayerAtSpawnpoint();
            m_menu.Visible = false;
           
        }
        /// <summary>
        /// Runs from update. The flag is cleared first, so each request is handled once.
        /// getLevelNextToLevel receives !m_bNextLevel, and a null result leaves the current level
        /// running.
        /// </summary>
        protected void _checkLaunchNextLevelInSequence()
		{
			if(m_bLoadLevelSequenceRequested)
			{
                m_bLoadLevelSequenceRequested = false;
                
                if(hasLevelsSequence(m_LoadLevelSequenceRequestedName))
                {
                    //get next level in sequence
                   string nextLevelName = m_editor.getLevelNextToLevel(m_name, m_LoadLevelSequenceRequestedName, !m_bNextLevel);
                    
                    if(nextLevelName != null)
                    {
                        m_editor.leaveEditMode();
                        unload();

                        LoadLevel(nextLevelName, false);
                        enterPlayMode(false);
                        _placePlayerAtSpawnpoint();
                        m_menu.Visible = false;
                    }
                }
			}			
		}

		/// <summary>
		/// The restart is handed to the player behaviour as a message; nothing is reloaded here.
		/// </summary>
		protected void _checkRestartLevel()
		{
			if(m_bRestart)
			{
				m_bRestart = false;
				m_playerBehaviour.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_RestartLevel);
			}
		}

		/// <summary>
		/// Saves on a worker through SaveManager. The completion callback only sets a flag, and the
		/// state change happens later in _checkReturnToLevelHub during update.
		/// </summary>
		public void returnToLevelHub()
		{
			SaveManager.Instance.saveGameDataThreaded( _returnToLevelHubAutoSaveComplete);
		}
		/// <summary>
		/// With _save false the callback is called directly, so the switch still waits for the next
		/// update.
		/// </summary>
		public void returnToMainMenu(bool _save)
		{
			if(_save)
			{
				SaveManager.Instance.saveGameDataThreaded( _returnToMainMenuAutoSaveComplete );
			}
			else
			{
				_returnToMainMenuAutoSaveComplete(null, null);
			}
		}
		/// <summary>
		/// Same save-then-flag pattern. _checkGoToThanksLevel later creates a PlayState with the
		/// names THANKS and Specials.
		/// </summary>
		public void goToTanksLevel()
		{
			SaveManager.Instance.saveGameDataThreaded(_goToThanksFadeComplete);
		}

		protected void _returnToLevelHubAutoSaveComplete(object sender, System.EventArgs e)
		{
			m_bReturnToHubRequested = true;
		}
		
		protected void _goToThanksFadeComplete(object sender, System.EventArgs e)
		{
			m_bGoToThanks = true;
		}
		protected void _returnToMainMenuAutoSaveComplete(object sender, System.EventArgs e)
		{
			m_bReturnToMainMenu = true;
		}
		protected void _checkGoToThanksLevel()
		{
			if(m_bGoToThanks)
			{
				m_bGoToThanks = false;
				
				PlayState state = new PlayState(true, false, "THANKS", "Specials");
				FlxG.state = state;
			}
		}
		protected void _checkReturnToMainMenu()
		{
			if(m_bReturnToMainMenu)
			{
				m_bReturnToMainMenu = false;

                MenuMainState state = new MenuMainState(true, false);
				FlxG.state = state;
			}
		}
		protected void _checkReturnToLevelHub()
		{
			if(m_bReturnToHubRequested)
			{
				m_bReturnToHubRequested = false;
				
                // Passes the current level name to the level selection state.
                LevelSelectionState state = new LevelSelectionState(true, null, Name);
				FlxG.state = state;
			}
		}
		protected void _returnToSafeState()
		{
			if(GameVars.GameMode() == GameMode.GameMode_Main)
			{
                MenuMainState state = new MenuMainState(true, false);
				FlxG.state = state;
			}
			else
			{
                MenuMainState state = new MenuMainState(true, false);
				FlxG.state = state;
			}
		}
		/// <summary>
		/// Universe navigation is handed to the player behaviour as a GoToNext or GoToPrevious
		/// message, chosen by m_bNextLevel.
		/// </summary>
		protected void _checkLaunchNextLevelInUniverse()
		{
			if(m_bLoadLevelInUniverseRequested)
			{
				m_bLoadLevelInUniverseRequested = false;
				if(m_bNextLevel)
				{
                   m_playerBehaviour.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_GoToNextLevelInUniverse);
				}
				else
				{
                    m_playerBehaviour.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_GoToPreviousLevelInUniverse);
				}
			}			
		}
		/// <summary>
		/// Deferred: only flags are set here, and _checkLaunchNextLevelInUniverse acts on them in
		/// update. Calling next and then previous in one frame keeps the last direction.
		/// </summary>
		public void launchNextLevelInUniverseDeffered()
		{
			m_bLoadLevelInUniverseRequested = true;
			m_bNextLevel = true;
		}
		public void launchPreviousLevelInUniverseDeffered()
		{
			m_bLoadLevelInUniverseRequested = true;
			m_bNextLevel = false;
		}

        /// <summary>
        /// The sequence name is stored with the request. Another call before the next update
        /// overwrites both the name and the direction.
        /// </summary>
        public void launchNextLevelInSequenceDeffered(string _sequenceName)
		{
			m_bLoadLevelSequenceRequested = true;
            m_bNextLevel = true;
            m_LoadLevelSequenceRequestedName = _sequenceName;
		}
        public void launchPreviousLevelInSequenceDeferred(string _sequenceName)
		{
			m_bLoadLevelSequenceRequested = true;
			m_bNextLevel = false;
            m_LoadLevelSequenceRequestedName = _sequenceName;
		}


		/// <summary>
		/// Skips any actor whose flag is already cleared. Otherwise it clears the flag first so the
		/// actor can be queued again, and moves an actor still in the passive iso layer to the
		/// active one. The bloc manager then recomputes its auto animation.
		/// </summary>
		protected void _flushRecomputeGroundAnimList()
		{
			if (m_toRecomputeGroundAnim.Count > 0)
			{
				foreach (Actor actor in m_toRecomputeGroundAnim)
				{
					if (actor.hasFlag(Actor.eSpecialFlag.eSpecialFlag_GroundToBeRecomputed))
					{
						actor.removeFlag(Actor.eSpecialFlag.eSpecialFlag_GroundToBeRecomputed);
						if(actor.hasFlag(Actor.eSpecialFlag.eSpecialFlag_PassiveIso))
						{
							_transferIsoPassiveActorToIsoActive(actor);
						}
						m_blocManager.computeAutoAnimForActor(actor);
					}
				}
				m_toRecomputeGroundAnim.Clear();
			}
		}
		public void addToRecomputeGroundAnimActor(Actor _actor)
		{
			if (!_actor.hasFlag(Actor.eSpecialFlag.eSpecialFlag_GroundToBeRecomputed))
			{
				_actor.addFlag(Actor.eSpecialFlag.eSpecialFlag_GroundToBeRecomputed);
				m_toRecomputeGroundAnim.Add(_actor);
			}
		}


		/// <summary>
		/// Runs first in update, so actors removed during the last frame leave their layers and are
		/// killed before this frame's collisions.
		/// </summary>
		protected void _tmpFlushToDeleteList()
		{
			if(m_actorsGarbage.Count > 0)
			{
				foreach(Actor actor in m_actorsGarbage)
				{
					_realRemoveActorFromLayer(actor.TmpDeleteLayer, actor);
					actor.kill();
				}
				m_actorsGarbage.Clear();
			}
		}

		protected void _addActorToGarbage(Actor _actor, BelleroGroup _layer)
		{
			_actor.TmpDeleteLayer = _layer;
			m_actorsGarbage.Add(_actor);
		}
		
		/// <summary>
		/// Guarded so managers are cleared only once. Afterwards update returns early in playable
		/// modes.
		/// </summary>
		public void destroy()
		{
			if(!m_bManagerDestroyed)
			{
				_destructManagers();
				m_bManagerDestroyed = true;
			}
		}

		/// <summary>
		/// The parameter is overwritten to true, so every real mode change runs _checkLoadSave and
		/// then raises LevelModeChanged. Setting the current mode does nothing.
		/// </summary>
		protected void _setMode(Level.eLevelMode _mode, bool _bCheckAutoSave)
		{
			_bCheckAutoSave = true;
			if(m_mode != _mode)
			{
				Level.eLevelMode prevMode = m_mode;
				m_mode = _mode;
				if (_bCheckAutoSave)
				{
					_checkLoadSave(prevMode, m_mode);	
				}				
				if(LevelModeChanged != null)
				{
					LevelModeChanged(this, null);
				}
			}
		}

		/// <summary>
		/// Moves the bounds so leftBottom becomes (0,0) and records the offset. Example: leftBottom
		/// (-32, 96) and rightTop (64, -16) give shift (32, -96), leftBottom (0, 0) and rightTop
		/// (96, -112). Width stays 96 and height stays 112.
		/// </summary>
		protected void _computeBBoxShifted()
		{
			_computeLayerBBox(m_layerPhysics, true);
			m_bboxShift.X = -m_leftBottom.X;
			m_bboxShift.Y = -m_leftBottom.Y;
			
			m_leftBottom.X += m_bboxShift.X;
			m_leftBottom.Y += m_bboxShift.Y;
			m_rightTop.X += m_bboxShift.X;
			m_rightTop.Y += m_bboxShift.Y;
		}
		/// <summary>
		/// Keeps the shift just used by a save in m_bboxShiftOld and zeroes the current one.
		/// </summary>
		protected void _reinitShift()
		{
			m_bboxShiftOld = m_bboxShift;
			m_bboxShift = Vector2.Zero;
		}
		/// <summary>
		/// An empty layer leaves the bounds untouched. With _bInitMinMax, the bounds first collapse
		/// onto the first actor's top-left corner. Every member, the first one included, then
		/// widens them.
		/// </summary>
		protected void _computeLayerBBox(FlxGroup _layer, bool _bInitMinMax)
		{
			Actor currentActor = null;
			if(_layer.members.Count > 0)
			{
				if(_bInitMinMax)
				{
					currentActor = _layer.members[0] as Actor;
					m_leftBottom.X = m_rightTop.X = currentActor.x;
					m_leftBottom.Y = m_rightTop.Y = currentActor.y;
				}
				_updateMinMax(_layer.members[0] as Actor);
				for (int i = 0; i < _layer.members.Count; i++)
				{
					currentActor = _layer.members[i] as Actor;
					_updateMinMax(currentActor);
				}
			}
		}
		/// <summary>
		/// Widens the bounds to include the actor. Each axis tests one side at a time: if the right
		/// edge grows, the left is not checked, and if the top moves up, the bottom is not checked.
		/// Example: rightTop.X 12 and an actor at x 10 with width 5 give rightTop.X 15.
		/// </summary>
		protected void _updateMinMax(Actor _actor)
		{
			float limit = _actor.x + _actor.width;
			if(m_rightTop.X < limit)
			{
				m_rightTop.X = limit;
			}
			else if(m_leftBottom.X > _actor.x)
			{
				m_leftBottom.X = _actor.x;
			}
			limit = _actor.y + _actor.height;
			if(m_rightTop.Y > _actor.y)
			{
				m_rightTop.Y = _actor.y;
			}
			else if(m_leftBottom.Y < limit)
			{
				m_leftBottom.Y = limit;
			}
		}
		/// <summary>
		/// Captures the player position before any reload. Edit to Play or Test saves and reloads
		/// the level; in Test the player is then put at its old position plus the shift that save
		/// just applied. Play or Test to Edit reloads and restores the unshifted position. Other
		/// changes do nothing.
		/// </summary>
		protected void _checkLoadSave(Level.eLevelMode _oldMode, Level.eLevelMode _newMode)
		{
			float prevPosX = 0;
			float prevPosY = 0;
			bool bPlayerSpawned = false;
			if(m_player != null)
			{
				prevPosX = m_player.x;
				prevPosY = m_player.y;
				bPlayerSpawned = true;
			}
			if(_oldMode == BELLERO.Level.eLevelMode.eLevelMode_Edit)
			{
				if(_newMode == BELLERO.Level.eLevelMode.eLevelMode_Play || _newMode == BELLERO.Level.eLevelMode.eLevelMode_Test)
				{
					SaveLevel(m_name);
					LoadLevel(m_name, false);
					if(bPlayerSpawned && _newMode == BELLERO.Level.eLevelMode.eLevelMode_Test)
					{
						m_player.x = prevPosX + m_bboxShiftOld.X;
						m_player.y = prevPosY + m_bboxShiftOld.Y;
					}
				}
			}
			else if(_newMode == BELLERO.Level.eLevelMode.eLevelMode_Edit)
			{
				if(_oldMode == BELLERO.Level.eLevelMode.eLevelMode_Play || _oldMode == BELLERO.Level.eLevelMode.eLevelMode_Test)
				{
					LoadLevel(m_name, true);
					if(bPlayerSpawned)
					{
						m_player.x = prevPosX;
						m_player.y = prevPosY;
					}
				}
			}
		}
		/// <summary>
		/// Only Edit mode switches the editor on here; other modes leave it as it is.
		/// </summary>
		protected void _syncEditorDependingMode()
		{
			BELLERO.Level.eLevelMode mode = m_mode;
			if(mode == BELLERO.Level.eLevelMode.eLevelMode_Edit)
			{
				m_editor.enterEditMode();
			}
		}

		public void recomputeGround()
		{
			BlocManager.RecomputeGround(m_layerPhysics, m_editor.getActorCursor());
		}
		/// <summary>
		/// Does nothing if already in Play. Otherwise it leaves the editor first, then changes
		/// mode, which may save and reload.
		/// </summary>
		public void enterPlayMode(bool _bCheckAutoSave)
		{
			if(m_mode != BELLERO.Level.eLevelMode.eLevelMode_Play)
			{
				m_editor.leaveEditMode();
				_setMode(BELLERO.Level.eLevelMode.eLevelMode_Play, _bCheckAutoSave);
			}
		}
		public void enterTestMode()
		{
			if(m_mode != BELLERO.Level.eLevelMode.eLevelMode_Test)
			{
				m_editor.leaveEditMode();
				_setMode(BELLERO.Level.eLevelMode.eLevelMode_Test, true);
			}
		}
		/// <summary>
		/// Enters the editor before the mode change, so the reload in _checkLoadSave runs with the
		/// editor active.
		/// </summary>
		public void enterEditMode()
		{
			if(m_mode != BELLERO.Level.eLevelMode.eLevelMode_Edit)
			{
				m_editor.enterEditMode();
				_setMode(BELLERO.Level.eLevelMode.eLevelMode_Edit, true);
				MusicManager.Instance.playTracks(null, null, 0.0f, true);
			}
		}

		/// <summary>
		/// Returns false while no editor exists; otherwise it reads Editor.EditMode rather than
		/// m_mode.
		/// </summary>
		public bool inEditMode()
		{
			if(m_editor == null)
			{
				return false;
			}
			return Editor.EditMode;
		}
		
		public void SaveLevel(string _name)
		{
			m_name = _name;
			save(_name);
		}
		/// <summary>
		/// After the load, playable modes get a new black vignette sprite that is fixed to the
		/// screen, centred, and scaled to the screen width plus 8. With a 1280-wide screen and a
		/// 512-wide sprite, the scale is 1288 / 512 = 2.515625. The editor is told about the load
		/// in every mode.
		/// </summary>
		public void LoadLevel(string _loadName, bool _enterEditModeBeforeLoading)
		{
			load(_loadName);

			if(PlayableMode)
			{
                m_vignettage = m_editor.instanciateSprite("vignettage");
                m_vignettage.color = Color.Black;
                m_vignettage.scrollFactor = Vector2.Zero;
                m_vignettage.UseRounding = false;
                m_vignettage.x = (FlxG.width * 0.5f) - (m_vignettage.width * 0.5f);
				m_vignettage.y = (FlxG.height * 0.5f) - (m_vignettage.height * 0.5f);
                m_vignettage.scale = (FlxG.width+ 2*4) / m_vignettage.width;
                
                LayerVignettage.add(m_vignettage);

                m_pauseMenu.updatePauseScreenTitle();
			}

			m_editor.onLevelLoaded();
		}
		
		public void colorizeForBlocMode(Color _color, bool _puzzleColorize)
		{
			colorizeForBlocMode(m_layerPhysics, _color, null, _puzzleColorize);
			foreach(FlxGroup layer in m_layersBackground)
			{
				colorizeForBlocMode(layer, _color, null, _puzzleColorize);
			}
			colorizeForBlocMode(m_layerPassiveIsoDisplay, _color, null, _puzzleColorize);
			foreach(FlxGroup layer in m_layersForeground)
			{
				colorizeForBlocMode(layer, _color, null, _puzzleColorize);
			}
			colorizeForBlocMode(m_layerPlayer, _color, m_player, _puzzleColorize);
		}
		/// <summary>
		/// Skips the exception actor. Paint actors are tinted by multiplying each channel by the
		/// given colour over 255, or reset to their default colour by message. Example: red 200
		/// with 128 gives (int)(200 * 0.50196) = 100. All other actors take the colour as is.
		/// </summary>
		public void colorizeForBlocMode(FlxGroup _layer, Color _color, Actor _exceptionOrNil, bool _puzzleColorize)
		{
			Actor actor = null;
			for(int i = 0; i < _layer.members.Count; i++)
			{
				actor = _layer.members[i] as Actor;
				if(actor != null)
				{
					if((_exceptionOrNil == null || !actor.Equals(_exceptionOrNil)))
					{
						if(actor.Material == Actor.eActorMaterial.eActorMaterial_Paint)
						{
							if(_puzzleColorize)
							{
								actor.color = new Color((int)(actor.color.R*(_color.R/255.0f)),(int)(actor.color.G*(_color.G/255.0f)),(int)(actor.color.B*(_color.B/255.0f)));
							}							
							else
							{
								actor.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_ActorInitDefaultColor);
							}
						}
						else
							actor.color = _color;
					}
				}
			}
		}
		
		/// <summary>
		/// Creates every layer once per Level. This order fills the two background and two
		/// foreground lists; draw order is set separately by registerLayer.
		/// </summary>
		protected void _buildLayers()
		{
			m_layersBackground = new List<BelleroGroup>();
			m_layersForeground = new List<BelleroGroup>();
			_addLayer(BelleroGroup.BELLEROLayerType.BELLEROLayerType_Background);
			_addLayer(BelleroGroup.BELLEROLayerType.BELLEROLayerType_Background);
			_addLayer(BelleroGroup.BELLEROLayerType.BELLEROLayerType_Portal);
			_addLayer(BelleroGroup.BELLEROLayerType.BELLEROLayerType_PieceProjection);
			_addLayer(BelleroGroup.BELLEROLayerType.BELLEROLayerType_BlocDelimiter);
			_addLayer(BelleroGroup.BELLEROLayerType.BELLEROLayerType_Physics);
			_addLayer(BelleroGroup.BELLEROLayerType.BELLEROLayerType_Player);
			_addLayer(BelleroGroup.BELLEROLayerType.BELLEROLayerType_PassiveIsoRendering);
			_addLayer(BelleroGroup.BELLEROLayerType.BELLEROLayerType_ActiveIsoRendering);
			_addLayer(BelleroGroup.BELLEROLayerType.BELLEROLayerType_Foreground);
			_addLayer(BelleroGroup.BELLEROLayerType.BELLEROLayerType_Foreground);
            _addLayer(BelleroGroup.BELLEROLayerType.BELLEROLayerType_ParticleEffects);
			_addLayer(BelleroGroup.BELLEROLayerType.BELLEROLayerType_PostProcess);
			_addLayer(BelleroGroup.BELLEROLayerType.BELLEROLayerType_Vignettage);
			_addLayer(BelleroGroup.BELLEROLayerType.BELLEROLayerType_Hud);
		}
		/// <summary>
		/// Background and foreground layers are appended. Every other type is stored only the first
		/// time; a second request is discarded, as are None and unknown types. Portal,
		/// post-process, vignettage and HUD layers get a zero scroll factor so they stay fixed to
		/// the screen.
		/// </summary>
		protected void _addLayer(BelleroGroup.BELLEROLayerType _layerType)
		{
			BelleroGroup layer = new BelleroGroup();
			layer.LayerType = _layerType;

			switch(_layerType)
			{
				case BelleroGroup.BELLEROLayerType.BELLEROLayerType_Foreground:
					m_layersForeground.Add(layer);
				break;
				case BelleroGroup.BELLEROLayerType.BELLEROLayerType_Background:
					m_layersBackground.Add(layer);
				break;
				case BelleroGroup.BELLEROLayerType.BELLEROLayerType_Player:
					if(m_layerPlayer == null)
						m_layerPlayer = layer;
					else
						layer = null;
				break;
				case BelleroGroup.BELLEROLayerType.BELLEROLayerType_Physics:
					if(m_layerPhysics == null)
						m_layerPhysics = layer;
					else
						layer = null;
				break;
                case BelleroGroup.BELLEROLayerType.BELLEROLayerType_PieceProjection:
					if(m_layerPieceProjection == null)
                    {
                        m_layerPieceProjection = layer;
                    }						
					else
					{
						layer = null;
                    }
					break;
                case BelleroGroup.BELLEROLayerType.BELLEROLayerType_PostProcess:
					if(m_layerPostProcess == null)
					{
                        m_layerPostProcess = layer;
						m_layerPostProcess.scrollFactor = Microsoft.Xna.Framework.Vector2.Zero;
					}						
					else
						layer = null;
				break;
                case BelleroGroup.BELLEROLayerType.BELLEROLayerType_BlocDelimiter:
					if(m_layerBlocDelimiter == null)
						m_layerBlocDelimiter = layer;
					else
						layer = null;
					break;
                case BelleroGroup.BELLEROLayerType.BELLEROLayerType_ParticleEffects:
					if(m_layerParticleEffects == null)
                    {
                        m_layerParticleEffects = layer;
                    }						
					else
					{
						layer = null;
                    }
					break;
                case BelleroGroup.BELLEROLayerType.BELLEROLayerType_Vignettage:
					if(m_layerVignettage == null)
					{
                        m_layerVignettage = layer;
						m_layerVignettage.scrollFactor = Microsoft.Xna.Framework.Vector2.Zero;
					}						
					else
						layer = null;
				break;
                case BelleroGroup.BELLEROLayerType.BELLEROLayerType_Portal:
					if(m_layerPortal == null)
					{
                        m_layerPortal = layer;
						m_layerPortal.scrollFactor = Microsoft.Xna.Framework.Vector2.Zero;
					}						
					else
						layer = null;
				break;
                case BelleroGroup.BELLEROLayerType.BELLEROLayerType_Hud:
					if(m_layerHud == null)
					{
                        m_layerHud = layer;
						m_layerHud.scrollFactor = Microsoft.Xna.Framework.Vector2.Zero;
					}						
					else
						layer = null;
				break;
				case BelleroGroup.BELLEROLayerType.BELLEROLayerType_ActiveIsoRendering:				
					if(m_layerActiveIsoDisplay == null)
						m_layerActiveIsoDisplay = layer;
					else
						layer = null;
					break;
				case BelleroGroup.BELLEROLayerType.BELLEROLayerType_PassiveIsoRendering:
					if(m_layerPassiveIsoDisplay == null)
						m_layerPassiveIsoDisplay = layer;
					else
						layer = null;
					break;
				case BelleroGroup.BELLEROLayerType.BELLEROLayerType_None:
				default:
					layer = null;
				break;
			}
		}

		public Actor instanciateActor(string _friendly)
		{
            return ResourcesLibrary.Instance.InstanciateActor(_friendly, this);
		}
		public FlxSprite instanciateSprite(string _friendly)
		{
			return m_editor.instanciateSprite(_friendly);
		}

		/// <summary>
		/// Adds layers to the state in draw order, back to front. The physics, player and
		/// piece-projection layers are not added here; addActorToLayer mirrors physics and player
		/// actors into the active iso layer. Editor, pause menu and editor menu layers go on top.
		/// </summary>
		public void registerLayer(FlxState _ownerState)
        {
			_ownerState.add(m_layersBackground[0]);
			_ownerState.add(m_layersBackground[1]);
			_ownerState.add(m_layerPortal);
			_ownerState.add(m_layerActiveIsoDisplay);
			_ownerState.add(m_layerPassiveIsoDisplay);
            
			foreach(FlxGroup layer in m_layersForeground)
			{
				_ownerState.add(layer);
			}

			_ownerState.add(m_layerBlocDelimiter);
            _ownerState.add(m_layerParticleEffects);
			_ownerState.add(m_layerPostProcess);
		    _ownerState.add(m_layerVignettage);
		    _ownerState.add(m_layerHud);

            m_editor.registerLayer(_ownerState);
            m_pauseMenu.registerLayer();
            m_menu.registerLayer(_ownerState);
        }

		/// <summary>
		/// Delegates only to the active iso layer.
		/// </summary>
		public void alwaysUpdate()
		{
			m_layerActiveIsoDisplay.alwaysUpdate();
		}

		public void update()
		{
			// Returns early once managers are cleared in a playable mode, because the simulation
			// below uses them.
			if(m_bManagerDestroyed && PlayableMode)
			{
				return;
			}

			uint prevUpdateId = m_lastUpdateFrameId;
			uint currentUpdateId = FlxG.FrameId;
			m_lastUpdateFrameId = FlxG.FrameId;
			
			_tmpFlushToDeleteList();
			
			_flushRecomputeGroundAnimList();
			
			_handleInput();

			// handle editor
			if(m_menu.Visible)
			{
				// While the editor menu is shown, it takes the update instead of the editor.
				m_menu.update();
			}
			else if(m_mode == Level.eLevelMode.eLevelMode_Edit)
			{
				m_editor.update();
			}
            
            // The pause menu updates every frame, paused or not.
            m_pauseMenu.update();
			// Simulation runs only outside Edit mode and while unpaused. It does player
			// collisions, then bloc collisions for the player unless it is being debug-grabbed,
			// then each enemy, then the managers in this order.
			if(!m_bPause && m_mode != Level.eLevelMode.eLevelMode_Edit)
			{
				m_player.checkCollisions();
				if(!m_playerBehaviour.DebugGrabMove)
				{
					m_blocManager.collideFast(m_player);
				}

				//Update level ennemies - camera should not follow them
				if(m_ennemiesToCollide.members.Count > 0)
				{
					for(int i = 0; i < m_ennemiesToCollide.members.Count; ++i)
					{
						m_blocManager.collideFast(m_ennemiesToCollide.members[i] as Actor);
					}
				}

				m_dialogManager.update();

				m_blocManager.update();

                m_particlesManager.update();

				m_tweenerManager.update();

				m_blocSoundManager.update();				
			}
			// Sorted here only when the layer has no special sort of its own; _loadEnd turns that
			// on for every loaded level.
			if(!m_layerActiveIsoDisplay.SpecialSortRendering)
			{
				sortIsoLayer(m_layerActiveIsoDisplay);
			}

			// Pending requests are handled after the frame's simulation, in this order, and each
			// check clears its own flag.
			_checkLaunchNextLevelInSequence();
			_checkRestartLevel();
			_checkGoToThanksLevel();
			_checkLaunchNextLevelInUniverse();
			_checkReturnToLevelHub();
			_checkReturnToMainMenu();

			_checkTracks();
		}
		
		/// <summary>
		/// Runs once: if no sound spawner is counted, default tracks are started. The flag is then
		/// cleared either way.
		/// </summary>
		protected void _checkTracks()
		{
			if(m_bCheckTracks)
			{
				if(m_soundSpawnerCount == 0)
				{
					MusicManager.Instance.playTracks(null, null, 1, false);
				}
				m_bCheckTracks = false;
			}
		}

		IsoActorComparer m_isoComparer = new IsoActorComparer();
		/// <summary>
		/// Sorts the members list in place with IsoActorComparer. The physics layer is also sorted
		/// this way before it is saved.
		/// </summary>
		public void sortIsoLayer(FlxGroup _isoLayer)
		{
			_isoLayer.members.Sort(m_isoComparer);
		}

		protected uint m_lastUpdateFrameId = 0;
		private MenuEditor  m_menu = null;
        protected PauseFakeState m_pauseMenu = null;

		/// <summary>
		/// In playable modes, Back toggles the editor menu only when editing is allowed. Pause
		/// toggles on Start, on Guide when unpaused and allowed, or on A while paused. m_bPause
		/// copies the pause menu state, and camera follow is off while paused. Outside playable
		/// modes, Start or Back toggles the editor menu.
		/// </summary>
		protected void _handleInput()
		{
			if(PlayableMode)
			{				
				if(allowEdit() && InputManager.IsNewButtonPress(Buttons.Back))
				{
					m_menu.Visible = !m_menu.Visible;
				}
				if(InputManager.IsNewButtonPress(Buttons.Start) || (!m_bPause && InputManager.IsNewGuidePress() && (GuidePauseAllowed)) || (m_bPause && InputManager.IsNewButtonPress(Buttons.A)))
				{
					m_pauseMenu.togglePause();
					m_bPause = m_pauseMenu.Pause;
					FlxG.DoFollowAvailable = !m_pauseMenu.Pause;
				}	
			}
			else
			{
				if(InputManager.IsNewButtonPress(Buttons.Start) || InputManager.IsNewButtonPress(Buttons.Back))
				{				
					m_menu.Visible = !m_menu.Visible;
				}
			}
		}
		
		/// <summary>
		/// Called once from the constructor with no sender; after a load, _reinitPlayer repeats
		/// these two steps.
		/// </summary>
		protected void _levelJustLoaded(object sender, System.EventArgs e)
		{
			_placePlayerAtSpawnpoint();
			_setupFollowAndBounce();
		}
		protected void _setupFollowAndBounce()
		{
		}
		/// <summary>
		/// Only Play mode moves the player. Its x is the spawn x plus half the player's X offset,
		/// and its bottom lines up with the spawn's bottom. Example: spawn y 100 and height 32 with
		/// player height 48 give y 84.
		/// </summary>
		protected void _placePlayerAtSpawnpoint()
		{
			if(m_playerSpawnpoint != null)
			{
				if(m_mode == Level.eLevelMode.eLevelMode_Play)
				{
					m_player.x = m_playerSpawnpoint.x + m_player.offset.X * 0.5f;
					m_player.y = m_playerSpawnpoint.y + m_playerSpawnpoint.height - m_player.height;
				}
			}
		}
		/// <summary>
		/// Stops camera follow by passing null to FlxG.follow.
		/// </summary>
		protected void _levelBeingDestroy(object sender, System.EventArgs e)
		{
			FlxG.follow(null, 0);
		}
		/// <summary>
		/// Destroys every layer, clears managers and the switch observer, kills the player, and
		/// drops the listeners and enemies. m_player is null afterwards, which lets _reinitPlayer
		/// pick the player from the next loaded player layer. Managers stay cleared until a
		/// playable load rebuilds them.
		/// </summary>
		public void unload()
		{
			foreach(FlxGroup layer in m_layersBackground)
			{
				_detroyLayer(layer);
			}
			foreach(FlxGroup layer in m_layersForeground)
			{
				_detroyLayer(layer);
			}
			
			_detroyLayer(m_layerPhysics);
			_detroyLayer(m_layerPlayer);
			_detroyLayer(m_layerPortal);
            _detroyLayer(m_layerPassiveIsoDisplay);
            _detroyLayer(m_layerActiveIsoDisplay);
			_detroyLayer(m_layerBlocDelimiter);
            _detroyLayer(m_layerPieceProjection);
			_detroyLayer(m_layerParticleEffects);
			_detroyLayer(m_layerPostProcess);
			_detroyLayer(m_layerVignettage);
		    _detroyLayer(m_layerHud);
			
			_destructManagers();
			_destructSwitchObserver();
			
			if(m_player != null)
			{
				m_player.kill();
				m_player = null;
				m_playerBehaviour = null;
			}

			m_puzzleOnOffListeners.Clear();
			m_ennemiesToCollide.destroy();
		}
		/// <summary>
		/// Loads the built-in one-actor level and switches to Edit mode.
		/// </summary>
		public void newLevel()
		{
			_loadDefaultLevel();
			enterEditMode();
		}
		
		/// <summary>
		/// Creates components for actors in the background, foreground, physics, passive iso and
		/// player layers. It then initializes doors through the switch observer, which exists only
		/// in playable modes.
		/// </summary>
		protected void _initLayers()
		{
			foreach(FlxGroup layer in m_layersBackground)
			{
				_initLayer(layer);
			}
			foreach(FlxGroup layer in m_layersForeground)
			{
				_initLayer(layer);
			}
			
			_initLayer(m_layerPhysics);
            _initLayer(m_layerPassiveIsoDisplay);
			_initLayer(m_layerPlayer);
			
			_initDoors();
		}
		/// <summary>
		/// Casts each member to Actor, and createComponents ties it to this level.
		/// </summary>
		protected void _initLayer(FlxGroup _layer)
		{
			Actor actor;
			for(int i = 0; i < _layer.members.Count; i++)
			{
				actor = _layer.members[i] as Actor;
				actor.createComponents(this);
			}
		}
		protected void _detroyLayer(FlxGroup _layer)
		{
			_layer.destroy();
		}
		
		
		/// <summary>
		/// Computes the shifted bounds first, so the Level element and every actor use the same
		/// shift. The physics layer is sorted into iso order before it is written. Background and
		/// foreground ids count from 0; physics and player use 0, matching how _loadLayers looks
		/// them up. The shift is reset at the end.
		/// </summary>
		protected string _buildLevelContentXmlString()
		{
			_computeBBoxShifted();

			int index = 0;
			string result = "";

			StringWriter strwriter = new StringWriter();
			strwriter.WriteLine("<Level name=\"{0}\" lbx=\"{1}\" lby=\"{2}\" rtx=\"{3}\" rty=\"{4}\" version=\"{5}\">", 
								m_name, m_leftBottom.X, m_leftBottom.Y, m_rightTop.X, m_rightTop.Y, GameVars.GameVersion);
			index = 0;
			foreach(BelleroGroup layer in m_layersBackground)
			{
				_writeLayer(strwriter, layer, index);
				++index;
			}
			
			index = 0;			
			sortIsoLayer(m_layerPhysics);
			_writeLayer(strwriter, m_layerPhysics, index);
			index = 0;			
			_writeLayer(strwriter, m_layerPlayer, index);
			index = 0;
			foreach(BelleroGroup layer in m_layersForeground)
			{
				_writeLayer(strwriter, layer, index);
				++index;
			}
			strwriter.WriteLine("</Level>");
			result = strwriter.ToString();
			_reinitShift();
			return result;
		}

		/// <summary>
		/// Never writes the editor cursor actor. Each actor's x and y are moved by the shift, and
		/// its index position and friendly name are written. Actors with overridden parameters get
		/// ParamsOverride elements. These hold only editable int, float and string parameters that
		/// differ from the library actor with the same friendly name.
		/// </summary>
		protected void _writeLayer(StringWriter _stringWriter, BelleroGroup _layer, int _id)
		{
			_stringWriter.WriteLine("<Layer type=\"{0}\" id=\"{1}\">", _layer.LayerType, _id);
			Actor actor = null;
			Actor cursorActor = m_editor != null ? m_editor.getActorCursor() : null;
			for(int i = 0; i < _layer.members.Count; i++)
			{
				actor = (Actor)_layer.members[i];
				if(actor != null && !actor.Equals(cursorActor))
				{
					actor.x += m_bboxShift.X;
					actor.y += m_bboxShift.Y;
					
					if(actor.HasBehavioursParamsOverride)
					{
						_stringWriter.WriteLine("\t<Actor x=\"{0}\" y=\"{1}\" friendly=\"{2}\">", 
												actor.IndexPosX, actor.IndexPosY, actor.FriendlyName);						
						Actor refActor = m_editor.getLibraryActor(actor.FriendlyName);
						foreach(Behaviour behaviour in actor.Behaviours)
						{
							if(behaviour.HasParamOverride)
							{
								_stringWriter.WriteLine("\t\t<ParamsOverride id=\"{0}\">", behaviour.Id);
								
								Behaviour refBehaviour = refActor.getBehaviour(behaviour.Id);
								
								// The three blocks below differ only in parameter type. Each
								// compares against the reference behaviour of the same id.
								if(behaviour.IntParamsDictionary != null)
								{
									BehaviourParameter<int> actorParam;
									int refParamValue;
									foreach(System.Collections.Generic.KeyValuePair<string, BehaviourParameter<int>> pair in behaviour.IntParamsDictionary)
									{
										actorParam = pair.Value;
										if(actorParam.isEditable())
										{
											refParamValue = refBehaviour.getIntParameter(pair.Key);
											if(refParamValue != actorParam.getValue())
											{
												_stringWriter.WriteLine("\t\t\t<Param id=\"{0}\" type=\"int\" value=\"{1}\"/>", pair.Key, actorParam.getValue().ToString());
											}
										}
									}
								}
								if(behaviour.FloatParamsDictionary != null)
								{
									BehaviourParameter<float> actorParam;
									float refParamValue;
									foreach(System.Collections.Generic.KeyValuePair<string, BehaviourParameter<float>> pair in behaviour.FloatParamsDictionary)
									{
										actorParam = pair.Value;
										if(actorParam.isEditable())
										{
											refParamValue = refBehaviour.getFloatParameter(pair.Key);
											if(refParamValue != actorParam.getValue())
											{
												_stringWriter.WriteLine("\t\t\t<Param id=\"{0}\" type=\"float\" value=\"{1}\"/>", pair.Key, actorParam.getValue().ToString());
											}
										}
									}
								}
								if(behaviour.StringParamsDictionary != null)
								{
									BehaviourParameter<string> actorParam;
									string refParamValue;
									foreach(System.Collections.Generic.KeyValuePair<string, BehaviourParameter<string>> pair in behaviour.StringParamsDictionary)
									{
										actorParam = pair.Value;
										if(actorParam.isEditable())
										{
											refParamValue = refBehaviour.getStringParameter(pair.Key);
											if(refParamValue != actorParam.getValue())
											{
												_stringWriter.WriteLine("\t\t\t<Param id=\"{0}\" type=\"string\" value=\"{1}\"/>", pair.Key, actorParam.getValue().ToString());
											}
										}
									}
								}
								_stringWriter.WriteLine("\t\t</ParamsOverride>");
							}
						}
						_stringWriter.WriteLine("\t</Actor>");
					}
					else
					{
						_stringWriter.WriteLine("\t<Actor x=\"{0}\" y=\"{1}\" friendly=\"{2}\"/>", 
												actor.IndexPosX, actor.IndexPosY, actor.FriendlyName);
					}
				}
			}
			_stringWriter.WriteLine("</Layer>");
		}

		/// <summary>
		/// Scans the player layer until both the player and the spawn point are known. The player
		/// is the first actor with Player material; the spawn point is the first named
		/// spawn_player. In playable modes _initLayers creates the player's components with its
		/// layer, so only Edit mode creates them here.
		/// </summary>
		protected void _reinitPlayer()
		{
			Actor actorExt = null;
			for(int i = 0; (m_player == null || m_playerSpawnpoint == null) && i < m_layerPlayer.members.Count; i++)
			{			
				actorExt = m_layerPlayer.members[i] as Actor;
                            
                if(m_player == null && actorExt.Material == Actor.eActorMaterial.eActorMaterial_Player)
				{
					m_player = actorExt;
					if(m_mode == Level.eLevelMode.eLevelMode_Edit)
					{
						m_player.createComponents(this);
					}
					m_playerBehaviour = m_player.getBehaviour("player") as BELLERO.Behaviours.BTM.PlayerBehaviour;
				}
				else if(m_playerSpawnpoint == null && actorExt.FriendlyName == "spawn_player")
				{
					setPlayerSpawnPoint(actorExt);
				}
			}
			_placePlayerAtSpawnpoint();
			_setupFollowAndBounce();
		}
		
		/// <summary>
		/// Parses XML text with LINQ to XML and loads it the same way as a content document.
		/// </summary>
		protected void _loadFromXmlString(string _xmlContent)
		{
            System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Parse(_xmlContent);
			_loadFromXmlDoc(doc);
		}
		/// <summary>
		/// Attributes come first, since that step builds the managers and switch observer before
		/// any actor is created.
		/// </summary>
		protected void _loadFromXmlDoc(System.Xml.Linq.XDocument _doc)
		{
			_loadLevelAttributes(_doc);
			_loadLayers(_doc);
		}
		
		/// <summary>
		/// The name and the four bound attributes must be present and numeric. Version falls back
		/// to 1.0.0.0.
		/// </summary>
		protected void _loadLevelAttributes(System.Xml.Linq.XDocument _doc)
		{
			System.Xml.Linq.XElement root = _doc.Root;
			
			m_name = root.Attribute("name").Value;
			
			m_leftBottom.X = System.Convert.ToSingle(root.Attribute("lbx").Value);
			m_leftBottom.Y = System.Convert.ToSingle(root.Attribute("lby").Value);
			m_rightTop.X = System.Convert.ToSingle(root.Attribute("rtx").Value);
			m_rightTop.Y = System.Convert.ToSingle(root.Attribute("rty").Value);
			
			System.Xml.Linq.XAttribute versionAttribute = root.Attribute("version");
			if(versionAttribute != null && versionAttribute.Value.Length > 0)
			{
				m_version = versionAttribute.Value;
			}
			else
			{
				m_version = "1.0.0.0";
			}
			
			_buildManagers();
			
			_buildSwitchObserver();
		}
		
		/// <summary>
		/// Layer type names are parsed case-insensitively. Ids pick a background or foreground list
		/// slot; physics and player ignore the id. Each Actor element is instanced by friendly
		/// name, given its index position and any parameter overrides, then added through
		/// addActorToLayer, which also mirrors it into the iso layers.
		/// </summary>
		protected void _loadLayers(System.Xml.Linq.XDocument _doc)
		{
			System.Xml.Linq.XElement root = _doc.Root;
			
			string layerType;
			BelleroGroup.BELLEROLayerType iLayerType;
			string actorFriendly;
			int iLayerId;
			int actorPosX;
			int actorPosY;
			Actor createdActor;
			BelleroGroup createdLayer;
            
            foreach(System.Xml.Linq.XElement elemLayer in root.Descendants("Layer"))
            {
                layerType = elemLayer.Attribute("type").Value;
                iLayerType = (BelleroGroup.BELLEROLayerType)System.Enum.Parse(typeof(BelleroGroup.BELLEROLayerType), layerType, true);
                iLayerId = System.Convert.ToInt32(elemLayer.Attribute("id").Value);
                
                createdActor = null;
                createdLayer = null;
                switch(iLayerType)
                {
				case BelleroGroup.BELLEROLayerType.BELLEROLayerType_Background:
					createdLayer = m_layersBackground[iLayerId];
				break;
				case BelleroGroup.BELLEROLayerType.BELLEROLayerType_Foreground:
					createdLayer = m_layersForeground[iLayerId];
				break;
				case BelleroGroup.BELLEROLayerType.BELLEROLayerType_Physics:
					createdLayer = m_layerPhysics;
                    break;
                case BelleroGroup.BELLEROLayerType.BELLEROLayerType_Player:
                    createdLayer = m_layerPlayer;
                    break;
                }
                foreach(System.Xml.Linq.XElement elemActor in elemLayer.Descendants("Actor"))
                {
                    actorFriendly = elemActor.Attribute("friendly").Value;
                    actorPosX = System.Convert.ToInt32(elemActor.Attribute("x").Value);
                    actorPosY = System.Convert.ToInt32(elemActor.Attribute("y").Value);
                    createdActor = m_editor.instanciateActor(actorFriendly, this);
                    createdActor.IndexPosX = actorPosX;
                    createdActor.IndexPosY = actorPosY;
					if(elemActor.HasElements)
					{
						_loadParamsOverrides(elemActor, createdActor);
					}
                    
                    addActorToLayer(createdLayer, createdActor);
                }
            }
		}
		
		/// <summary>
		/// Each Param of a ParamsOverride is handed as id, type and value strings to the behaviour
		/// named by the override id. onLoadParamOverrideDone follows once per behaviour, after all
		/// its parameters.
		/// </summary>
		protected void _loadParamsOverrides(System.Xml.Linq.XElement _elemActor, Actor _actor)
		{
			string behaviourId, paramId, paramType, paramValue;
			foreach(System.Xml.Linq.XElement elemRelease in _elemActor.Descendants("ParamsOverride"))
            {
				behaviourId = elemRelease.Attribute("id").Value;
				Behaviour currBehaviour = _actor.getBehaviour(behaviourId);
                foreach(System.Xml.Linq.XElement elemParam in elemRelease.Descendants("Param"))
                {
                    paramId = elemParam.Attribute("id").Value;
					paramType = elemParam.Attribute("type").Value;
					paramValue = elemParam.Attribute("value").Value;
					currBehaviour.overrideParameter(paramId, paramType, paramValue);
				}
				currBehaviour.onLoadParamOverrideDone();
            }	
		}

		/// <summary>
		/// Managers exist only in Test and Play. In Edit they are cleared and m_bManagerDestroyed
		/// is set.
		/// </summary>
		protected void _buildManagers()
		{
			bool bCondition = (m_mode == BELLERO.Level.eLevelMode.eLevelMode_Test || m_mode == BELLERO.Level.eLevelMode.eLevelMode_Play);
			if(bCondition)
			{
                m_tweenerManager = new TweenManager();
				m_blocManager = new BlocManager(this);
				m_dialogManager = new DialogManager(this);
				m_particlesManager = new ParticleManager(this);
				m_blocSoundManager = new BlocksSoundsManager(this);
				m_bManagerDestroyed = false;
			}
			else
			{
				_destructManagers();
			}
		}
		/// <summary>
		/// Only the bloc sound manager gets an explicit destroy call; the others are just dropped,
		/// and the tween manager reference is left as it is.
		/// </summary>
		protected void _destructManagers()
		{
			m_blocManager = null;
			m_dialogManager = null;
			m_particlesManager = null;
			if(m_blocSoundManager != null)
			{
				m_blocSoundManager.destroy();
			}			
			m_blocSoundManager = null;
			
			m_bManagerDestroyed = true;
		}
		
		/// <summary>
		/// Same rule as the managers: a switch observer exists only in Test and Play.
		/// </summary>
		protected void _buildSwitchObserver()
		{
			bool bCondition = (m_mode == BELLERO.Level.eLevelMode.eLevelMode_Test || m_mode == BELLERO.Level.eLevelMode.eLevelMode_Play);
			if(bCondition)
			{
				m_switchObserver = new SwitchObserver(this);
			}
			else
			{
				_destructSwitchObserver();
			}
		}
		protected void _destructSwitchObserver()
		{
			m_switchObserver = null;
		}
		
		/// <summary>
		/// In online-content mode, a cached level is loaded from LevelCache and finished at once.
		/// Otherwise the XML comes from content under bellero/level/. Any load exception leaves doc
		/// null, and then nothing is unloaded or finished, so the previous level stays. A
		/// successful load unloads first and, in online mode, caches the document text.
		/// </summary>
		public void load(string _loadName)
		{
			bool loadingDone = false;
			bool storeLevelData = false;
            if(GameVars.GameMode() == GameMode.GameMode_OnlineContent)
			{
				storeLevelData = true;
				if(LevelCache.Instance().isLevelCached(_loadName))
				{
					_loadFromXmlString(LevelCache.Instance().getLevelDataCached());
					loadingDone = true;
					if(loadingDone)
					{
						_loadEnd();
					}
					return;					
				}				
			}

			System.Xml.Linq.XDocument doc = null;
			string contentName = "bellero/level/" + _loadName;

			try
			{
				doc = FlxG.Content.Load<System.Xml.Linq.XDocument>(contentName);
			}
			catch(System.Exception)
			{
				//if file does not exist or is corrupted => doc is null
				doc = null; 
			}
			if(doc != null)
			{
				unload();
				
				_loadFromXmlDoc(doc);
				if(storeLevelData)
				{
					LevelCache.Instance().cacheLevelData(_loadName, doc.ToString());
				}
                
				loadingDone = true;
			}
			
			if(loadingDone)
			{
				_loadEnd();
			}
		}

		/// <summary>
		/// Finds the player and spawn point, then creates components: all layers and doors when
		/// playable, only the physics layer in Edit. It turns on the iso layer's special sorting,
		/// makes this level its owner when playable, and raises LevelJustLoaded.
		/// </summary>
		protected void _loadEnd()
		{
			_reinitPlayer();
			
			if(PlayableMode)
			{
				_initLayers();
			}
			else
			{
				_initLayer(m_layerPhysics);
			}
			
			if(PlayableMode)
			{
				m_layerActiveIsoDisplay.SpecialSortRendering = true;
				m_layerActiveIsoDisplay.LevelOwner = this;
			}
			else
			{
				m_layerActiveIsoDisplay.SpecialSortRendering = true;
			}

			_notifyLevelJustLoaded();
		}
		
		/// <summary>
		/// Needs the switch observer, which exists only in Test and Play.
		/// </summary>
		public void addDoor(BELLERO.Behaviours.BTM.DoorBehaviour _door)
		{
			m_switchObserver.addDoor(_door);
		}
		protected void _initDoors()
		{
			m_switchObserver.initializeDoorsAndSwitches();
		}
		
		/// <summary>
		/// Minimal level used by newLevel: bounds 0 to 64 wide and -64 to 0 high, with one player
		/// actor in the player layer at index position (0, 3).
		/// </summary>
		protected static string EmptyLevel = "<Level name=\"tmp\" lbx=\"0\" lby=\"0\" rtx=\"64\" rty=\"-64\"><Layer type=\"BELLEROLayerType_Player\" id=\"0\"><Actor x=\"0\" y=\"3\" friendly=\"player\"/></Layer></Level>";
		protected void _loadDefaultLevel()
		{
			unload();
			_loadFromXmlString(EmptyLevel);
			_loadEnd();
		}
		/// <summary>
		/// In Edit mode the editor cursor is hidden while the layout is built and shown again
		/// after. The build also applies and then resets the bounding shift.
		/// </summary>
		public void save(string _saveName)
		{
			if(m_mode == Level.eLevelMode.eLevelMode_Edit)
			{
				m_editor.hideCursorActor();
			}
			_buildLevelContentXmlString();
			if(m_mode == Level.eLevelMode.eLevelMode_Edit)
			{
				m_editor.showCursorActor();
			}
		}

		protected void _notifyLevelJustLoaded()
		{
			if(LevelJustLoaded != null)
			{
				LevelJustLoaded(this, System.EventArgs.Empty);
			}
		}
		protected void _notifyLevelBeingDestroyed()
		{
			if(LevelBeingDestroy != null)
			{
				LevelBeingDestroy(this, System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// Tests _actor against every enemy and reports overlaps to the callback behaviour with
		/// _callbackId.
		/// </summary>
		public void overlapActorWithEnnemies(Actor _actor, Behaviour _callbackBehaviour, int _callbackId)
		{
			Utility.BelleroU_overlap(m_ennemiesToCollide, _actor, _callbackBehaviour, _callbackId);
		}

        /// <summary>
        /// In playable modes, passive-iso actors go only to the passive iso layer. Otherwise the
        /// actor joins _layer. For physics and player layers it also joins the active iso layer,
        /// which is told whether the level is in Edit mode.
        /// </summary>
        public void addActorToLayer(BelleroGroup _layer, Actor _actor)
		{
			//avoid double addition in iso because of the differences in layers
			bool bPassiveIso = _actor.hasFlag(Actor.eSpecialFlag.eSpecialFlag_PassiveIso);
			if(bPassiveIso && PlayableMode)
			{
				m_layerPassiveIsoDisplay.add(_actor);			
				return;
			}
			_layer.add(_actor);
			
			if(_layer.LayerType == BelleroGroup.BELLEROLayerType.BELLEROLayerType_Physics ||
			   _layer.LayerType == BelleroGroup.BELLEROLayerType.BELLEROLayerType_Player)
			{
				m_layerActiveIsoDisplay.addActor(_actor, Mode == eLevelMode.eLevelMode_Edit);
			}
		}
		/// <summary>
		/// The flag is cleared before re-adding, so addActorToLayer sends the actor to physics and
		/// active iso instead of back to the passive layer.
		/// </summary>
		protected void _transferIsoPassiveActorToIsoActive(Actor _actor)
		{
			if(_actor.hasFlag(Actor.eSpecialFlag.eSpecialFlag_PassiveIso))
			{
				m_layerPassiveIsoDisplay.members.Remove(_actor);
				_actor.removeFlag(Actor.eSpecialFlag.eSpecialFlag_PassiveIso);
				addActorToLayer(m_layerPhysics, _actor);
			}
		}
		/// <summary>
		/// By default, removal waits for the next update's flush, which also kills the actor. With
		/// _direct, the actor leaves its layers at once and is not killed here.
		/// </summary>
		public void removeActorFromLayer(BelleroGroup _layer, Actor _actor, bool _direct = false)
		{
			if(!_direct)
			{
				_addActorToGarbage(_actor, _layer);
			}
			else
			{
				_realRemoveActorFromLayer(_layer, _actor);
			}
		}
		/// <summary>
		/// Physics and player actors are also taken out of the active iso layer that mirrors them;
		/// passive iso membership is not touched.
		/// </summary>
		public void _realRemoveActorFromLayer(BelleroGroup _layer, Actor _actor)
		{
			_layer.members.Remove(_actor);
			
			if(_layer.LayerType == BelleroGroup.BELLEROLayerType.BELLEROLayerType_Physics ||
			   _layer.LayerType == BelleroGroup.BELLEROLayerType.BELLEROLayerType_Player)
			{
				m_layerActiveIsoDisplay.members.Remove(_actor);
			}
		}

		/// <summary>
		/// Adds the actor straight to the physics members, without the iso mirroring of
		/// addActorToLayer, then creates its components.
		/// </summary>
		public void materializeActorsInBlocManager(Actor _actor)
		{
			//physics layer
			m_layerPhysics.add(_actor);
			_actor.createComponents(this);
		}
		
		public void materializeActorsInBlocManager(Actor[] _actor, bool _bAddToBlocManager)
		{
			for(uint i = 0; i < _actor.Length; i++)
			{
				Actor currActor = _actor[i];
				materializeActorsInBlocManager(currActor);
			}
		}
		
		/// <summary>
		/// Deferred: on the next update, _checkRestartLevel sends the restart message to the player
		/// behaviour.
		/// </summary>
		public void restart()
		{
			m_bRestart = true;
		}

		/// <summary>
		/// Queues removal from the physics layer and kills the actor at once. The flush on the next
		/// update takes it out of its layers.
		/// </summary>
		public void removeActorsToPhysic(Actor _actor)
		{
			//remove from physics layer
			removeActorFromLayer(m_layerPhysics, _actor, false);
			_actor.kill();
		}
	}
}
