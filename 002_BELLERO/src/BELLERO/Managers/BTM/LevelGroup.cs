/*
 * Holds the level entries of one group, plus an optional special flag parsed from a string, and
 * answers progress queries over them. loadFromNode fills the list from Level elements, and the
 * list's order then drives the next and previous navigation. Other calls find entries by target
 * file or friendly name, push saved progress into one entry, or count found, par and done entries.
 * The counts skip entries marked Cinematic, except getLevelNumber when it is asked to include
 * them. Lookups return the first match in list order, or null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;


namespace BELLERO.Managers.BTM
{
    public class LevelGroup
    {
        /// <summary>
        /// None is 0, so it is the field default whenever the constructor matches no flag string.
        /// </summary>
        public enum eSpecialFlag
        {
            None = 0,
            Tracks,
            Bonuses,
            Specials,
            SavesSlots,
            FeaturesLevels
        }
        //----------------------------------------------------------
        protected string m_id = "";
        /// <summary>
        /// 40 is only the starting capacity; the list grows as levels are loaded.
        /// </summary>
        protected List<LevelInfo> m_levelInfos = new List<LevelInfo>(40);
        private LevelGroup.eSpecialFlag m_flag;

        public LevelGroup.eSpecialFlag Flag
        {
            get { return m_flag; }
        }

        public string Id
        {
            get { return m_id; }
        }
        //----------------------------------------------------------
        public List<LevelInfo> LevelInfos
        {
            get { return m_levelInfos; }
        }
        //----------------------------------------------------------
        public LevelGroup(string id, string _flagOrNil)
        {
            m_id = id;
            // Only the five exact lowercase strings map to a flag. Null, any other text, or a
            // different case such as "Tracks" leaves m_flag at None.
            if (_flagOrNil != null)
            {
                if (_flagOrNil == "tracks")
                {
                    m_flag = eSpecialFlag.Tracks;
                }
                else
                {
                    if (_flagOrNil == "specials")
                    {
                        m_flag = eSpecialFlag.Specials;
                    }
                    else
                    {
                        if (_flagOrNil == "bonus")
                        {
                            m_flag = eSpecialFlag.Bonuses;
                        }
                        else
                        {
                            if (_flagOrNil == "slots")
                            {
                                m_flag = eSpecialFlag.SavesSlots;
                            }
                            else
                            {
                                if (_flagOrNil == "feature")
                                {
                                    m_flag = eSpecialFlag.FeaturesLevels;
                                }
                                // else keep default None :)!
                            }
                        }
                    }
                }
            }
            // Else lets the None by default!
        }
        //----------------------------------------------------------
        public void loadFromNode(XElement elemLevelGroup)
        {
            // And load all the level info
            foreach (XElement elemLevel in elemLevelGroup.Descendants("Level"))
            {
                // Each entry is built with this group as its owner. Entries are appended in
                // document order across all nested Level elements, and a second call appends again
                // rather than replacing the list.
                LevelInfo levelInfo = new LevelInfo(this);
                levelInfo.loadFromNode(elemLevel);
                m_levelInfos.Add(levelInfo);
            }
        }
        //----------------------------------------------------------
        public void updateLevelInfo(string _levelName, bool _bBTMfound, int _collectableLeft, bool _bOpened, bool _bDone)
        {
            foreach (LevelInfo levelInfo in m_levelInfos)
            {
                // Matches on TargetLevelFile with exact string equality, and only the first
                // matching entry is updated. If no entry matches, the call does nothing.
                if (levelInfo.TargetLevelFile == _levelName)
                {
                    levelInfo.updateInfo(_bBTMfound, _collectableLeft, _bOpened, _bDone);
                    break;
                }
            }
        }//endof updateLevelInfo()
        //----------------------------------------------------------
        public LevelInfo getLevelInfoOrNil(string _levelId)
        {
            LevelInfo result = null;
            // Despite the parameter name, the match is against TargetLevelFile, the same key that
            // updateLevelInfo and the navigation methods use.
            for (int i = 0; i < m_levelInfos.Count; i++)
            {
                LevelInfo li = m_levelInfos[i];
                if (li.TargetLevelFile == _levelId)
                {
                    result = li;
                    break;
                }
            }//endfor i

            return result;
        }//endof getLevelInfoOrNil()
        //----------------------------------------------------------
        public LevelInfo getLevelInfoWithFriendlyOrNil(string _friendly)
        {
            // Searches by display name instead of file name; the first entry in load order wins.
            foreach (LevelInfo levelInfo in m_levelInfos)
            {
                if (levelInfo.FriendlyName == _friendly)
                {
                    return levelInfo;
                }
            }
            return null;
        }
        //----------------------------------------------------------
        public LevelInfo getLevelInfoOrNil(Level _level)
        {
            return this.getLevelInfoOrNil(_level.Name);
        }//endof getLevelInfoOrNil()
        //----------------------------------------------------------
        public LevelInfo getNextLevelInfoOrNil(string _nextToLevelName, bool _bNext)
        {
            // nextIndex stays -1 when the name is not found, so the bounds check below yields
            // null. With entries [a, b, c]: "b" forward gives c, "c" forward gives index 3 and so
            // null, and "a" backward gives -1 and so null.
            int nextIndex = -1;
            for (int i = 0; i < m_levelInfos.Count; i++)
            {
                LevelInfo levelInfo = m_levelInfos[i];
                if (levelInfo.TargetLevelFile == _nextToLevelName)
                {
                    if (_bNext)
                    {
                        nextIndex = i + 1;
                        break;
                    }
                    else
                    {
                        nextIndex = i - 1;
                        break;
                    }
                }
            }//endfor i
            LevelInfo result = null;
            if (nextIndex >= 0 && nextIndex < m_levelInfos.Count)
            {
                result = m_levelInfos[nextIndex];
            }//endif
            return result;
        }//endof getNextLevelInfoOrNil()
        //----------------------------------------------------------
        public string getNextLevelOrNil(string _nextToLevelName, bool _bNext)
        {
            // Same lookup as getNextLevelInfoOrNil, reduced to the neighbour's target file name.
            LevelInfo levelInfo = this.getNextLevelInfoOrNil(_nextToLevelName, _bNext);
            if (levelInfo != null)
            {
                return (levelInfo.TargetLevelFile);
            }
            return (null);
        }//endof getNextLevelOrNil()
        //----------------------------------------------------------
        public int getBTMFoundNumber()
        {
            int result = 0;
            if (m_levelInfos != null)
            {
                foreach (LevelInfo levelInfo in m_levelInfos)
                {
                    // Counts non-cinematic entries whose BTMFound flag is set.
                    if (levelInfo.Cinematic == false)
                    {
                        if (levelInfo.BTMFound)
                        {
                            result += 1;
                        }
                    }
                }
            }
            return (result);
        }//endof getBTMFoundNumber()
        //----------------------------------------------------------
        public int getPARFoundNumber()
        {
            int result = 0;
            if (m_levelInfos != null)
            {
                foreach (LevelInfo levelInfo in m_levelInfos)
                {
                    // Counts non-cinematic entries whose ParDone flag is set.
                    if (levelInfo.Cinematic == false)
                    {
                        if (levelInfo.ParDone)
                        {
                            result++;
                        }
                    }
                }
            }
            return (result);
        }//endof getPARFoundNumber()
        //----------------------------------------------------------
        public int getLevelNumber(bool bIncludeCinematics)
        {
            // With cinematics included this is the raw list size; without them, only non-cinematic
            // entries are counted. For example, 10 entries of which 2 are cinematic give 10 or 8.
            if (bIncludeCinematics)
            {
                return(m_levelInfos.Count);
            }
            // else ignore the cinematics:
            int result = 0;
            if (m_levelInfos != null)
            {
                foreach (LevelInfo levelInfo in m_levelInfos)
                {
                    if (levelInfo.Cinematic == false)
                    {
                        result += 1;
                    }
                }
            }//endif
            return (result);
        }//endof getLevelNumber()
        //----------------------------------------------------------
        public bool hasBTMdone(List<string> _listOfBTMsearch)
        {
            int iSearchFound = 0;
            //... foreach level
            if (m_levelInfos != null)
            {
                foreach (LevelInfo levelInfo in m_levelInfos)
                {
                    // An entry counts only if it is non-cinematic, its BTM is found and non-null,
                    // and its BTM id is in the search list. The tally is a number of matching
                    // entries, not of distinct ids. It returns true as soon as the tally equals
                    // the search list's count, so for ["x", "y"] it becomes true once the second
                    // found entry matches. An empty search list never matches, because the tally
                    // reaches at least 1 before it is compared.
                    if (false == levelInfo.Cinematic
                        && levelInfo.BTMFound && levelInfo.BTM != null
                        && _listOfBTMsearch.Contains(levelInfo.BTM.ID()))
                    {
                        // Found!
                        iSearchFound++;
                        //... all found in this world...
                        if (iSearchFound == _listOfBTMsearch.Count)
                            return (true);
                    }
                }//endforeach level info
            }//endif levels presents?!

            return (false);
        }//endof hasBTMdone()
        //----------------------------------------------------------
        public int getLevelDoneNumber()
        {
            // Counts non-cinematic entries marked Done.
            int result = 0;
            if (m_levelInfos != null)
            {
                foreach (LevelInfo levelInfo in m_levelInfos)
                {
                    if (levelInfo.Cinematic == false)
                    {
                        if (levelInfo.Done == true)
                        {
                            result += 1;
                        }
                    }
                }
            }
            return result;
        }//endof getLevelDoneNumber()
        //----------------------------------------------------------
        public void clearLevelInfo()
        {
            // Resets each entry's progress through clearInfo, but the entries stay in the list, so
            // navigation and lookups keep working.
            foreach (LevelInfo levelInfo in LevelInfos)
            {
                levelInfo.clearInfo();
            }
        }//endof clearLevelInfo()
        //----------------------------------------------------------
        public List<string> buildLevelFriendlyNamesList()
        {
            // A new list is built on each call, holding friendly names of non-cinematic entries in
            // load order; 20 is only its starting capacity.
            List<string> levelFriendlyNames = new List<string>(20);
            if (m_levelInfos != null)
            {
                foreach (LevelInfo levelInfo in m_levelInfos)
                {
                    if (levelInfo.Cinematic == false)
                    {
                        levelFriendlyNames.Add(levelInfo.FriendlyName);
                    }
                }
            }
            return(levelFriendlyNames);
        }//endof buildLevelFriendlyNamesList()
        //----------------------------------------------------------
    }//endof class LevelGroup
}
