/*
 * Tracks which of four save slots is active, the user name and directory name for each slot, and
 * per-slot completion percentages shown to the player. The slot and user tables are exchanged with
 * SaveManager as one line of text through getLastSessionInfos and setLastSessionInfos. Switching
 * slots chains work across SaveManager's worker threads: the current slot is saved, the slot id
 * changes, session info is written, the new slot is loaded, and only then does the caller's
 * callback run. Completion for the active slot comes from the live level database; the other slots
 * are read from their save files as XML.
 */
using System;
using System.Linq;


namespace BELLERO.Managers
{
    class LoginManager
    {
        private static LoginManager m_Instance = null;

        protected static string _DefaultUserName = "Anonymous Sailor";
        /// <summary>
        /// Static tables indexed by slot id 0 to 3. The slot names double as directory names for
        /// SaveManager, and both tables can be replaced by values parsed from session data.
        /// </summary>
        protected static string[] m_slotsNames = { "Slot01", "Slot02", "Slot03", "Slot04" };
        protected static string[] m_usersNames = { _DefaultUserName, _DefaultUserName, _DefaultUserName, _DefaultUserName };

        /// <summary>
        /// Active slot index. m_slotIdNext holds the requested slot while the outgoing slot is
        /// being saved.
        /// </summary>
        protected int m_slotId = 0;
        protected int m_slotIdNext = 0;
        private EventHandler<EventArgs> m_changeSlotDone = null;

        /// <summary>
        /// Per-slot completion percentages, indexed by slot id. The compute methods fill them and
        /// the getters read them.
        /// </summary>
        private float[] m_mainCompletion = new[]{0f, 0f, 0f, 0f};
        private float[] m_bonusCompletion = new[] {0f,0f,0f,0f};
        private float[] m_soundCompletion = new[] {0f,0f,0f,0f};        
        /// <summary>
        /// Per-slot display text such as 23%|50%|10%.
        /// </summary>
        private string[] m_completionString = new[] {"","","",""};


        //
        //0 is Slot01
        public int currentSlotId()
        {
            return m_slotId;
        }

        public string currentSlotName()
        {
            return m_slotsNames[m_slotId];
        }
        
        /// <summary>
        /// Linear search by name; an unknown name selects slot 0. For example, Slot03 with the
        /// default names gives 2.
        /// </summary>
        public void currentSlotName(string name)
        {
            m_slotId = 0;
            int i = 0;
            for (i = 0; i < m_slotsNames.Length; i++)
            {
                if (m_slotsNames[i] == name)
                {
                    m_slotId = i;
                    break;
                }
            };
        }

        public string getSlotName(int slotId)
        {
            // Out-of-range ids, including -1, give the first slot's name.
            if (slotId > -1 && slotId < m_slotsNames.Length)
                return m_slotsNames[slotId];
            else
                return m_slotsNames[0];
        }

        public string DefaultUserName()
        {
            return _DefaultUserName;
        }

        public string currentUserName()
        {
            return m_usersNames[m_slotId];
        }

        public void currentUserName(string userName)
        {
        }

        public static LoginManager Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = new LoginManager();
                }
                return m_Instance;
            }
        }

        protected LoginManager()
        {
        }

        public bool isDefaultUserName()
        {
            // True while the current slot still has the placeholder name.
            return (LoginManager._DefaultUserName == this.currentUserName());
        }

        public void setLastSessionInfos(string content)
        {
            content = content.Trim();
            // Ignored unless the trimmed text contains all three separators. Example:
            // 1$UserA@Slot01#UserB@Slot02 selects slot 1 and renames the first two entries,
            // leaving the other two unchanged.
            if (content.Length > 0 && content.Contains("#") && content.Contains("@") && content.Contains("$"))
            {
                string[] first;
                string[] second;
                string[] third;

                first = content.Split('$');
                if (first != null && first.Length > 1)
                {
                    // Convert.ToInt32 throws FormatException if the text before $ is not a number.
                    m_slotId = Convert.ToInt32(first[0]);
                    string sX = first[1];
                    second = sX.Split('#');
                    if (second != null && second.Length > 0)
                    {
                        for (int i = 0; i < second.Length; i++)
                        {
                            string sY = second[i];
                            third = sY.Split('@');
                            // Entries without @ are skipped and entries past the fourth are
                            // ignored, so malformed parts keep the previous names.
                            if (third != null && third.Length > 1)
                            {
                                if (i < m_slotsNames.Length)
                                {
                                    m_usersNames[i] = third[0];
                                    m_slotsNames[i] = third[1];
                                }
                            }
                        }
                    }
                }
            }
        }

        public string getLastSessionInfos()
        {
            string lastSessionMetadatas;
            
            // Produces slotId$ followed by user@slot pairs joined by #. With the defaults and slot
            // 0 this is 0$Anonymous Sailor@Slot01#Anonymous Sailor@Slot02#Anonymous
            // Sailor@Slot03#Anonymous Sailor@Slot04.
            lastSessionMetadatas = m_slotId + "$";

            for (int i = 0; i < m_usersNames.Length; i++)
            {
                lastSessionMetadatas += m_usersNames[i] + "@" + m_slotsNames[i];
                if (i<m_usersNames.Length - 1)
                {
                    lastSessionMetadatas += "#";
                }
            }

            return lastSessionMetadatas;
        }

        protected void _saveComplete(Object sender, object e)
        {
            // Runs on SaveManager's save thread after the outgoing slot is written. The id changes
            // only now so that the save lands in the old slot's directory. The threaded load with
            // saveSession true then records the new slot in LastSession before reading its save.
            m_slotId = m_slotIdNext;
            BTM.SaveManager.Instance.loadGameDataThreaded(_loadComplete, true);
        }

        protected void _loadComplete(Object sender, object e)
        {
            // Runs on the load thread, so the caller's done callback runs there too.
            m_changeSlotDone(this, null);
        }

        public void changeSlot(int _nextSlot, EventHandler<EventArgs> _done)
        {
            // Selecting the active slot calls done immediately on the caller's thread, with no
            // save or load.
            if (m_slotId != _nextSlot)
            {
                m_slotIdNext = _nextSlot;
                m_changeSlotDone = _done;
                BTM.SaveManager.Instance.saveGameDataThreaded(_saveComplete);
            }
            else
            {
                _done(this,null);
            }
        }
               
        /*
         * Update for each users slot names
         */
        public void computeCompletions()
        {
            // The active slot uses in-memory level data, which can hold progress not yet written.
            // Each of the other slots is read from its file, opening the storage container once
            // per slot.
            for (int i = 0; i < m_slotsNames.Length; i++)
            {
                //if we are the current user
                if (m_slotId == i)
                {
                    _computeCompletionFromCurrentLevelGroups(i);
                }
                //else reads from save states
                else
                {
                    _computeCompletionFromSaveFile(i);
                }
            }
        }

        /*
         * Update for current user slot name
         * This is the faster mode, refreshing current slot name only, when appropriate
         */
        public void computeCurrentCompletion()
        {
            _computeCompletionFromCurrentLevelGroups(m_slotId);
        }

        public void computeCurrentMainCompletion()
        {
            // Computes all three values for the current slot, the same as
            // computeCurrentCompletion.
            _computeCompletionFromCurrentLevelGroups(m_slotId);
        }

        public string getCompletionString(int slot)
        {
            // Expects slot 0 to 3; the string stays empty until a compute call fills it.
            return m_completionString[slot];
        }

        public float getCurrentSlotMainCompletionValue()
        {
            // These getters return the values from the last compute call for the active slot;
            // before any compute they are 0.
            return m_mainCompletion[m_slotId];
        }
        public float getCurrentSlotBonusCompletionValue()
        {
            return m_bonusCompletion[m_slotId];
        }
        public float getCurrentSlotTrackCompletionValue()
        {
            return m_soundCompletion[m_slotId];
        }

        /*
         * Factorize the way to compute from current LevelGroups
         * 
         * parameter can be current or specific user with _idSlot
         */
        private void _computeCompletionFromCurrentLevelGroups(int _idSlot)
        {
            float _mainVal = 0, _bonusVal = 0, _trackVal = 0;

            _mainVal = _mainCompletion();
            _bonusVal = _bonusCompletion();
            _trackVal = _tracksCompletion();

            m_mainCompletion[_idSlot] = _mainVal;
            m_bonusCompletion[_idSlot] = _bonusVal;
            m_soundCompletion[_idSlot] = _trackVal;

            // Casting to int truncates, so 23.9 shows as 23.
            m_completionString[_idSlot] = ((int)_mainVal).ToString() + "%|" + ((int)_bonusVal).ToString() + "%|" + ((int)_trackVal).ToString() + "%";
        }

        protected float _mainCompletion()
        {
            BTM.LevelGroup main = BTM.LevelDataBase.Instance.getLevelGroup(precompiler.MACRO.MAIN_AVENTURE_NAME);
            BTM.LevelInfo levelInfo = null;


            int nbDone, nbPar, nbBtm, nbConsidered;

            nbDone = nbPar = nbBtm = nbConsidered = 0;

            // A missing group leaves every count at 0.
            if (main != null)
            {
                for (int j = 0; j < main.LevelInfos.Count; j++)
                {
                    levelInfo = main.LevelInfos[j];
                    if (levelInfo != null)
                    {
                        if (levelInfo.Cinematic == false)
                        {
                            nbConsidered++;

                            if (levelInfo.Done == true)
                            {
                                nbDone++;
                            }

                            if (levelInfo.BTMFound == true)
                            {
                                nbBtm++;
                            }

                            if (levelInfo.ParDone == true)
                            {
                                nbPar++;
                            }
                        }
                    }
                }
            }

            // Averages three percentages over non-cinematic levels: the share with the BTM found,
            // the share with par met and the share done. Example: 10 levels with 1, 2 and 4 gives
            // (10 + 20 + 40) / 3, about 23.3.
            return ((  ((float)nbBtm  / (float)nbConsidered)*100f + 
                    ((float)nbPar  / (float)nbConsidered)*100f + 
                    ((float)nbDone / (float)nbConsidered)*100f))/3f;
        }

        protected float _bonusCompletion()
        {
            int nbDone, nbConsidered;

            nbDone = nbConsidered = 0;

            BTM.LevelInfo levelInfo = null;

            BTM.LevelGroup bonus = BTM.LevelDataBase.Instance.getLevelGroup(precompiler.MACRO.MAIN_BONUS_CHAPTER_NAME);
            
            if (bonus != null)
            {
                for (int j = 0; j < bonus.LevelInfos.Count; j++)
                {
                    levelInfo = bonus.LevelInfos[j];
                    if (levelInfo != null)
                    {
                        if (levelInfo.Cinematic == false)
                        {
                            nbConsidered++;

                            if (levelInfo.Done == true)
                            {
                                nbDone++;
                            }
                        }
                    }
                }
            }

            // Share of non-cinematic bonus levels marked done.
            return ((float)nbDone / (float)nbConsidered) * 100f;
        }

        protected float _tracksCompletion()
        {
            int nbDone, nbConsidered;

            nbDone = nbConsidered = 0;

            BTM.LevelInfo levelInfo = null;

            BTM.LevelGroup tracks = BTM.LevelDataBase.Instance.getLevelGroup("Tracks");

            if (tracks != null)
            {
                for (int j = 0; j < tracks.LevelInfos.Count(); j++)
                {
                    levelInfo = tracks.LevelInfos[j];
                    if (levelInfo != null)
                    {
                        if (levelInfo.Cinematic == false)
                        {
                            nbConsidered++;

                            // Counts unlocked non-cinematic tracks, not finished ones.
                            if (levelInfo.Unlocked == true)
                            {
                                nbDone++;
                            }
                        }
                    }
                }
            }

            return ((float)nbDone / (float)nbConsidered) * 100f;
        }

        private void _computeCompletionFromSaveFile(int _idSlot)
        {
            // Null when the slot has no file or storage is unavailable, which leaves all three
            // values at 0.
            string saveString = BTM.SaveManager.Instance.getSaveContent(_idSlot);

            float _mainVal = 0, _bonusVal = 0, _trackVal = 0;

            if (saveString != null)
            {
                System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Parse(saveString);

                if (doc != null)
                {
                    // Each LevelsGroup element is matched by its id attribute to one of three
                    // known groups. Other ids are ignored, and a group absent from the file keeps
                    // its value at 0.
                    var groups = doc.Descendants("LevelsGroup");

                    System.Xml.Linq.XAttribute idsGroup;
                    BTM.LevelGroup currentGroup = null;
                    BTM.LevelInfo levelInfo = null;
                    BTM.LevelDataBase ldb = BTM.LevelDataBase.Instance;

                    int nbDone, nbPar, nbBtm, nbConsidered;

                    System.Xml.Linq.XAttribute attrPar;
                    int iPar;

                    foreach (var g in groups)
                    {
                        nbDone = nbPar = nbBtm = nbConsidered = 0;

                        idsGroup = g.Attribute("id");
                        if (idsGroup != null)
                        {
                            if (idsGroup.Value == precompiler.MACRO.MAIN_AVENTURE_NAME)
                            {
                                currentGroup = ldb.getLevelGroup(precompiler.MACRO.MAIN_AVENTURE_NAME);
                                var levels = g.Descendants("Level");
                                foreach (var level in levels)
                                {
                                    // Level ids unknown to the live database are skipped, and
                                    // cinematic status comes from the database rather than the
                                    // file.
                                    levelInfo = currentGroup.getLevelInfoOrNil(level.Attribute("id").Value);
                                    if (levelInfo != null)
                                    {
                                        if (levelInfo.Cinematic == false)
                                        {
                                            if (level.Attribute("done").Value == "1")
                                            {
                                                nbDone++;
                                            }

                                            if (level.Attribute("btm").Value == "1")
                                            {
                                                nbBtm++;
                                            }

                                            attrPar = level.Attribute("par");

                                            if (attrPar != null && attrPar.Value.Length > 0)
                                            {
                                                iPar = Convert.ToInt32(attrPar.Value);
                                                // A level counts for par when its stored par value
                                                // reaches the level's ParToReachValue.
                                                if (iPar >= levelInfo.ParToReachValue)
                                                {
                                                    nbPar++;
                                                }
                                            }
                                        }
                                    }
                                }

                                // The denominator is the live group's level count from
                                // getLevelNumber(false), not the number of Level elements in the
                                // file; the average of three shares then follows _mainCompletion.
                                nbConsidered = currentGroup.getLevelNumber(false);
                                _mainVal = (((float)nbBtm )/ (float)nbConsidered) * 100f +
                                    (((float)nbPar ) / (float)nbConsidered) * 100f +
                                    (((float)nbDone ) / (float)nbConsidered) * 100f;
                                _mainVal /= 3f;
                            }
                            else if (idsGroup.Value == precompiler.MACRO.MAIN_BONUS_CHAPTER_NAME)
                            {
                                currentGroup = ldb.getLevelGroup(precompiler.MACRO.MAIN_BONUS_CHAPTER_NAME);
                                var bonus = g.Descendants("Level");
                                foreach (var item in bonus)
                                {
                                    levelInfo = currentGroup.getLevelInfoOrNil(item.Attribute("id").Value);
                                    if (levelInfo != null)
                                    {
                                        if (levelInfo.Cinematic == false)
                                        {
                                            if (item.Attribute("done").Value == "1")
                                            {
                                                nbDone++;
                                            }
                                        }
                                    }
                                }

                                // Bonus completion counts Level elements with done="1" against the
                                // live bonus group's level count.
                                nbConsidered = currentGroup.getLevelNumber(false);
                                _bonusVal = (((float)nbDone) / (float)nbConsidered) * 100f;
                            }
                            else if (idsGroup.Value == "Tracks")
                            {
                                currentGroup = BTM.LevelDataBase.Instance.getLevelGroup("Tracks");
                                var tracks = g.Descendants("Level");
                                foreach (var track in tracks)
                                {
                                    // Every Level element in the Tracks group counts without any
                                    // attribute being read, whereas _tracksCompletion checks the
                                    // Unlocked flag.
                                    nbDone++;
                                }

                                nbConsidered = currentGroup.getLevelNumber(false);
                                _trackVal = (((float)nbDone) / (float)nbConsidered) * 100f;
                            }
                        }
                    }                   
                }
            }

            // Written even when nothing was parsed, so a slot without a save shows 0%|0%|0%.
            m_mainCompletion[_idSlot] = _mainVal;
            m_bonusCompletion[_idSlot] = _bonusVal;
            m_soundCompletion[_idSlot] = _trackVal;
            m_completionString[_idSlot] = ((int)_mainVal).ToString() + "%|" + ((int)_bonusVal).ToString() + "%|" + ((int)_trackVal).ToString() + "%";
        }
    }
}
