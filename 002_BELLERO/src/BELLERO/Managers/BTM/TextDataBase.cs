using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using org.flixel;
using BELLERO.Managers.BTM.Text;

namespace BELLERO.Managers.BTM
{
    /// <summary>
    /// The game's texts in the current language, read from the content document
    /// bellero/metainfos/Texts: one Text element per id, one attribute per language id ("en",
    /// "fr"). The language the player picks is kept in the storage container.
    /// </summary>
    public class TextDataBase
    {
        private const string TextsFilename = "bellero/metainfos/Texts";
        private const string PreferenceFilename = "Language";

        private static TextDataBase m_instance = new TextDataBase();
        public static TextDataBase Instance
        {
            get { return m_instance; }
        }

        private string m_langageId = "en";
        private bool m_bLoaded = false;
        /// <summary>
        /// Replaced whole by load, so a reader on another thread sees the old or the new table.
        /// </summary>
        private Dictionary<string, TextDataBaseItem> m_texts = new Dictionary<string, TextDataBaseItem>();

        public string LangageId()
        {
            return m_langageId;
        }

        /// <summary>
        /// With _bReload, texts already loaded are read again in the new language; before the
        /// first load only the id is kept.
        /// </summary>
        public void LangageId(string _langageId, bool _bReload)
        {
            m_langageId = _langageId;
            if (_bReload && m_bLoaded)
            {
                load();
            }
        }

        /// <summary>
        /// False when _langageId is already the current language or one the texts document does
        /// not hold. Otherwise the texts are reloaded and, with _bSavePreference, the choice is
        /// stored for checkReloadPreferences.
        /// </summary>
        public bool changeLangageId(string _langageId, bool _bSavePreference)
        {
            if (_langageId == m_langageId || FlxG.Content.Load<XDocument>(TextsFilename).Descendants("Text").First().Attribute(_langageId) == null)
            {
                return false;
            }
            LangageId(_langageId, true);
            if (_bSavePreference)
            {
                SaveManager.Instance.saveRawFile(PreferenceFilename, _langageId);
            }
            return true;
        }

        /// <summary>
        /// A language stored by an earlier changeLangageId overrides the launcher's one.
        /// </summary>
        public void checkReloadPreferences()
        {
            string langageId = SaveManager.Instance.readRawFile(PreferenceFilename);
            if (langageId != null && langageId != m_langageId)
            {
                LangageId(langageId, true);
            }
        }

        public void load()
        {
            XDocument doc = FlxG.Content.Load<XDocument>(TextsFilename);
            Dictionary<string, TextDataBaseItem> texts = new Dictionary<string, TextDataBaseItem>();
            foreach (XElement elem in doc.Descendants("Text"))
            {
                texts[elem.Attribute("id").Value] = new TextDataBaseItem(elem.Attribute(m_langageId).Value, false);
            }
            m_texts = texts;
            m_bLoaded = true;
        }

        /// <summary>
        /// An id missing from the document comes back as the id itself, so it shows on screen.
        /// </summary>
        public string getText(string _id)
        {
            TextDataBaseItem item;
            return m_texts.TryGetValue(_id, out item) ? item.getText() : _id;
        }
    }
}
