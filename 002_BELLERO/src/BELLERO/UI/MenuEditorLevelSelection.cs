#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using org.flixel;
using BELLERO.Util;
using BELLERO.Managers.BTM;

#endregion

namespace BELLERO.UI
{
	/// <summary>
	/// Shows a menu in the middle of the screen with a list of the users' levels
	/// and lets the user call back when an item is selected
	/// </summary>
	class MenuEditorLevelSelection : Menu
	{
		#region Constants
		/// <summary>
		/// Minimum delay in seconds between two entry moves while the pad direction is held, so a
		/// held D-pad steps about nine entries per second instead of one per frame.
		/// </summary>
		const float m_timeBetweenMove = 0.11f;
		#endregion

		#region Properties
		public string LevelSelected
		{
			get 
			{
				return m_levelSelected;
			}
		}
		#endregion

		#region ParentProperties
		public OnSelectionDone OnSelectionDoneCallback;
		public OnSelectionCanceled OnSelectionCanceledCallback;
		#endregion

		#region Members
		private FlxSprite m_background;
		private bool m_bFocus;
		private char m_keyChar;
		/// <summary>
		/// Starts empty and only changes when an entry is confirmed, so a cancel leaves the last
		/// confirmed value in place.
		/// </summary>
		private string m_levelSelected = "" ;
		private float m_timeLeftToMove = 0.0f;
		#endregion

		#region Constructors/Destructors
		/// <summary>
		/// Constructor
		/// </summary>
		public MenuEditorLevelSelection()
			: base()
		{
			m_background = new FlxSprite();
			m_background.width = FlxG.width;
			m_background.height = FlxG.height;
			m_background.color = Color.Black;
			m_background.x = 0;
			m_background.y = 0;
			m_background.scrollFactor = Vector2.Zero;
			// Follows the menu's visibility at construction; startSelection and _endSelection keep
			// the two in step afterwards.
			m_background.visible = this.Visible;
			Layer.add(m_background);
		}
		#endregion

		#region FlixelFunctions
		/// <summary>
		/// Shows the selection
		/// </summary>
		public void startSelection()
		{
			// Guard so a second call while open does not rebuild the buttons or reset focus.
			if (!this.Visible)
			{
				m_bFocus = true;
				this._buildButtons();

				m_background.visible = true;
				Visible = true ;
			}
		}
		#endregion

		#region EndSelection
		/// <summary>
		/// Hides the level selection
		/// </summary>
		protected void _endSelection()
		{
			if (this.Visible)
			{
				m_bFocus = false;
				this.Visible = false;
				m_background.visible = false;
			}
		}
		#endregion

		#region BuildButtons
		/// <summary>
		/// Builds the buttons
		/// </summary>
		protected void _buildButtons()
		{
			this._destroyButtons();
		}
		#endregion

		#region Update
		/// <summary>
		/// Updates this instance.
		/// </summary>
		public void update()
		{
			if(m_bFocus)
			{
				// update item selection and confirmation
				m_keyChar = InputManager.IsNewCharKeyPress();
				// The null character means no new key press this frame; space is ignored so it
				// never jumps to an entry.
				if(m_keyChar != '\0' && m_keyChar != ' ')
					this._selectFirstEntryByLetter(m_keyChar.ToString()) ;
							
				// Cancel is tested before confirm, so pressing X and A on the same frame only
				// cancels.
				if(InputManager.IsNewButtonPress(Buttons.X))
					this._cancelLoad();
				else if(InputManager.IsNewButtonPress(Buttons.A))
					this._confirmLoad();
				
				// motion entry generator
				if(InputManager.IsButtonDown(Buttons.DPadDown))
				{
					if(this._checkTimeMoves())
					{
						_selectNearEntry(true);
					}
				}
				else if(InputManager.IsButtonDown(Buttons.DPadUp))
				{
					if(this._checkTimeMoves())
					{
						_selectNearEntry(false);
					}
				}
				
				// Reset time between entry selection
				else
					m_timeLeftToMove = 0.0f;
			}
		}

		/// <summary>
		/// Counts the move delay down by the frame time and allows one move each time it runs out,
		/// then rearms it. Starting from zero, the first held frame moves and the next ones wait
		/// 0.11 s.
		/// </summary>
		protected bool _checkTimeMoves()
		{
			bool motionAllowed = false ;
			m_timeLeftToMove -= FlxG.elapsed;
			if(m_timeLeftToMove <= 0.0f)
			{
				m_timeLeftToMove = m_timeBetweenMove ;
				motionAllowed = true;
			}
			
			return motionAllowed ;
		}
		#endregion
		
		#region OnLoadLevel
		protected void onLoadItem()
		{
			// The callback is invoked before hiding, so a handler still sees the menu visible and
			// its selection set.
			if(this.OnSelectionDoneCallback != null)
				this.OnSelectionDoneCallback(this,null);
			
			this._endSelection() ;
		}
		#endregion

		#region ConfirmLoad
		/// <summary>
		/// Confirms the entry selection
		/// </summary>
		protected void _confirmLoad()
		{
			if(CurrentEntry != null)
			{
				// Stored before the simulated click, so a click handler reading LevelSelected gets
				// this entry.
				m_levelSelected = CurrentEntry.OnTextValue ;
				CurrentEntry.onSimulateMouseClick() ;
			}
		}
		#endregion

		#region CancelLoad
		/// <summary>
		/// Cancels the load.
		/// </summary>
		protected void _cancelLoad()
		{
			if(this.OnSelectionCanceledCallback != null)
				this.OnSelectionCanceledCallback(this,null);

			this._endSelection() ;
		}
		#endregion

		#region RegisterLayer
		/// <summary>
		/// Registers the main level layer to the BTM game state.
		/// </summary>
		/// <param name="_ownerState">From state.</param>
		public void registerLayer(FlxState _ownerState)
		{
			_ownerState.add(Layer);
		}
		#endregion
		
	}
}
