/*
 * Holds one level's menu entry: its file, display name, number, par target, unlock requirements
 * and the player's progress flags. loadFromNode fills the static data from a level XML element and
 * resolves the level's BTM icon through LevelDataBase. updateInfo merges a finished play's results
 * into the progress flags, and clearInfo resets them. updateIconAnim then turns those flags,
 * together with the owning LevelGroup's flag, into the animation the BTM icon plays.
 */
using System;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace BELLERO.Managers.BTM
{
    public class LevelInfo
    {
        protected string m_number = "";
        protected string m_friendlyName = "";
        protected string m_targetFile = "";
        /// <summary>
        /// Until loadFromNode reads "par", this is int.MaxValue, so updateInfo cannot mark the par
        /// as done for any realistic collectable count.
        /// </summary>
        protected int m_parValue = int.MaxValue;
        protected bool m_bCinematicLevel = false;
        protected bool m_bTrackPlayer = false;
        protected bool m_bUnlocked = false;
        private string m_author = null;
        protected int m_btmNeededToUnlock = 0;
        protected int m_starNeededToUnlock = 0;
        protected bool m_bBTMFound = false;
        protected int m_bestParValue = 0;
        protected bool m_bParDone = false;
        protected bool m_Done = false;
        protected bool m_Opened = false;
        protected BTMInfo m_btm = null;
        private LevelGroup m_levelGroup;

        public string Number
        {
            get { return m_number; }
        }

        public string FriendlyName
        {
            get { return m_friendlyName; }
        }

        public string TargetLevelFile
        {
            get { return m_targetFile; }
        }

        public bool Cinematic
        {
            get { return m_bCinematicLevel; }
            set { m_bCinematicLevel = value; }
        }

        public bool TrackPlayer
        {
            get { return m_bTrackPlayer; }
            set { m_bTrackPlayer = value; }
        }

        public bool Unlocked
        {
            get { return m_bUnlocked; }
            set { m_bUnlocked = value; }
        }

        public string Author
        {
            get { return m_author; }
            set { m_author = value; }
        }

        public int BtmNeededToUnlock
        {
            get { return m_btmNeededToUnlock; }
            set { m_btmNeededToUnlock = value; }
        }

        public int StarNeededToUnlock
        {
            get { return m_starNeededToUnlock; }
            set { m_starNeededToUnlock = value; }
        }

        public bool BTMFound
        {
            get { return m_bBTMFound; }
            set { m_bBTMFound = value; }
        }

        public int ParToReachValue
        {
            get { return m_parValue; }
        }

        public int ParBestValue
        {
            get { return m_bestParValue; }
            set { m_bestParValue = value; }
        }

        public bool ParDone
        {
            get { return m_bParDone; }
            set { m_bParDone = value; }
        }

        public bool Done
        {
            get { return m_Done; }
            set { m_Done = value; }
        }

        public bool Opened
        {
            get { return m_Opened; }
            set { m_Opened = value; }
        }

        public BTMInfo BTM
        {
            get { return m_btm; }
        }

        public LevelInfo(LevelGroup _levelGroup)
        {
            m_levelGroup = _levelGroup;
        }

        public void loadFromNode(XElement elemLevel)
        {
            // The "target", "friendly", "num", "par", "unlocked" and "btm" attributes are
            // required: Attribute returns null when one is absent, and reading Value then throws;
            // a non-numeric "par" makes Convert.ToInt32 throw.
            m_targetFile = elemLevel.Attribute("target").Value;
            m_friendlyName = elemLevel.Attribute("friendly").Value;
            m_number = elemLevel.Attribute("num").Value;
            m_parValue = Convert.ToInt32(elemLevel.Attribute("par").Value);
            // Any value other than exactly "0" counts as unlocked.
            m_bUnlocked = elemLevel.Attribute("unlocked").Value == "0" ? false : true;
            XAttribute attFlag = elemLevel.Attribute("flag");
            // "clap" marks a cinematic level and "track" marks player tracking; the two are
            // mutually exclusive, and on a cinematic level m_bTrackPlayer keeps whatever value it
            // already had.
            m_bCinematicLevel = attFlag != null ? attFlag.Value == "clap" : false;
            if(m_bCinematicLevel == false)
                m_bTrackPlayer = attFlag != null ? attFlag.Value == "track" : false;

            // The optional attributes leave their current values untouched when absent (0 for the
            // needed counts, null for the author).
            XAttribute attrBtmNeeded = elemLevel.Attribute("btmNeed");
            if (attrBtmNeeded != null)
                BtmNeededToUnlock = Convert.ToInt32(attrBtmNeeded.Value);

            XAttribute attrStarNeeded = elemLevel.Attribute("starNeed");
            if (attrStarNeeded != null)
                StarNeededToUnlock = Convert.ToInt32(attrStarNeeded.Value);

            XAttribute attrAuthor = elemLevel.Attribute("author");
            if (attrAuthor != null)
                Author = attrAuthor.Value;

            m_btm = LevelDataBase.Instance.getBTM(elemLevel.Attribute("btm").Value);
        }

        public void updateIconAnim()
        {
            // Nothing happens while no BTM is attached, so calling this before loadFromNode is
            // harmless.
            if (m_btm != null)
            {
                if (m_bCinematicLevel)
                {
                    // A cinematic level has nothing to find, so its found state simply follows its
                    // unlocked state.
                    m_bBTMFound = m_bUnlocked;
                }
                if (m_levelGroup.Flag == LevelGroup.eSpecialFlag.Bonuses ||
                    m_levelGroup.Flag == LevelGroup.eSpecialFlag.FeaturesLevels)
                {
                    // In bonus and feature groups a finished level shows the "done" animation
                    // ahead of every other state; otherwise the precedence is locked, then found,
                    // then merely unlocked.
                    if (m_Done)
                        m_btm.playBonusDone();
                    else if (!m_bUnlocked)
                        m_btm.playLockAnim();
                    else if (m_bBTMFound)
                        m_btm.playBTMFoundAnim();
                    else
                        m_btm.playUnLockAnim();
                }
                else
                {
                    if (!m_bUnlocked)
                        m_btm.playLockAnim();
                    else if (m_bBTMFound)
                        m_btm.playBTMFoundAnim();
                    else
                        m_btm.playUnLockAnim();
                }
                if (m_levelGroup.Flag == LevelGroup.eSpecialFlag.Tracks)
                    m_btm.UseUnrevealedRepresentation = false;
            }
        }

        /// <summary>
        /// Resets only the progress flags; ParBestValue and Opened keep their values.
        /// </summary>
        public void clearInfo()
        {
            BTMFound = false;
            Done = false;
            ParDone = false;
            Unlocked = false;
        }

        public void changeColor(Color _color)
        {
            // Requires a BTM resolved by loadFromNode; m_btm is dereferenced without a null check.
            m_btm.changeColor(_color);
        }

        /// <summary>
        /// Playing a level always unlocks it. ParBestValue only ever grows, and BTMFound and
        /// ParDone only ever switch on, whereas Opened and Done are overwritten on every call.
        /// Example: with par 50 and best 30, a call with 45 raises the best to 45 and leaves
        /// ParDone unchanged; a later call with 50 sets ParDone.
        /// </summary>
        public void updateInfo(bool _bBTMfound, int _collectableLeft, bool _bOpened, bool _bDone)
        {
            Unlocked = true;
            if (_collectableLeft > ParBestValue)
                ParBestValue = _collectableLeft;
            if (_bBTMfound)
                BTMFound = true;
            if (_collectableLeft >= ParToReachValue)
                ParDone = true;
            Opened = _bOpened;
            Done = _bDone;
        }
    }
}
