#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using org.flixel;
using BELLERO;
using BELLERO.BTM;
using BELLERO.Util;
using System;
using BELLERO.Tween;
using BELLERO.Managers.BTM;
using BELLERO.Managers.BTM.Particle;

#endregion

namespace BELLERO.States.BTM
{
	/// <summary>
	/// Classe used to manage a cinematic replay play state
	/// </summary>
	public class CinematicReplayState : FlxState
	{
		#region Constants
		public enum eSpecialFlag
		{
			None,
			ReturnToMainMenuOnFinish
		}

		#endregion

		#region Members
		private eSpecialFlag m_specialFlag;
		private AnimationStage m_cinematic;
		private PauseFakeState m_pauseMenu;
		private string m_cinematicId;
		private string m_levelToLaunchAfterOrNil;
		private LevelGroup m_group ;

		private BelleroGroup m_layerCinematic;
		private BelleroGroup m_layerHud;
		
		private bool m_bPaused;
		private bool m_bSkip;
		private bool m_bSkipDone;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="BELLERO.States.BTM.CinematicReplayState"/> class.
		/// </summary>
		/// <param name="_cinematicId">Cinematic identifier.</param>
		/// <param name="_levelToLaunchAfterOrNil">Level to launch after or nil.</param>
		/// <param name="_specialFlag">Special flag.</param>
		/// <param name="_groupId">Level Group Id to use.</param>
		public CinematicReplayState(string _cinematicId, string _levelToLaunchAfterOrNil, eSpecialFlag _specialFlag, string _groupId)
		{
			// The group is looked up by id here; the other constructor takes the group directly.
			LevelGroup viewGroup = LevelDataBase.Instance.getLevelGroup(_groupId);
			this._construct(_cinematicId, _levelToLaunchAfterOrNil, _specialFlag, viewGroup);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BELLERO.States.BTM.CinematicReplayState"/> class.
		/// </summary>
		/// <param name="_cinematicId">Cinematic identifier.</param>
		/// <param name="_levelToLaunchAfterOrNil">Level to launch after or nil.</param>
		/// <param name="_specialFlag">Special flag.</param>
		/// <param name="_group">Level Group.</param>
		public CinematicReplayState(string _cinematicId, string _levelToLaunchAfterOrNil, eSpecialFlag _specialFlag, LevelGroup _group)
		{
			this._construct(_cinematicId, _levelToLaunchAfterOrNil, _specialFlag, _group);
		}

		/// <summary>
		/// Construct an instance of <see cref="BELLERO.States.BTM.CinematicReplayState"/>
		/// </summary>
		/// <param name="_cinematicId">Cinematic identifier.</param>
		/// <param name="_levelToLaunchAfterOrNil">Level to launch after or nil.</param>
		/// <param name="_specialFlag">Special flag.</param>
		/// <param name="_group">Level Group.</param>
		protected void _construct(string _cinematicId, string _levelToLaunchAfterOrNil, eSpecialFlag _specialFlag, LevelGroup _group)
		{
			m_cinematicId = _cinematicId;
			m_levelToLaunchAfterOrNil = _levelToLaunchAfterOrNil ;
			m_specialFlag = _specialFlag;
			m_group = _group ;
		}
		#endregion

		#region FlixelFunctions
		/// <summary>
		/// Create this instance.
		/// </summary>
		public override void create()
		{
			//layer creation
			m_layerCinematic = new BelleroGroup();
			add(m_layerCinematic);

			// create the cinematic
			m_cinematic = new AnimationStage(m_layerCinematic);
			// Loaded after its layer is added to the state, so the cinematic draws below the HUD
			// layer added next.
			m_cinematic.load(m_cinematicId);
			
			m_layerHud = new BelleroGroup();
			add (m_layerHud);

			// reset the pause menu
			m_pauseMenu = new PauseFakeState(null,this) ;
			m_pauseMenu.create();
			m_pauseMenu.registerLayer();

			// promote cinematic to found and unlocked
			LevelInfo levInfo = LevelDataBase.Instance.getLevelInfo(m_cinematicId,m_group) ;
			if(levInfo != null)
			{
				// Replaying a cinematic marks it unlocked and found in the level database when it
				// is listed in the group.
				levInfo.Unlocked = true ;
				levInfo.BTMFound = true ;
			}
		}
		
		/// <summary>
		/// Will be called on the exit of the state
		/// </summary>
		public override void destroy()
		{
			base.destroy();
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		public override void update()
		{
			// Runs every frame even when paused so tweens and the skip fade keep advancing.
			base.update();

			// The flixel update must be done because tweens are updated
			// in it, and the update will check for the pause state.
			this._checkPaused();

			// update pause menu
			m_pauseMenu.update();

			// Update game only if not paused
			if(!m_bPaused)
				m_cinematic.update();

			// Reached either on natural end or once the skip fade has finished. The flag is
			// checked first, then a follow-up level, then the level selection fallback.
			if(m_cinematic.finished || m_bSkipDone)
			{
				if(m_specialFlag == eSpecialFlag.ReturnToMainMenuOnFinish)
					FlxG.state = new MenuMainState(true,false);
				else if(m_levelToLaunchAfterOrNil != null)
				{
					LevelInfo levelInfo = LevelDataBase.Instance.getLevelInfo(m_levelToLaunchAfterOrNil,m_group) ;
					// A following entry that is itself a cinematic is replayed in turn, chaining
					// through consecutive cinematics with the same group and flag.
					if(levelInfo.Cinematic)
					{
						LevelInfo nextLevInfo = LevelDataBase.Instance.getNextLevelInfoOrNil(levelInfo.TargetLevelFile,m_group) ;
						
						FlxG.state = new CinematicReplayState(levelInfo.TargetLevelFile, nextLevInfo != null ? nextLevInfo.TargetLevelFile : null, m_specialFlag, m_group);
					}
					else
					{
						FlxG.state = new PlayState(LauncherState.PlayOnStart, LauncherState.AllowEdit, m_levelToLaunchAfterOrNil, m_group);
					}
				}
				else
				{
					FlxG.state = new LevelSelectionState(true, null, m_cinematicId);
				}

				// Only a credits run that played to its end counts; skipping does not unlock the
				// achievement.
				if(m_cinematic.finished && m_cinematicId == "CREDITS")
					AchievementManager.Instance().unlockAchievement("ACH_CREDITS");
			}
		}
		#endregion

		#region CheckPause
		/// <summary>
		/// Checks for the pause menu request in the game
		/// </summary>
		protected void _checkPaused()
		{
			//pause key only if not skiping
			if(!m_bSkip)
			{
				// Check start pause request
				if (InputManager.IsNewButtonPress(Buttons.Start) || (!m_bPaused && InputManager.IsNewGuidePress()) || InputManager.IsNewButtonPress(Buttons.A))
				{
					m_pauseMenu.togglePause();
					m_bPaused = m_pauseMenu.Pause;
				}
			}
		}
		#endregion

		#region HandlePlayerActionResult
		/// <summary>
		/// Raises the return pressed event.
		/// </summary>
		public void onReturnPressed()
		{
			this._onReturnPressed();
		}
		#endregion

		#region onReturnPressed
		/// <summary>
		/// Raises the return pressed event.
		/// </summary>
		protected void _onReturnPressed()
		{
			// Skip is only accepted from the pause menu and only once; m_bSkip also blocks further
			// pause toggles during the fade.
			if(m_bPaused && !m_bSkip)
			{
				m_bSkip = true ;
				// The state switch waits for this half-second black fade to complete through
				// _skipFadeComplete.
				FlxG.fade.start(Color.Black,0.5f,this._skipFadeComplete,true,true) ;
			}
		}
		#endregion

		#region OnSkipFadeComplete
		/// <summary>
		/// Ons the skip fade complete.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		protected void _skipFadeComplete(Object sender, EventArgs e)
		{
			m_bSkipDone = true ;
		}
		#endregion
	}
}
