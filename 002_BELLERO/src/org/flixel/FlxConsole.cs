using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace org.flixel
{
    /// <summary>
    /// Debug console: keeps the last lines given to FlxG.log and shows them over the game while
    /// toggled on.
    /// </summary>
    public class FlxConsole
    {
        private const int MaxLines = 20;

        private List<string> m_lines = new List<string>();
        private FlxText m_text;
        private bool m_bVisible;

        public void toggle()
        {
            m_bVisible = !m_bVisible;
        }

        internal void log(string _data)
        {
            m_lines.Add(_data);
            if (m_lines.Count > MaxLines)
            {
                m_lines.RemoveAt(0);
            }
        }

        internal void render(SpriteBatch _spriteBatch)
        {
            if (!m_bVisible)
            {
                return;
            }
            // Built on first show, so a console never opened loads no font.
            if (m_text == null)
            {
                m_text = new FlxText(8, 8, FlxG.width - 16);
            }
            m_text.text = string.Join("\n", m_lines);
            m_text.render(_spriteBatch);
        }
    }
}
