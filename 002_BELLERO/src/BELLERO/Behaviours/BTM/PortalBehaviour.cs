/*
 * Runs a level portal actor that is either the entrance the player emerges from or the exit the
 * player is drawn into. It also draws the portal as three layered animations, each rotating at its
 * own speed. init reads the parameters, places or hides the player and resolves the special flag,
 * then calls update once so the Born state is handled at once. Each update then advances
 * m_portalState, followed by a smaller state for the player's reappearance. Fade, save and Guide
 * dialog callbacks arrive later and only set flags or m_portalState, which later updates act on. A
 * normal exit goes through stats and save, then the results display, then a fade, and on to the
 * next level once both the save and the fade have reported back.
 */
using System;
using System.Collections.Generic;
using BELLERO.Managers.BTM;
using BELLERO.BTM;
using BELLERO.Util;
using Microsoft.Xna.Framework.Graphics;

namespace BELLERO.Behaviours.BTM
{
	class PortalBehaviour : Behaviour
	{
		/// <summary>
		/// Player reveal for entrance portals: Opening sets MakeAppear, and the second switch in
		/// update then shows the player and moves to Appeared.
		/// </summary>
		private enum ePortalPlayerState
		{
			ePortalPlayerState_Hidden,
			ePortalPlayerState_MakeAppear,
			ePortalPlayerState_Appeared,
			ePortalPlayerState_Disappeared
		};

		/// <summary>
		/// Portal states stepped by update; BuyWaitForAnswer* states change only through the
		/// message box callbacks.
		/// </summary>
		private enum ePortalState
		{
			ePortalState_Born,
			ePortalState_Opening,
			ePortalState_Attracting,
			ePortalState_Opened,
			ePortalState_CheckBuyed,
			ePortalState_CheckGuideVisible,
			ePortalState_BuyWaitForAnswerSigninDialog,
			ePortalState_BuyWaitForAnswerChangeAccountDialog,
			ePortalState_BuyShowLogin,
			ePortalState_CheckBuySignedOnce,
			ePortalState_GuideVisible,
			ePortalState_CheckBuyTerminated,
			ePortalState_Closing,
			ePortalState_BuyCheckProfile,
			ePortalState_Buy,
			ePortalState_DisplayingResults,
			ePortalState_Closed,
			ePortalState_InvisibleStarted,
			ePortalState_WaitingForAllDoorOpen,
			ePortalState_WaitingForPassThroughHorizontal
		};

		/// <summary>
		/// Resolved from the "SpecialFlag" string in _initSpecialFlag; an empty or unrecognised
		/// string leaves None.
		/// </summary>
		private enum eSpecialFlag
		{
			eSpecialFlag_None,
			eSpecialFlag_InvisibleStart,
			eSpecialFlag_InvisibleWaitForAllDoorOpened,
			eSpecialFlag_BuyGame,
			eSpecialFlag_QuitGame,
			eSpecialFlag_InvisibleHorizontalEnd,
			eSpecialFlag_Invisible,
			eSpecialFlag_GoToLevel,
			eSpecialFlag_MainMenu,
		};

		eSpecialFlag m_specialFlag;
		/// <summary>
		/// Level name taken from a "goto &lt;name&gt;" flag, used by _onGoToLevel.
		/// </summary>
		string m_specialArgs;

		ePortalState						m_portalState;
		/// <summary>
		/// Starts at Appeared, which the second switch in update ignores, so nothing happens to the
		/// player until Opening sets MakeAppear.
		/// </summary>
		ePortalPlayerState					m_portalPlayerState					= ePortalPlayerState.ePortalPlayerState_Appeared;

		/// <summary>
		/// Indexed 0 = back, 1 = middle, 2 = front, matching the parameter names read in init;
		/// m_anglesSpeed and m_animName use the same indexes.
		/// </summary>
		float[]								m_angles							= new float[3];
		float[]								m_anglesSpeed						= new float[3];
		string[]							m_animName							= new string[3];
		float								m_fadeDuration						= 1.0f;
		float								m_flashDuration						= .2f;
		float								m_timeOpenClose						= 1.0f;
		bool								m_bMarketPlaceShown					= false;
		/// <summary>
		/// Shared by every fade callback: set false before a fade starts and true by the first
		/// callback, so each callback's action runs only once.
		/// </summary>
		bool								m_bFadeComplete						= false;
		bool								m_bAnimate							= true;
		bool								m_bEntrancePortal					= false;

		Actor								m_mainCharacter						= null;
		bool								m_bAutosaveDone						= false;
		float								m_timeElapsed						= 0;
		org.flixel.FlxSound					m_sndPortal							= null;
		/// <summary>
		/// Makes _playSound fire at most once for the portal's life, even though Opening calls it
		/// on every frame above scale 0.1.
		/// </summary>
		bool								m_bSoundPlayed						= false;
		float								m_previousPlayerX					= 0;
		/// <summary>
		/// Player centre captured at init for the "invisible_hori" flag; only the Y value is read,
		/// by WaitingForPassThroughHorizontal.
		/// </summary>
		float								m_previousPlayerY					= 0;
		int									m_communityPar						= 0;

		public PortalBehaviour(string _id,  Actor _owner, Actor.eActorMaterial _material) : base(_id, _owner, _material)
		{

		}

		protected override void initOwnerFlixelProperties()
		{
			m_owner.@fixed = true;
			m_owner.moves = true;
		}

		public override void init()
		{
			m_bEntrancePortal = getIntParameter("EntrancePortal") > 0;

			m_animName[0] = getStringParameter("AnimIdBack");
			m_animName[1] = getStringParameter("AnimIdMiddle");
			m_animName[2] = getStringParameter("AnimIdFront");

			m_anglesSpeed[0] = getFloatParameter("RotSpeedBack");
			m_anglesSpeed[1] = getFloatParameter("RotSpeedMiddle");
			m_anglesSpeed[2] = getFloatParameter("RotSpeedFront");

			m_timeOpenClose = getFloatParameter("OpeningClosingDuration");
			m_fadeDuration = getFloatParameter("FadeDuration");
			m_flashDuration = getFloatParameter("FlashDuration");

			// Registers this behaviour as the owner's renderer, so render below draws the rotating
			// layers.
			m_owner.addRendererBehaviour(this);

			for (int i = 0; i < 3; i++)
			{
				m_angles[i] = 0.0f;
			}

			m_mainCharacter = m_owner.Level.MainPlayer;

			// An entrance portal hides the player and centres it on the portal. For example, with
			// a portal at x 100 and width 64 and a player of width 16, the player goes to 100 + 32
			// - 8 = 124. The portal starts at scale 0 so it can grow in Opening.
			if (m_bEntrancePortal)
			{
				m_mainCharacter.visible = false;
				m_mainCharacter.x = m_owner.x + m_owner.width * 0.5f - m_mainCharacter.width * 0.5f;
				m_mainCharacter.y = m_owner.y + m_owner.height * 0.5f - m_mainCharacter.height * 0.5f;
				m_owner.scale = 0;

				// The sound is only created in playable mode, and its resource name comes from the
				// player behaviour's parameters: begin sound for entrances, end sound for exits.
				if (m_owner.Level.PlayableMode == true)
				{
					m_sndPortal = new org.flixel.FlxSound();
					m_sndPortal.loadEmbedded(m_owner.Level.MainPlayerBehaviour.getStringParameter("SndPortalBegin"), false, true, true);
				}
			}
			else
			{
				if (m_owner.Level.PlayableMode == true)
				{
					m_sndPortal = new org.flixel.FlxSound();
					m_sndPortal.loadEmbedded(m_owner.Level.MainPlayerBehaviour.getStringParameter("SndPortalEnd"), false, true, true);
				}
			}

			_initSpecialFlag();

			// In community mode a Par above zero overrides the player's par, and an empty or
			// missing NextLevel sets the autoplay successor to null.
			if (GameVars.GameCommunityMode())
			{
				m_communityPar = getIntParameter("Par");
				if (m_communityPar > 0)
				{
					m_owner.Level.MainPlayerBehaviour.initCustomPar(m_communityPar);
				}

				string sNextLevel = getStringParameter("NextLevel");
				if (sNextLevel != null && sNextLevel.Length > 0)
				{
					GameVars.NextCommunityAutoplayLevelName(sNextLevel);
				}
				else
				{
					GameVars.NextCommunityAutoplayLevelName(null);
				}
			}

			// Runs the Born step now rather than on the first frame, so the state and the entrance
			// fade are set up before the first frame.
			update();
		}

		protected void _initSpecialFlag()
		{
			string sSpecialFlag = getStringParameter("SpecialFlag");

			m_specialFlag = eSpecialFlag.eSpecialFlag_None;

			// Entrance portals accept only "invisibleEntrance"; all other flags apply to exit
			// portals. The invisible variants set scale 0 so the portal is drawn at zero size.
			if (sSpecialFlag.Length > 0)
			{
				if (m_bEntrancePortal)
				{
					if (sSpecialFlag == "invisibleEntrance")
					{
						m_specialFlag = eSpecialFlag.eSpecialFlag_InvisibleStart;
					}
				}
				else
				{
					if (sSpecialFlag == "door_open")
					{
						m_owner.scale = 0;
						m_specialFlag = eSpecialFlag.eSpecialFlag_InvisibleWaitForAllDoorOpened;
					}
					else if (sSpecialFlag == "buyGame")
					{
						m_specialFlag = eSpecialFlag.eSpecialFlag_BuyGame;
					}
					else if (sSpecialFlag == "mainMenu")
					{
						m_specialFlag = eSpecialFlag.eSpecialFlag_MainMenu;
					}
					else if (sSpecialFlag == "quitGame")
					{
						m_specialFlag = eSpecialFlag.eSpecialFlag_QuitGame;
					}
					else if (sSpecialFlag == "invisible_hori")
					{
						m_owner.scale = 0;
						m_specialFlag = eSpecialFlag.eSpecialFlag_InvisibleHorizontalEnd;
						m_previousPlayerX = m_owner.Level.MainPlayer.getCenterX();
						m_previousPlayerY = m_owner.Level.MainPlayer.getCenterY();

					}
					else if (sSpecialFlag == "invisible")
					{
						m_owner.scale = 0;
						m_specialFlag = eSpecialFlag.eSpecialFlag_Invisible;
					}
					else if (sSpecialFlag.StartsWith("goto "))
					{
						m_specialFlag = eSpecialFlag.eSpecialFlag_GoToLevel;
						m_specialArgs = sSpecialFlag.Substring(5);
					}
				}
			}
		}

		public override void deinit()
		{

		}

		/// <summary>
		/// Overlap with the player is polled in update through
		/// Utility.IsActorsPhysicsOverlappingFast instead of through collision callbacks.
		/// </summary>
		public override void checkCollisions()
		{

		}

		public override void onOverlapsCallback(org.flixel.FlxSpriteCollisionEvent _event, int _callbackId)
		{

		}

		public override void update()
		{
			// A Move report restores animation and white tint, and a Bloc report freezes the
			// portal with the puzzle stain colour. Between reports m_bAnimate keeps its last
			// value.
			if (m_owner.Level.MainPlayerBehaviour.isModeNew(PlayerBehaviour.ePlayerMode.ePlayerMode_Move) == true)
			{
				m_bAnimate = true;
				m_owner.color = Microsoft.Xna.Framework.Color.White;
			}
			else if (m_owner.Level.MainPlayerBehaviour.isModeNew(PlayerBehaviour.ePlayerMode.ePlayerMode_Bloc) == true)
			{
				m_bAnimate = false;
				m_owner.color = GameVars.PuzzleColorStain;
			}

			// While frozen, update returns early, so rotation and every state transition pause;
			// fade and dialog callbacks can still set flags, which are acted on after unfreezing.
			if (m_bAnimate == false)
				return;

			for (int i = 0; i < 3; i++)
			{
				m_angles[i] += org.flixel.FlxG.elapsed * m_anglesSpeed[i];
			}

			switch (m_portalState)
			{
				case ePortalState.ePortalState_Born:
					if (m_bEntrancePortal == true)
					{
						m_portalState = ePortalState.ePortalState_Opening;
						m_timeElapsed = 0;
						m_owner.scale = 0;
						// An invisible start skips the grow animation and the reveal: the player
						// is shown right away and the state moves on to InvisibleStarted. The fade
						// still starts.
						if (m_specialFlag == eSpecialFlag.eSpecialFlag_InvisibleStart)
						{
							m_portalState = ePortalState.ePortalState_InvisibleStarted;
							m_mainCharacter.visible = true;
						}
						else
						{
							m_portalPlayerState = ePortalPlayerState.ePortalPlayerState_Hidden;
							m_mainCharacter.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_PortalControlPlayerBegin, m_owner);
						}
						LevelDataBase.Instance.markLevelAsOpened(m_owner.Level);

						m_bFadeComplete = false;

						// The Opening state waits for this fade's callback, _beginFadeComplete, to
						// set m_bFadeComplete before it starts growing the portal.
						org.flixel.FlxG.fade.start(Microsoft.Xna.Framework.Color.Black, m_fadeDuration, new EventHandler<org.flixel.FlxEffectCompletedEvent>(_beginFadeComplete), true, false);
					}
					else
					{
						// Exit portals wait in a state chosen by the flag: all doors open, the
						// player crossing the portal's height, or ordinary overlap in Opened.
						if (m_specialFlag == eSpecialFlag.eSpecialFlag_InvisibleWaitForAllDoorOpened)
						{
							m_portalState = ePortalState.ePortalState_WaitingForAllDoorOpen;
						}
						else if (m_specialFlag == eSpecialFlag.eSpecialFlag_InvisibleHorizontalEnd)
						{
							m_portalState = ePortalState.ePortalState_WaitingForPassThroughHorizontal;
						}
						else
						{
							m_portalState = ePortalState.ePortalState_Opened;
						}
					}
					break;

				case ePortalState.ePortalState_Opening:
					if (m_bEntrancePortal == true)
					{
						if (m_bFadeComplete == true)
						{
							m_timeElapsed += org.flixel.FlxG.elapsed;

							// Scale grows linearly with time. With OpeningClosingDuration 1.0 and
							// 60 updates a second, scale reaches 0.5 after 30 updates. Past 1 it
							// is clamped and the player reveal is triggered.
							m_owner.scale = m_timeElapsed / m_timeOpenClose;

							if (m_owner.scale > 0.1f) _playSound();

							if (m_owner.scale > 1)
							{
								m_timeElapsed = 0;
								m_owner.scale = 1;
								m_portalState = ePortalState.ePortalState_Opened;
								m_portalPlayerState = ePortalPlayerState.ePortalPlayerState_MakeAppear;
							}
						}
					}
					break;

				case ePortalState.ePortalState_Attracting:
					if (m_bEntrancePortal == false)
					{
						// Losing overlap drops back to Opened. Staying in overlap only triggers
						// once the centres are close enough, with each squared axis distance
						// compared against TileStep * 3.8. For example, with a TileStep of 16 the
						// limit is 60.8, so the horizontal gap must be under about 7.8.
						if (Utility.IsActorsPhysicsOverlappingFast(m_owner, m_mainCharacter) == true)
						{
							float fDx = m_owner.getCenterX() - m_mainCharacter.getCenterX();
							float fDy = m_owner.getCenterY() - m_mainCharacter.getCenterY();
							float fMaxCheck = GameVars.TileStep * 3.8f;
							if (fDy * fDy <= fMaxCheck && fDx * fDx < fMaxCheck)
							{
								// The invisible exit has no closing animation and goes straight to
								// stats and results. Other exits flash and shrink through Closing.
								if (m_specialFlag == eSpecialFlag.eSpecialFlag_Invisible)
								{
									_updateLevelstatsAndSave();
									m_mainCharacter.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_DisplayLevelResults, m_owner);
									m_portalState = ePortalState.ePortalState_DisplayingResults;
								}
								else
								{
									org.flixel.FlxG.flash.start(Microsoft.Xna.Framework.Color.White, m_flashDuration);
									m_portalState = ePortalState.ePortalState_Closing;
									_playSound();
								}

								// Both branches hide the player, block guide pause, hand control
								// of the player to the portal, validate upgrades and defer the
								// achievement check.
								m_mainCharacter.visible = false;
								m_timeElapsed = 0;
								m_owner.Level.GuidePauseAllowed = false;
								m_mainCharacter.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_PortalControlPlayerBegin, m_owner);
								m_mainCharacter.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_ValidateUpgrade, m_owner); // validate new bloc upgrades if any

								Managers.BTM.AchievementManager.Instance().gatherAchievementDeferred(m_owner.Level);
							}
						}
						else
						{
							m_portalState = ePortalState.ePortalState_Opened;
						}
					}
					break;

				case ePortalState.ePortalState_Opened:
					if (m_bEntrancePortal == true)
					{
						// For an entrance portal, the player being visible, which is set by the
						// reveal, starts the shrink.
						if (m_mainCharacter.visible == true)
						{
							m_timeElapsed = 0;
							m_portalState = ePortalState.ePortalState_Closing;
						}
					}
					else
					{
						if (Utility.IsActorsPhysicsOverlappingFast(m_owner, m_mainCharacter) == true)
						{
							m_portalState = ePortalState.ePortalState_Attracting;
						}
					}
					break;

				case ePortalState.ePortalState_WaitingForPassThroughHorizontal:
					{
						// Triggers when the player's centre Y has crossed or reached the portal's
						// centre Y since init. For example, 100 above at init (-100) and 5 below
						// now (+5) gives a product of -500, which is at most 0.
						float fPlayerYCenter = m_owner.Level.MainPlayer.getCenterY();
						float fPreviousDiff = m_previousPlayerY - m_owner.getCenterY();
						float fCurrentDiff = fPlayerYCenter - m_owner.getCenterY();
						if (fPreviousDiff * fCurrentDiff <= 0)
						{
							m_mainCharacter.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_BigJump, m_owner);

							_updateLevelstatsAndSave();
							m_mainCharacter.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_DisplayLevelResults, m_owner);
							m_portalState = ePortalState.ePortalState_DisplayingResults;

							Managers.BTM.AchievementManager.Instance().gatherAchievementDeferred(m_owner.Level);
						}
					}
					break;

				case ePortalState.ePortalState_WaitingForAllDoorOpen:
					if (m_bEntrancePortal == false)
					{
						// Once the level's switch observer reports every door open, the player is
						// put under dialog control and the level ends without a portal animation.
						if (m_owner.Level.SwitchObserver.allDoorOpen() == true)
						{
							m_mainCharacter.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_DialogControlPlayerBegin, m_owner);

							_updateLevelstatsAndSave();
							m_mainCharacter.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_DisplayLevelResults, m_owner);
							m_portalState = ePortalState.ePortalState_DisplayingResults;
						}
					}
					break;

				case ePortalState.ePortalState_Closing:
					m_timeElapsed += org.flixel.FlxG.elapsed;

					// Mirror of Opening: scale falls from 1 to 0 over m_timeOpenClose and, once
					// below 0, is clamped and the exit action is chosen.
					m_owner.scale = 1 - m_timeElapsed / m_timeOpenClose;

					if (m_owner.scale < 0)
					{
						m_timeElapsed = 0;
						m_owner.scale = 0;
						if (m_bEntrancePortal == true)
						{
							m_portalState = ePortalState.ePortalState_Closed;
						}
						else
						{
							// Only flag None goes through stats, save and results. Quit, buy, main
							// menu and go-to-level leave without saving stats.
							if (m_specialFlag == eSpecialFlag.eSpecialFlag_None)
							{
								_updateLevelstatsAndSave();
								m_mainCharacter.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_DisplayLevelResults, m_owner);
								m_portalState = ePortalState.ePortalState_DisplayingResults;
							}
							else
							{
								if (m_specialFlag == eSpecialFlag.eSpecialFlag_QuitGame)
								{
									m_bFadeComplete = false;
									org.flixel.FlxG.fade.start(Microsoft.Xna.Framework.Color.Black, 1.0f, new EventHandler<org.flixel.FlxEffectCompletedEvent>(_onQuitGame), true, true);
									m_portalState = ePortalState.ePortalState_Closed;
								}
								else if (m_specialFlag == eSpecialFlag.eSpecialFlag_BuyGame)
								{
									// Buying has no fade here; it goes into the profile and
									// marketplace checks below.
									m_portalState = ePortalState.ePortalState_BuyCheckProfile;
								}
								else if (m_specialFlag == eSpecialFlag.eSpecialFlag_MainMenu)
								{
									org.flixel.FlxG.fade.start(Microsoft.Xna.Framework.Color.Black, 1.0f, new EventHandler<org.flixel.FlxEffectCompletedEvent>(_onMainMenu), true, true);
									m_portalState = ePortalState.ePortalState_Closed;
								}
								else if (m_specialFlag == eSpecialFlag.eSpecialFlag_GoToLevel)
								{
									org.flixel.FlxG.fade.start(Microsoft.Xna.Framework.Color.Black, 1.0f, new EventHandler<org.flixel.FlxEffectCompletedEvent>(_onGoToLevel), true, true);
									m_portalState = ePortalState.ePortalState_Closed;
								}
							}
						}
					}
					break;

				case ePortalState.ePortalState_BuyCheckProfile:
					// Marketplace is shown only when the main controller is signed in, can
					// purchase, and no Guide is up. If ShowMarketplace throws, the state stays the
					// same, so it is retried on the next update.
					if (InputManager.IsMainControllerLoggedIn() == true && InputManager.IsMainControllerCanGoToMarketPlace() == true)
					{
						if (Utility.GuideIsVisible == false)
						{
							bool bError = false;

							try
							{
								m_bMarketPlaceShown = true;
								Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(InputManager.PlayerIndex);
							}
							catch (Exception)
							{
								bError = true;
							}

							if (bError == false)
							{
								if (m_bMarketPlaceShown == true)
								{
									if (InputManager.IsMainControllerLoggedIn() == true)
									{
										m_portalState = ePortalState.ePortalState_CheckGuideVisible;
									}
								}
							}
						}
					}
					else if (InputManager.IsMainControllerLoggedIn() == false)
					{
						if (Utility.GuideIsVisible == false)
						{
							try
							{
								// The state is switched before the dialog is opened, so later
								// updates do not open a second dialog while this one is pending;
								// failure to open returns to the main menu.
								m_portalState = ePortalState.ePortalState_BuyWaitForAnswerSigninDialog;
								Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox("Signin", "It seems that your are not signed in with any profile. Do you want to sign in order to buy?",
									new List<string>() { "Yes, sign in to purchase", "No, bring me to main menu" }, 0, Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Warning, onSigninQuestion, null);
							}
							catch (Exception)
							{
								m_owner.Level.returnToMainMenu(false);
							}
						}
					}
					else if (InputManager.IsMainControllerCanGoToMarketPlace() == false)
					{
						if (Utility.GuideIsVisible == false)
						{
							try
							{
								m_portalState = ePortalState.ePortalState_BuyWaitForAnswerChangeAccountDialog;
								Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox("Change profile", "It seems that your profile cannot allow you to purchase content on the marketplace. Do you want to change your profile in order to purchase?",
									new List<string>() { "Yes, change profile to purchase", "No, bring me to main menu" }, 0, Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Warning, onChangeSigninQuestion, null);
							}
							catch (Exception)
							{
								m_owner.Level.returnToMainMenu(false);
							}
						}
					}
					break;

				case ePortalState.ePortalState_BuyShowLogin:
					if (Utility.GuideIsVisible == false)
					{
						m_portalState = ePortalState.ePortalState_CheckBuySignedOnce;
						// Opens the sign-in Guide without blocking, then CheckBuySignedOnce waits
						// for it to close.
						Utility.ShowSignInGuideNotBlocking();
					}
					break;

				case ePortalState.ePortalState_CheckBuySignedOnce:
					if (Utility.GuideIsVisible == false)
					{
						if (InputManager.IsMainControllerLoggedIn() == true)
						{
							// Either way the flow restarts at the profile check, which
							// re-evaluates sign-in and purchase rights.
							m_portalState = ePortalState.ePortalState_BuyCheckProfile;
						}
						else
						{
							m_portalState = ePortalState.ePortalState_BuyCheckProfile;
						}
					}
					break;

				case ePortalState.ePortalState_CheckGuideVisible:
					// Two steps: wait for the marketplace Guide to appear, then in CheckBuyed wait
					// for it to close before reading the trial state.
					if (Utility.GuideIsVisible == true)
					{
						m_portalState = ePortalState.ePortalState_CheckBuyed;
					}
					break;

				case ePortalState.ePortalState_CheckBuyed:
					if (Utility.GuideIsVisible == false)
					{
						// Still in trial means nothing was bought, so the game fades to the main
						// menu; otherwise it fades to _onThanks. CheckBuyTerminated has no case
						// and so stays idle.
						if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode == true)
						{
							m_bFadeComplete = false;
							org.flixel.FlxG.fade.start(Microsoft.Xna.Framework.Color.Black, 1.0f, new EventHandler<org.flixel.FlxEffectCompletedEvent>(_onMainMenu), true, true);
							m_portalState = ePortalState.ePortalState_CheckBuyTerminated;
						}
						else
						{
							m_bFadeComplete = false;
							org.flixel.FlxG.fade.start(Microsoft.Xna.Framework.Color.Black, 1.0f, new EventHandler<org.flixel.FlxEffectCompletedEvent>(_onThanks), true, true);
							m_portalState = ePortalState.ePortalState_CheckBuyTerminated;
						}
					}
					break;

				case ePortalState.ePortalState_DisplayingResults:
					// Waits for the player behaviour to finish the end-of-level display before the
					// exit fade starts.
					if (m_owner.Level.MainPlayerBehaviour.endLevelDisplayDone() == true)
					{
						if (m_bEntrancePortal == false)
						{
							org.flixel.FlxG.fade.start(Microsoft.Xna.Framework.Color.Black, m_fadeDuration, new EventHandler<org.flixel.FlxEffectCompletedEvent>(_endFadeComplete), true, true);
							m_portalState = ePortalState.ePortalState_Closed;
						}
					}
					break;

				case ePortalState.ePortalState_Closed:
					if (m_bEntrancePortal == false)
					{
						// Needs both the threaded save from _updateLevelstatsAndSave and the fade
						// from DisplayingResults to have reported back; until then the portal
						// stays Closed.
						if (m_bAutosaveDone == true && m_bFadeComplete == true)
						{
							m_mainCharacter.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_GoToNextLevelGeneric, m_owner);
						}
					}
					break;
			}

			switch (m_portalPlayerState)
			{
				case ePortalPlayerState.ePortalPlayerState_MakeAppear:
					org.flixel.FlxG.flash.start(Microsoft.Xna.Framework.Color.White, m_flashDuration);
					m_mainCharacter.visible = true;
					m_mainCharacter.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_PortalControlPlayerEnd, m_owner);
					m_portalPlayerState = ePortalPlayerState.ePortalPlayerState_Appeared;
					break;
			}
		}

		protected void onSigninQuestion(IAsyncResult result)
		{
			// Button 0 ("Yes") goes to the sign-in Guide. Any other answer, including a null
			// answer from a dismissed box (null == 0 is false), returns to the main menu. If
			// EndShowMessageBox throws, the state is left as it was.
			if (result != null && result.IsCompleted == true)
			{
				try
				{
					int? answer = Microsoft.Xna.Framework.GamerServices.Guide.EndShowMessageBox(result);
					if (answer == 0)
					{
						m_portalState = ePortalState.ePortalState_BuyShowLogin;
					}
					else
					{
						m_owner.Level.returnToMainMenu(false);
					}
				}
				catch (Exception)
				{

				}
			}
		}

		/// <summary>
		/// Same handling as onSigninQuestion for the change-profile dialog; a "Yes" also goes
		/// through the sign-in Guide.
		/// </summary>
		protected void onChangeSigninQuestion(IAsyncResult result)
		{
			if (result != null && result.IsCompleted == true)
			{
				try
				{
					int? answer = Microsoft.Xna.Framework.GamerServices.Guide.EndShowMessageBox(result);
					if (answer == 0)
					{
						m_portalState = ePortalState.ePortalState_BuyShowLogin;
					}
					else
					{
						m_owner.Level.returnToMainMenu(false);
					}
				}
				catch (Exception)
				{

				}
			}
		}

		protected void _onQuitGame(object _sender, EventArgs _e)
		{
			if (m_bFadeComplete == false)
			{
				m_bFadeComplete = true;
				org.flixel.FlxG.Game.Exit();
			}
		}

		protected void _onThanks(object _sender, EventArgs _e)
		{
			if (m_bFadeComplete == false)
			{
				m_bFadeComplete = true;
				m_owner.Level.goToTanksLevel();
			}
		}

		protected void _onMainMenu(object _sender, EventArgs _e)
		{
			if (m_bFadeComplete == false)
			{
				m_bFadeComplete = true;
				m_owner.Level.returnToMainMenu(false);
			}
		}

		protected void _onGoToLevel(object _sender, EventArgs _e)
		{
			if (m_bFadeComplete == false)
			{
				m_bFadeComplete = true;
				// Replaces the current flixel state with a new play state for the level named
				// after "goto", keeping the current level group and the launcher's play and edit
				// options.
				org.flixel.FlxG.state = new PlayState(LauncherState.PlayOnStart, LauncherState.AllowEdit, m_specialArgs, m_owner.Level.Group);
			}
		}

		protected void _updateLevelstatsAndSave()
		{
			// Levels in a Bonuses group do not unlock a following level; every other group, or no
			// group, does.
			bool bUnlockNextLevel = true;

			Managers.BTM.LevelGroup group = m_owner.Level.Group;
			if (group != null)
			{
				if (group.Flag == Managers.BTM.LevelGroup.eSpecialFlag.Bonuses)
				{
					bUnlockNextLevel = false;
				}
			}

			m_mainCharacter.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_UpdateLevelStats, m_owner);
			LevelDataBase.Instance.markLevelAsDone(m_mainCharacter.Level);
			LevelDataBase.Instance.getNextLevelName(m_mainCharacter.Level, bUnlockNextLevel);
			// The save runs on another thread; _autoSaveComplete sets m_bAutosaveDone, which the
			// Closed state waits for.
			SaveManager.Instance.saveGameDataThreaded(_autoSaveComplete);
		}

		protected void _playSound()
		{
			if (m_bSoundPlayed == false)
			{
				m_sndPortal.play();
				m_bSoundPlayed = true;
			}
		}

		protected void _beginFadeComplete(object sender, EventArgs e)
		{
			if (m_bFadeComplete == false)
			{
				m_bFadeComplete = true;
				// Stops the entrance fade once it has completed, before Opening begins scaling the
				// portal.
				org.flixel.FlxG.fade.stop();
			}
		}

		protected void _endFadeComplete(object sender, EventArgs e)
		{
			if (m_bFadeComplete == false)
			{
				m_bFadeComplete = true;
			}
		}

		protected void _autoSaveComplete(object sender, EventArgs e)
		{
			m_bAutosaveDone = true;
		}

		public override void onParamsChanged()
		{

		}

		public override void render(SpriteBatch spriteBatch)
		{
			// Sets angle and animation on the shared owner sprite for each layer and draws the
			// middle and front layers. It then leaves the owner set to the back layer's angle and
			// animation without drawing it here.
			for (int i = 1; i < 3; i++)
			{
				m_owner.angle = m_angles[i];
				m_owner.play(m_animName[i]);
				m_owner.renderBase(spriteBatch);
			}

			m_owner.angle = m_angles[0];
			m_owner.play(m_animName[0]);
		}
	}
}
