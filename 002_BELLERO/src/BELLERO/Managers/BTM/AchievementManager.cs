/*
 * Tracks the game's achievements and a few per-level counters, and reports unlocks to the GameAPI
 * obtained from API.GameAPIManager. buildAchievements must run first: it fills the achievement
 * table from the API's saved state, resets the counters and decides whether the all-main-levels
 * check is still needed. During play, other code adds to counters and queues achievement IDs. At
 * the end of a level, gatherAchievementDeferred unlocks the queued IDs, checks level-specific
 * conditions and then clears the queue and counters. Each unlock sets a flag, so the next update()
 * also calls UpdateFrame on the API once.
 */
using BELLERO.Stats;
using BELLERO.API;
using System.Collections.Generic;
using System;
using BELLERO.BTM;
using precompiler;

namespace BELLERO.Managers.BTM
{
    class AchievementManager
    {
        /// <summary>
        /// Lazily created single instance, returned by Instance().
        /// </summary>
        private static AchievementManager m_Instance;

        /// <summary>
        /// Achievements keyed by ID. This stays null until buildAchievements runs.
        /// </summary>
        private Dictionary<string, Achievement> m_achievements;
        /// <summary>
        /// Named integer counters that are reset per level. Only the keys created in _initRasters
        /// are ever accepted.
        /// </summary>
        private Dictionary<string, int> m_rasters;

        private GameAPI m_api;
        /// <summary>
        /// Set by unlockAchievement and cleared by update after one UpdateFrame call.
        /// </summary>
        private bool m_bNeedUpdateAPI;

        /// <summary>
        /// Friendly names of main-adventure levels not yet finished in this session, built on first
        /// use.
        /// </summary>
        private List<string> m_the80sLevelList;
        /// <summary>
        /// True only while ACH_80s was not already achieved when the table was built, and until it
        /// unlocks.
        /// </summary>
        private bool m_bCheck80sAch;
        /// <summary>
        /// Queued achievement IDs, each stored at most once, that are applied by
        /// gatherAchievementDeferred.
        /// </summary>
        private List<string> m_deferredAchievements = new List<string>(20);

        public static AchievementManager Instance()
        {
            if (m_Instance == null)
            {
                m_Instance = new AchievementManager();
            }
            return m_Instance;
        }

        private AchievementManager()
        {
            m_api = API.GameAPIManager.GameAPI();
        }

        public void update()
        {
            // AlwaysUpdateFrame runs on every call, while UpdateFrame runs only on the first
            // update after one or more unlocks.
            m_api.AlwaysUpdateFrame();

            if (m_bNeedUpdateAPI)
            {
                m_api.UpdateFrame();
                m_bNeedUpdateAPI = false;
            }
        }

        public void render()
        {
            m_api.RenderFrame();
        }

        public bool isAchievementUnlocked(string _ID)
        {
            // Unknown IDs report false. The Validated flag reflects the API state read at build
            // time, because unlockAchievement does not change it.
            return m_achievements.ContainsKey(_ID) && m_achievements[_ID].Validated();
        }

        public void unlockAchievement(string _ID)
        {
            // Unknown IDs and achievements already validated at build time are ignored. Until the
            // table is rebuilt, a repeat call for the same ID calls SetAchievement again.
            if (m_achievements != null && m_achievements.ContainsKey(_ID))
            {
                var ach = m_achievements[_ID];
                if (!ach.Validated())
                {
                    m_api.SetAchievement(_ID);
                    m_bNeedUpdateAPI = true;
                }
            }
        }

        public void buildAchievements()
        {
            _buildBTMAchievements();
        }

        protected void _buildBTMAchievements()
        {
            var achievementsDef = new List<Achievement>(20);
            m_achievements = new Dictionary<string, Achievement>(20);
            achievementsDef.Add(new Achievement("ACH_TETROBOT_1_0", false, false));
            achievementsDef.Add(new Achievement("ACH_TETROBOT_1_1", false, false));
            achievementsDef.Add(new Achievement("ACH_TETROBOT_1_2", false, false));
            achievementsDef.Add(new Achievement("ACH_TETROBOT_SAVES_DAY", false, false));
            achievementsDef.Add(new Achievement("ACH_FIRST_BTM", false, false));
            achievementsDef.Add(new Achievement("ACH_10_BTM", false, false));
            achievementsDef.Add(new Achievement("ACH_20_BTM", false, false));
            achievementsDef.Add(new Achievement("ACH_40_BTM", false, false));
            achievementsDef.Add(new Achievement("ACH_GREEN_STAR", false, false));
            achievementsDef.Add(new Achievement("ACH_10_STARS", false, false));
            achievementsDef.Add(new Achievement("ACH_20_STARS", false, false));
            achievementsDef.Add(new Achievement("ACH_40_STARS", false, false));
            achievementsDef.Add(new Achievement("ACH_FIREWORK", false, false));
            achievementsDef.Add(new Achievement("ACH_SANDMAN", false, false));
            achievementsDef.Add(new Achievement("ACH_COLLATERAL_DAMAGE", false, false));
            achievementsDef.Add(new Achievement("ACH_CREDITS", false, false));
            achievementsDef.Add(new Achievement("ACH_TETRIS", false, false));
            achievementsDef.Add(new Achievement("ACH_NANORESET", false, false));
            achievementsDef.Add(new Achievement("ACH_10_BONUS", false, false));
            achievementsDef.Add(new Achievement("ACH_20_BONUS", false, false));
            achievementsDef.Add(new Achievement("ACH_KISS_A_SLIME", false, false));
            achievementsDef.Add(new Achievement("ACH_SQUASH_SLIME", false, false));
            achievementsDef.Add(new Achievement("ACH_AAAAAA", false, false));
            achievementsDef.Add(new Achievement("ACH_B_T_M", false, false));
            achievementsDef.Add(new Achievement("ACH_FRENCH_TOUCH", false, false));
            achievementsDef.Add(new Achievement("ACH_IJLOSTZ", false, false));
            achievementsDef.Add(new Achievement("ACH_FINISH_GAME", false, false));
            achievementsDef.Add(new Achievement("ACH_80s", false, false));


            // Each definition is marked validated if the API already reports it achieved. It is
            // then stored under its ID, so a repeated ID would keep the last definition.
            foreach (Achievement ach in achievementsDef)
            {
                if (m_api.IsAchievementAchevied(ach.ID()))
                {
                    ach.Validated(true);
                }
                m_achievements[ach.ID()] = ach;
            }

            m_rasters = new Dictionary<string, int>(10);
            _initRasters();

            // The 80s tracking is only armed when the achievement is still locked, so an unlocked
            // player never builds the level list.
            if (!isAchievementUnlocked("ACH_80s"))
            {
                m_bCheck80sAch = true;
            }
        }

        protected void _check80sAch(LevelInfo lvlInfo)
        {
            if (m_bCheck80sAch)
            {
                // The list is built once from the main adventure group and then shrinks as levels
                // are finished. It lives only in this instance, so progress starts over after a
                // restart.
                if (m_the80sLevelList == null)
                {
                    var lvlGroup = LevelDataBase.Instance.getLevelGroup(MACRO.MAIN_AVENTURE_NAME);
                    m_the80sLevelList = lvlGroup.buildLevelFriendlyNamesList();
                }
                // A level already removed is not counted twice. For example, with three names
                // left, finishing two distinct ones leaves one, and the third unlocks ACH_80s and
                // disables further checks.
                if (m_the80sLevelList.Contains(lvlInfo.FriendlyName))
                {
                    m_the80sLevelList.Remove(lvlInfo.FriendlyName);
                    if (m_the80sLevelList.Count == 0)
                    {
                        unlockAchievement("ACH_80s");
                        m_bCheck80sAch = false;
                    }
                }
            }
        }

        protected void _initRasters()
        {
            m_rasters["RAS_BURNED_BLOCKS"] = 0;
            m_rasters["RAS_SLIME_DIED"] = 0;
            m_rasters["RAS_LINES"] = 0;
        }

        /// <summary>
        /// Unknown counter IDs are ignored rather than added, so only the three keys from
        /// _initRasters can grow.
        /// </summary>
        public void incrementRaster(string _ID, int _value)
        {
            if (m_rasters.ContainsKey(_ID))
            {
                m_rasters[_ID] += _value;
            }
        }

        public int getRasterValue(string _ID)
        {
            if (m_rasters.ContainsKey(_ID))
            {
                return m_rasters[_ID];
            }
            return 0;
        }

        /// <summary>
        /// Duplicates are dropped, so queuing the same ID twice in one level unlocks it once.
        /// </summary>
        public void unlockAchievementDeferred(string _ID)
        {
            if (!m_deferredAchievements.Contains(_ID))
            {
                m_deferredAchievements.Add(_ID);
            }
        }

        /// <summary>
        /// Zeroes all counters and empties the queue, which gives the next level a fresh start.
        /// </summary>
        public void resetAchievementDeferred()
        {
            _initRasters();
            m_deferredAchievements.Clear();
        }

        /// <summary>
        /// Finishes a level: queued IDs are applied first, then the mode-specific checks read
        /// counters that are still holding this level's values. The final reset runs even when
        /// _levelOrNil is null.
        /// </summary>
        public void gatherAchievementDeferred(Level _levelOrNil)
        {
            foreach (var ach in m_deferredAchievements)
            {
                unlockAchievement(ach);
            }

            if (_levelOrNil != null)
            {
                if (GameVars.GameMode() == BELLERO.BTM.GameMode.GameMode_Bonus)
                {
                    var lvlInfo = LevelDataBase.Instance.getLevelInfo(_levelOrNil);
                    if (lvlInfo != null)
                    {
                        if (lvlInfo.FriendlyName == "THE INVADER")
                        {
                            // ACH_FIREWORK requires that RAS_BURNED_BLOCKS was never increased
                            // during this level.
                            int sum = m_rasters["RAS_BURNED_BLOCKS"];
                            if (sum == 0)
                            {
                                unlockAchievement("ACH_FIREWORK");
                            }
                        }
                        else if (lvlInfo.FriendlyName == "AN ICE GLITCH")
                        {
                            int amount = _levelOrNil.MainPlayerBehaviour.getCollectableAmount(Actor.eActorMaterial.eActorMaterial_Sand);
                            // The player needs at least four sand collectables, so an amount of 4
                            // or 5 unlocks ACH_SANDMAN and 3 does not.
                            if (amount >= 4)
                            {
                                unlockAchievement("ACH_SANDMAN");
                            }
                        }
                    }

                    LevelGroup group = _levelOrNil.Group;
                    if (group != null)
                    {
                        int done = group.getLevelDoneNumber();
                        // The counts must be exact: 10 finished bonus levels unlock ACH_10_BONUS,
                        // 20 unlock ACH_20_BONUS, and a count such as 11 unlocks neither.
                        if (done == 10)
                        {
                            unlockAchievement("ACH_10_BONUS");
                        }
                        else if (done == 20)
                        {
                            unlockAchievement("ACH_20_BONUS");
                        }
                    }
                }
                else if (GameVars.GameMode() == BELLERO.BTM.GameMode.GameMode_Main)
                {
                    var lvlInfo = LevelDataBase.Instance.getLevelInfo(_levelOrNil);
                    if (lvlInfo != null)
                    {
                        _check80sAch(lvlInfo);

                        if (lvlInfo.FriendlyName == "COLLATERAL DAMAGE")
                        {
                            // ACH_COLLATERAL_DAMAGE needs RAS_SLIME_DIED to stay at zero for the
                            // whole level.
                            int sum = m_rasters["RAS_SLIME_DIED"];
                            if (sum == 0)
                            {
                                unlockAchievement("ACH_COLLATERAL_DAMAGE");
                            }
                        }
                        else if (lvlInfo.FriendlyName == "THE LOCK")
                        {
                            unlockAchievement("ACH_FINISH_GAME");
                        }
                    }
                }
            }

            resetAchievementDeferred();
        }
    }
}
