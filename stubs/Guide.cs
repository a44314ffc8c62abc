// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.Guide (not in MonoGame): no guide UI here.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Trial flag, marketplace and dialogs. A dialog stays open for one whole frame, then
    /// GamerServicesComponent confirms it at once: a message box answers its focused button, the
    /// keyboard input its default text. The marketplace opens the same way and closes with no
    /// purchase; there is no messaging service to compose with.
    /// </summary>
    public static class Guide
    {
        private static readonly List<Action> m_pendingAnswers = new List<Action>();

        /// <summary>
        /// Frames left before the open dialog is confirmed; 0 when the guide is closed. Read by
        /// worker threads in busy loops, hence volatile.
        /// </summary>
        private static volatile int m_framesOpen = 0;

        /// <summary>
        /// XNA's switch for testing the trial: the game is unpaid unless a test sets it to false.
        /// </summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        public static bool IsVisible
        {
            get { return m_framesOpen > 0; }
        }

        public static void ShowMarketplace(PlayerIndex _player)
        {
            _open<object>(null, null, null);
        }

        public static void ShowComposeMessage(PlayerIndex _player, string _text, IEnumerable<Gamer> _recipients)
        {
            throw new NotSupportedException("No messaging service: the local profile cannot send messages.");
        }

        public static IAsyncResult BeginShowMessageBox(string _title, string _text, IEnumerable<string> _buttons, int _focusButton, MessageBoxIcon _icon, AsyncCallback _callback, object _state)
        {
            return _open<int?>(_focusButton, _callback, _state);
        }

        public static int? EndShowMessageBox(IAsyncResult _result)
        {
            return ((Task<int?>)_result).Result;
        }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex _player, string _title, string _description, string _defaultText, AsyncCallback _callback, object _state)
        {
            return _open<string>(_defaultText, _callback, _state);
        }

        public static string EndShowKeyboardInput(IAsyncResult _result)
        {
            return ((Task<string>)_result).Result;
        }

        /// <summary>
        /// Called once a frame by GamerServicesComponent: the frame after a dialog opens it stays
        /// open, the next one closes it and answers every pending dialog.
        /// </summary>
        internal static void Update()
        {
            Action[] answers;
            lock (m_pendingAnswers)
            {
                if (m_framesOpen == 0 || --m_framesOpen > 0)
                {
                    return;
                }
                answers = m_pendingAnswers.ToArray();
                m_pendingAnswers.Clear();
            }
            foreach (Action answer in answers)
            {
                answer();
            }
        }

        private static IAsyncResult _open<T>(T _answer, AsyncCallback _callback, object _state)
        {
            TaskCompletionSource<T> dialog = new TaskCompletionSource<T>(_state);
            lock (m_pendingAnswers)
            {
                m_framesOpen = 2;
                m_pendingAnswers.Add(() =>
                {
                    dialog.SetResult(_answer);
                    if (_callback != null)
                    {
                        _callback(dialog.Task);
                    }
                });
            }
            return dialog.Task;
        }
    }
}
