using System;
using Microsoft.Xna.Framework.Input;
using BELLERO.Managers;

namespace BELLERO.Util
{
	/// <summary>
	/// To be successfull at ending the sequence.
	/// Sample : To represent the "up up down down left right left right A B" Sequence.
	/// You must create a CheatSequence object ...
	/// CheatSequence mySequence = new CheatSequence("Sample_Validated", CheatSequence.eCheatId.UnlockAllLevel);
	/// mySequence.addButtonToSequence(Buttons.DPadUp)
	/// </summary>
	public class CheatSequence
	{
		public enum eCheatId
		{
			UnlockAllLevel,
			AllTetrobotUpdgrade,
			CanUseFlyMode,
            UnlockAllMainBTM
		}

		private eCheatId m_cheatId;
		private string m_validationTextId;
		private bool m_bIsJustValidated;
		private bool m_bIsValidated;
		private int m_validButton;

		public eCheatId CheatId { get { return m_cheatId; } }
		public string ValidationText { get { return m_validationTextId; } }
		public bool JustValidated { get { return m_bIsJustValidated; } }

		private System.Collections.Generic.List<Buttons> m_buttonsSeq = new System.Collections.Generic.List<Buttons>();

		public CheatSequence(string _validationTextId, eCheatId _cheatId)
		{
			m_validationTextId = _validationTextId;
			m_cheatId = _cheatId;
		}

		public void addButtonToSequence(Buttons _button)
		{
			m_buttonsSeq.Add(_button);
		}

		/// <summary>
		/// Call once per frame. JustValidated is true only on the one frame where the last button
		/// is pressed. A validated sequence stays validated, and update does nothing more after
		/// that.
		/// </summary>
		public void update()
		{
			m_bIsJustValidated = false;

			if (!m_bIsValidated)
			{
				// An empty sequence never validates, because the index can never be below a count
				// of zero.
				if (m_validButton < m_buttonsSeq.Count)
				{
					// m_validButton is how many buttons of the sequence have been matched so far.
					if (InputManager.IsNewButtonPress(m_buttonsSeq[m_validButton]))
					{
						m_validButton++;
						if (m_validButton == m_buttonsSeq.Count)
						{
							m_bIsValidated = true;
							m_bIsJustValidated = true;
						}
					}
					else if (InputManager.IsAnyButtonPress(true))
					{
						// Any other new press restarts the sequence from the first button.
						m_validButton = 0;
						m_bIsJustValidated = false;
						m_bIsValidated = false;
					}
				}
			}
		}
	}
}
