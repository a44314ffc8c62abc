/*
 * Holds one text entry and whether it is a button definition. A shared table maps bracketed tokens
 * such as [A] or [LT] to XNA gamepad Buttons values.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

namespace BELLERO.Managers.BTM.Text
{
	class TextDataBaseItem
	{
		/// <summary>
		/// Keys include the brackets and use the default case-sensitive string comparison, so [a]
		/// finds no button.
		/// </summary>
		protected static Dictionary<string, Buttons> ButtonDefToButtons = new Dictionary<string,Buttons>()
		{
			{"[A]", Buttons.A},
			{"[X]", Buttons.X},
			{"[Y]", Buttons.Y},
			{"[B]", Buttons.B},

			{"[RB]", Buttons.RightShoulder},
			{"[RT]", Buttons.RightTrigger},
			{"[LB]", Buttons.LeftShoulder},
			{"[LT]", Buttons.LeftTrigger},
			
			{"[DPU]", Buttons.DPadUp},
			{"[DPD]", Buttons.DPadDown},
			{"[DPL]", Buttons.DPadLeft},
			{"[DPR]", Buttons.DPadRight},

			{"[RTU]", Buttons.RightThumbstickUp},
			{"[RTD]", Buttons.RightThumbstickDown},
			{"[RTL]", Buttons.RightThumbstickLeft},
			{"[RTR]", Buttons.RightThumbstickRight},

			{"[LTU]", Buttons.LeftThumbstickUp},
			{"[LTD]", Buttons.LeftThumbstickDown},
			{"[LTL]", Buttons.LeftThumbstickLeft},
			{"[LTR]", Buttons.LeftThumbstickRight},

			{"[SRT]", Buttons.Start},
			{"[BCK]", Buttons.Back},
			{"[LS]", Buttons.LeftStick},
			{"[RS]", Buttons.RightStick},
			{"[BB]", Buttons.BigButton},
		};

		private string		m_text;
		private bool		m_bButtonDef;

		public TextDataBaseItem(string _text, bool _bButtonDef)
		{
			m_text = _text;
			m_bButtonDef = _bButtonDef;
		}

		/// <summary>
		/// Returns the text exactly as given to the constructor.
		/// </summary>
		public string getText()
		{
			return m_text;
		}
	}
}
