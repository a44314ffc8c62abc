/*
 * Holds a single level's content under its id, in one instance created on the first call to
 * Instance.
 */
using System;
namespace BELLERO
{	
	/// <summary>
	/// Singleton
	/// </summary>
	internal class LevelCache
	{
        private static LevelCache m_Instance;

        public static LevelCache Instance()
        {
            if (m_Instance == null)
            {
                m_Instance = new LevelCache();
            }
            return m_Instance;
        }

        private string m_levelId = "";
        private string m_levelContent = "";

        public bool isLevelCached(String _id)
        {
            return _id == m_levelId;
        }

        public String getLevelDataCached()
        {
            return m_levelContent;    
        }

        public void cacheLevelData(String _id, String _levelContent)
        {
            // Caching an id that is already stored keeps the old content; any other id replaces
            // the one stored entry, so only the latest level is kept.
            if (!isLevelCached(_id))
            {
                m_levelId = _id;
                m_levelContent = _levelContent;
            }
        }
	}
}
