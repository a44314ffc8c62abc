/*
 * Builds and drives one Level as a flixel game state. The constructors only record the mode, the
 * edit flag and what to load. create() builds the Level in play or edit mode, then either starts a
 * sequence or loads a named level. Each frame, update() skips the base state update while the
 * level is paused, but the level itself is updated in both cases. destroy() tears down the base
 * state first and then the level.
 */
using System;
using org.flixel;
using Microsoft.Xna.Framework;

namespace BELLERO.BTM
{
    public class PlayState : FlxState
    {
        #region Properties

        /** Level */
        protected Level m_level;
        public Level Level
        {
            get { return m_level; }
        }

        private bool m_bPlay;
        private bool m_bAllowEdit;
        private string m_sequence = "";
        private string m_levelName = "";
        private BELLERO.Managers.BTM.LevelGroup m_levelGroup = null;
        /// <summary>
        /// Only _construct sets this to true. The parameterless and sequence constructors leave it
        /// false, so create() never calls loadLevel for them.
        /// </summary>
        private bool m_bLoadAtCreation;

        #endregion // Properties

        /** Constructor */
        public PlayState()
        {
        }

        public PlayState(bool _bPlayOnStart, bool _bAllowEdit, string _sequence)
        {
            m_bPlay = _bPlayOnStart;
            m_bAllowEdit = _bAllowEdit;
            m_sequence = _sequence;
            m_levelName = "";
            m_levelGroup = null;
        }

        /// <summary>
        /// A null or empty group id leaves the group null. Otherwise the group is looked up by id
        /// in the level database before the shared setup runs.
        /// </summary>
        public PlayState(bool _bPlayOnStart, bool _bAllowEdit, string _levelName, string _levelGroupId)
        {
            Managers.BTM.LevelGroup levelGroup = null;

            if(_levelGroupId != null && _levelGroupId.Length > 0)
            {
                levelGroup = Managers.BTM.LevelDataBase.Instance.getLevelGroup(_levelGroupId);
            }
            _construct(_bPlayOnStart, _bAllowEdit, _levelName, levelGroup);
        }

        public PlayState(bool _bPlayOnStart, bool _bAllowEdit, string _levelName, Managers.BTM.LevelGroup _levelGroup)
        {
            _construct(_bPlayOnStart, _bAllowEdit, _levelName, _levelGroup);
        }

        protected void _construct(bool _bPlayOnStart, bool _bAllowEdit, string _levelName, Managers.BTM.LevelGroup _levelGroup)
        {
            m_bPlay = _bPlayOnStart;
            m_bAllowEdit = _bAllowEdit;
            m_sequence = "";
            m_levelName = _levelName;
            m_levelGroup = _levelGroup;
            m_bLoadAtCreation = true;
        }
        public override void create()
        {
            FlxG.BELLEROUseNearTextureFiltering = false;
            GC.Collect();

            // Only play mode applies the edit flag and can start a sequence. Edit mode builds the
            // Level and goes straight to the optional named-level load.
            if (m_bPlay)
            {
                m_level = new Level(this, BELLERO.Level.eLevelMode.eLevelMode_Play );
                m_level.allowEdit(m_bAllowEdit);

                if (m_sequence != null && m_sequence.Length > 0)
                {
                    m_level.launchFirstLevelInSequence(m_sequence);
                    // Clearing the flag after starting a sequence makes sure the named-level load
                    // below is skipped.
                    m_bLoadAtCreation = false;
                }
            }
            else
            {
                m_level = new Level(this, BELLERO.Level.eLevelMode.eLevelMode_Edit);
            }

            if (m_bLoadAtCreation)
            {
                // An empty level name skips loading, which leaves the Level built but with nothing
                // loaded.
                if(m_levelName.Length > 0)
                    m_level.loadLevel(m_levelName, m_levelGroup);
            }
        }

        /** Called when the state is destroyed */
        public override void destroy()
        {
            base.destroy();
            // m_level is only assigned in create(), so this expects create() to have run first.
            m_level.destroy();
        }

        /** Called once per frame */
        public override void update()
        {
            // While paused, the base state update is skipped and alwaysUpdate is called instead.
            // m_level.update() then runs on every frame either way.
            if (!m_level.Pause)
            {
                base.update();
            }
            else
            {
                m_level.alwaysUpdate();
            }
            m_level.update();
        }
    }
}
