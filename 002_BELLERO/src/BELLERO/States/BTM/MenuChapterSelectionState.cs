/*
 * Builds and runs the game-mode selection menu on top of TemplateGameMenu. create calls _build,
 * which starts the menu music and sets up the background, corner icons, a row of three mode
 * entries, their completion percentages, a description bar and a title, then selects entry 0. Each
 * update, the d-pad or left stick moves the selection with wraparound through _selectEntry, which
 * highlights the new entry, rewrites the description bar and unhighlights the old one. Select
 * confirms the highlighted entry, and after that no further input is handled here; Return goes
 * back to the main menu.
 */
using System.Linq;
using org.flixel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using BELLERO.BTM;
using BELLERO.Util;
using BELLERO.Managers;
using BELLERO.Managers.BTM;
using BELLERO.Tween;
using BELLERO.UI;


namespace BELLERO.States.BTM
{
	/// <summary>
	/// La state du menu de selection des chapitre
	/// Les blocs de chapitres sont créés ici
	/// La gestion de l'input ce fait via les méthodes héritées "_onSelectPressed()" et  "_onReturnPressed()"
	/// La selection des blocs de chatpitre ce fait ici via la méthode "_leftStickHandling()"
	/// </summary>
	public class MenuChapterSelectionState : TemplateGameMenu
	{
		/// <summary>
		/// Horizontal step between neighbouring mode entries in _build.
		/// </summary>
		private static float DistBetweenChpaterBlocks = 300.0F;
		/// <summary>
		/// The PercX and PercY values are fractions of FlxG.width and FlxG.height.
		/// </summary>
		private static float ChapterBlocksPercY = 0.45F;
		private static float BarMainPercX	= 0.5F;
		private static float BarMainPercY	= 0.8F;
		private static float TitlePercY 	= 0.1F;
		private static float TitleScale		= 3.0F;		
		private static float SecretTextPercY = 0.95F;
		private static float SecretTextScale = 1.5F;

		/// <summary>
		/// These three arrays are read in parallel by entry slot 0 to 2, so each must have at least
		/// as many items as m_menuEntries or _build and _selectEntry index past their end.
		/// </summary>
		private static string[] m_menuEntriesFlags		= { "Main", "Bonus01", "Tracks" };
		private static string[] m_menuEntriesAnim		= { "big1", "big2", "big3" };
		private static string[] m_menuEntriesTextsId	= { "TXT_THE_UNDERGROUND_RESCUE", "TXT_BONUS", "TXT_TRACKS" };

		private BelleroGroup		m_layer;
		private MainMenuEntry[] m_menuEntries;
		private MainMenuEntry   m_barMain;
		/// <summary>
		/// Starts at -1, meaning nothing is selected, so the first _selectEntry(false, 0) call
		/// differs from it and goes through.
		/// </summary>
		private int m_menuEntrySelected = -1;
		private int m_menuEntrySelectedOld;


		private FlxText m_txtTitle;
		
		
		/// <summary>
		/// Set by the first accepted Select press; after that, update skips stick handling and
		/// further Select presses are ignored.
		/// </summary>
		private bool m_bValidating = false;

		//CONSTRUCTOR
		//-----------
		public MenuChapterSelectionState()
		{

		}

		//CREATE
		//------
		public override void create()
		{
			base.create();
			_build();
		}

		//BUILD
		//-----
		protected void _build()
		{
			
			MusicManager.Instance.playTracks("menu01");

			_templateBuildBackground();
			_templateBuildFrameAndLogo(eLogoPosition.LeftTiny);
			
			_templateBuildCornerIcons(	eButtonAction.Return,
										eButtonAction.Select,
										eButtonAction.Buy);

            {
                // Translation
                TextDataBase txtDb = TextDataBase.Instance;

                _templateChangeIconsTexts(txtDb.getText("TXT_RETURN"),
                                          txtDb.getText("TXT_SELECT"),
                                          txtDb.getText("TXT_BUY"));
            }

			m_layer = new BelleroGroup();
			add(m_layer);

			// Chapitres
			m_menuEntries = new MainMenuEntry[3];

			// Length/2 is integer division (3/2 = 1), so the row starts one step left of centre.
			// With a width of 1280, the entries land at x = 340, 640 and 940, which puts the
			// middle one in the centre.
			float posX = FlxG.width * 0.5F - ((m_menuEntries.Length/2) * DistBetweenChpaterBlocks);
			float posY = FlxG.height * ChapterBlocksPercY;

			for (int i = 0; i < m_menuEntries.Length; ++i)
			{
				// Each entry gets its slot index plus the flag and animation name at the same
				// index.
				m_menuEntries[i] = new MainMenuEntry(i, m_layer, m_tweenManager,
														MainMenuEntry.eType.GameMode,
														null,
														m_menuEntriesFlags[i],
														m_menuEntriesAnim[i]);
				// Each pass moves posX right by one step for the next entry.
				m_menuEntries[i].positionateAt(posX, posY);
				posX += DistBetweenChpaterBlocks;
			}

			// Completion entries
			_computeCompletion();
			
			// Description bar
			m_barMain = new MainMenuEntry(0, m_layer, m_tweenManager, MainMenuEntry.eType.GameModeDesc, null);
			// The description bar is shared by all entries; _selectEntry changes only its text.
			m_barMain.positionateAt(FlxG.width*BarMainPercX, FlxG.height*BarMainPercY);

			
			// Create display
			m_txtTitle			 = new FlxText(	0.0F,
												0.0F,
												(float)FlxG.width);
			m_txtTitle.UseShadow = false;
			m_txtTitle.color	 = Color.Black;
			// The title spans the full screen width and sits at 10% of the height.
			m_txtTitle.text		 = TextDataBase.Instance.getText("TXT_SELECT_GAME_MODE");
			m_txtTitle.scale	 = TitleScale;
			m_txtTitle.y		 = FlxG.height*TitlePercY;
			add(m_txtTitle);

			// Select default Value
			_selectEntry(false, 0);
		}

		//SHOW COMPLETION
		//---------------
		protected void _computeCompletion()
		{
			// Completion
			float valMain  = 0.0F;
			float valBonus = 0.0F;
			float valTrack = 0.0F;
			
			string txtMain	 = "0%";
			string txtBonus  = "0%";
			string txtTracks = "0%";

			// Completion is recomputed before the three values below are read, so they reflect the
			// current slot.
			LoginManager.Instance.computeCurrentCompletion();

			valMain  = LoginManager.Instance.getCurrentSlotMainCompletionValue();
			valBonus = LoginManager.Instance.getCurrentSlotBonusCompletionValue();
			valTrack = LoginManager.Instance.getCurrentSlotTrackCompletionValue();

			// The int cast truncates, so 99.7 shows as "99%" and the star below needs a value of
			// at least 100.
			txtMain  = (int)(valMain) + "%";
			txtBonus = (int)(valBonus) + "%";
			txtTracks= (int)(valTrack) + "%";

			m_menuEntries[0].setText(txtMain);
			m_menuEntries[1].setText(txtBonus);
			m_menuEntries[2].setText(txtTracks);

			// Secret 100%
			if(valMain >= 100.0F)
			{
				m_menuEntries[0].setText(txtMain + "*");
				
				// The pulsing secret line appears only when main completion reaches 100%.
				FlxText txtSecret = new FlxText(0.0F,
												0.0F,
												(float)FlxG.width);
				// Translation
				if(GameVars.CheatedSave == 0)
				{
					// Which text is shown depends on whether GameVars.CheatedSave is 0.
					txtSecret.text		 = TextDataBase.Instance.getText("TXT_ONE_HUNDRED") + "Buster";
				}
				else
				{
					txtSecret.text		 = TextDataBase.Instance.getText("TXT_ONE_HUNDRED_CHEATED");
				}
				txtSecret.scale		 = SecretTextScale;
				// Subtracting the text height puts its bottom edge at 95% of the screen height.
				txtSecret.y			 = FlxG.height*SecretTextPercY - txtSecret.height;
				txtSecret.alpha		 = 0.10F;
				// The alpha starts at 0.10 and ping-pongs to 1.0 over 0.2 on a loop, so the text
				// keeps pulsing.
				m_tweenManager.ToAlpha(	txtSecret, 1.0F, 0.2F,
										EaseType.EASE_INOUTSIN, 0.0F, LoopType.PingPong);
				
				add(txtSecret);
			}
		}
		



		//DESTROY
		//-------
		public override void destroy()
		{
			base.destroy();
		}


		//UPDATE
		//------
		public override void update()
		{
			
			base.update();

			// Input handling
			//---------------
			if(m_bValidating == false)
			{
				_leftStickHandling();
			}

		}


		//THANKS PRESSED
		//--------------
		protected override void _onThanks()
		{
			// Display Cast/Thanks map
			_launchThanksMap();
		}


		// RETURN PRESSED
		//---------------
		protected override void _onReturnPressed()
		{
			// Unlike Select, Return is not held back by m_bValidating or by the minimum time in
			// state.
			FlxG.state = new MenuMainState(false, false);
		}


		// SELECT PRESSED
		//---------------
		protected override void _onSelectPressed()
		{
			// A press only counts after MinTimeInState has passed, so a press carried over from
			// the previous screen doesn't confirm at once.
			if(m_bValidating == false &&
				m_timeInState > TemplateGameMenu.MinTimeInState)
			{
				m_bValidating = true;
				// m_menuEntrySelected is 0 after _build and only ever takes values from 0 to 2, so
				// this index is valid.
				m_menuEntries[m_menuEntrySelected].confirm();
			}
		}


		// LEFT STICK HANDLING
		//--------------------
		protected void _leftStickHandling()
		{	
			// Next/Louder
			if(	InputManager.IsNewButtonPress(Buttons.DPadRight) ||
				InputManager.IsNewButtonPress(Buttons.LeftThumbstickRight))
			{
				// Right wraps from the last entry back to the first (2 to 0). It is checked first,
				// so if both directions are pressed in the same frame, left is ignored.
				if(m_menuEntrySelected < m_menuEntries.Length-1)
				{
					_selectEntry(false, m_menuEntrySelected+1);
				}
				else
				{
					_selectEntry(false, 0);
				}
				
			}
			// Previous/Lower
			else if(InputManager.IsNewButtonPress(Buttons.DPadLeft) ||
					InputManager.IsNewButtonPress(Buttons.LeftThumbstickLeft))
			{
				// Left wraps from the first entry to the last (0 to 2).
				if(m_menuEntrySelected == 0)
				{
					_selectEntry(false, m_menuEntries.Length-1);
				}
				else
				{
					_selectEntry(false, m_menuEntrySelected-1);
				}
			}
		}
		

		// SELECT ENTRY
		//-------------
		protected void _selectEntry(bool _tween, int _slot)
		{
			// Select the current one
			if(m_menuEntrySelected != _slot)
			{
				// The previous index is kept so it can be unselected after the new entry is
				// selected.
				m_menuEntrySelectedOld	= m_menuEntrySelected;
				m_menuEntrySelected		= _slot;

				if(m_menuEntrySelected >= 0 &&
				   m_menuEntrySelected < m_menuEntries.Length)
				{
					m_menuEntries[m_menuEntrySelected].select();
					
					// The bar shows the translated text for the new slot from
					// m_menuEntriesTextsId.
					m_barMain.setText(TextDataBase.Instance.getText(m_menuEntriesTextsId[m_menuEntrySelected]));
				}


				// The old entry is unselected only if it is a real slot. On the first call from
				// _build it is -1, so this is skipped.
				if(m_menuEntrySelectedOld != m_menuEntrySelected &&
				   m_menuEntrySelectedOld >= 0 &&
				   m_menuEntrySelectedOld < m_menuEntries.Length)
				{
					m_menuEntries[m_menuEntrySelectedOld].unselect();
				}
			
			}
		}

	}
}
