/*
 * Keeps, as a lazily created single instance, the BTM descriptions and level groups read from two
 * XML content assets. It answers lookups of groups, levels and neighbouring levels. load reads
 * both assets once, and reloadLevelUniverse re-reads only the groups. Unlock, opened and done
 * state lives on LevelInfo objects. The cheats, the mark methods and neighbour lookups asked to
 * unlock change them in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using org.flixel;
using System.Xml.Linq;

namespace BELLERO.Managers.BTM
{
	public class LevelDataBase
	{
		protected bool								m_bLoaded = false;
		protected static LevelDataBase				m_Instance = null;            
		/// <summary>
		/// Created on first access; its constructor builds the default BTM visuals, and the data
		/// stays empty until load is called.
		/// </summary>
		public static LevelDataBase Instance
		{			
			get
			{
				if(m_Instance == null)
				{
					m_Instance = new LevelDataBase();
				}
				return m_Instance;
			}
		}

		private Dictionary<string, BTMInfo>			m_BTMs = new Dictionary<string, BTMInfo>(50);
		/// <summary>
		/// Throws KeyNotFoundException for an unknown id, as the dictionary indexer does.
		/// </summary>
		public BTMInfo getBTM(string _id)
		{
			return m_BTMs[_id];
		}

		private List<LevelGroup>					m_levelGroups = new List<LevelGroup>(5);
		public List<LevelGroup> LevelsGroups
		{
			get
			{
				return m_levelGroups;
			}
		}
		
		/// <summary>
		/// Linear scan by Id; the first match wins, null when none matches.
		/// </summary>
		public LevelGroup getLevelGroup(string _id)
		{
			LevelGroup l_result = null;
			for(int i = 0; i < m_levelGroups.Count; i++)
			{
				LevelGroup l_group = m_levelGroups[i];
				if(l_group.Id == _id)
				{
					l_result = l_group;
					break;
				}
			}
			return l_result;
		}

		/// <summary>
		/// Unknown group ids are ignored.
		/// </summary>
		public void cheatUnlockAllLevel(string _groupId)
		{
			LevelGroup l_group = getLevelGroup(_groupId);
			if(l_group != null)
			{
				foreach(LevelInfo li in l_group.LevelInfos)
				{
					li.Unlocked = true;
				}
			}
		}

		/// <summary>
		/// Like cheatUnlockAllLevel, and also marks each level's BTM as found.
		/// </summary>
		public void cheatUnlockAllBtm(string _groupIp)
		{
			LevelGroup l_group = getLevelGroup(_groupIp);
			if(l_group != null)
			{
				foreach(LevelInfo li in l_group.LevelInfos)
				{
					li.Unlocked = true;
					li.BTMFound = true;
				}
			}
		}

		/// <summary>
		/// Delegates to the group; no effect when the group id is unknown.
		/// </summary>
		public void updateLevelStats(string _group, string _levelName, bool _bBTMfound, int _numCollectableLeft, bool _bOpened, bool _bDone)
		{
			LevelGroup l_group = getLevelGroup(_group);
			if(l_group != null)
			{
				l_group.updateLevelInfo(_levelName, _bBTMfound, _numCollectableLeft, _bOpened, _bDone);
			}
		}

		public LevelInfo getLevelInfo(Level _level)
		{
			LevelInfo li = null;
			LevelGroup l_group = _level.Group;
			if(l_group != null)
			{
				li = l_group.getLevelInfoOrNil(_level);
			}
			return li;
		}

		/// <summary>
		/// Matches on TargetLevelFile; -1 when either argument is null or no level matches.
		/// </summary>
		public int getLevelIndexInGroup(LevelGroup _lvlGroup, LevelInfo _lvlInfo)
		{
			if(_lvlGroup != null && _lvlInfo !=null)
			{
				LevelInfo li = null;
				for(int i=0; i<_lvlGroup.LevelInfos.Count; ++i)
				{
					li = _lvlGroup.LevelInfos[i];
					if(li != null && li.TargetLevelFile == _lvlInfo.TargetLevelFile)
					{
						return i;
					}
				}
			}
			return -1;
		}

		public LevelInfo getLevelInfo(string _levelId, string _groupId)
		{
			LevelGroup l_group = getLevelGroup(_groupId);
			return getLevelInfo(_levelId, l_group);
		}

		public LevelInfo getLevelInfo(string _levelId, LevelGroup _group)
		{
			LevelInfo li = null;
			if(_group != null)
			{
				li = _group.getLevelInfoOrNil(_levelId);
			}
			return li;
		}

		public LevelInfo getPreviousLevelInfoOrNil(string _levelId, LevelGroup _group)
		{
			return getPreviousNextLevelInfoOrNil(_levelId, _group, false);
		}

		public LevelInfo getNextLevelInfoOrNil(string _levelId, LevelGroup _group)
		{
			return getPreviousNextLevelInfoOrNil(_levelId, _group, true);
		}

		/// <summary>
		/// Passes false for unlocking, so looking up a neighbour leaves its state unchanged.
		/// </summary>
		protected LevelInfo getPreviousNextLevelInfoOrNil(string _levelId, LevelGroup _group, bool _bNext)
		{
			LevelInfo l_levelInfo = null;
			if(_group != null)
			{
				string l_levelFile = _getPreviousNextLevelName(_levelId, _group, false, _bNext);
				if(l_levelFile != null)
				{
					l_levelInfo = getLevelInfo(l_levelFile, _group);
				}
			}
			return l_levelInfo;
		}

		/// <summary>
		/// With the flag set, the found next level is marked unlocked as a side effect.
		/// </summary>
		public string getNextLevelName(Level _refLevel, bool _bUnlockNextLevelIfNotAlready)
		{
			return _getPreviousNextLevelName(_refLevel, _bUnlockNextLevelIfNotAlready, true);
		}

		/// <summary>
		/// Only changes a level of the group with id Tracks whose friendly name matches and whose
		/// TrackPlayer is set.
		/// </summary>
		public void markTracksAsUnlocked(string _trackId)
		{
			LevelGroup l_group = getLevelGroup("Tracks");
			if(l_group != null)
			{
				LevelInfo l_track = l_group.getLevelInfoWithFriendlyOrNil(_trackId);
				if(l_track != null && l_track.TrackPlayer)
				{
					l_track.Unlocked = true;
				}
			}
		}

		public void markLevelAsDone(Level _refLevel)
		{
			LevelGroup l_group = _refLevel.Group;
			if(l_group != null)
			{
				LevelInfo l_levelInfo = l_group.getLevelInfoOrNil(_refLevel);
				if(l_levelInfo != null)
				{
					l_levelInfo.Done = true;
				}
			}
		}

		/// <summary>
		/// Opening a level also unlocks it.
		/// </summary>
		public void markLevelAsOpened(Level _refLevel)
		{
			LevelGroup l_group = _refLevel.Group;
			if(l_group != null)
			{
				LevelInfo l_levelInfo = l_group.getLevelInfoOrNil(_refLevel);
				if(l_levelInfo != null)
				{
					l_levelInfo.Opened = true;
					l_levelInfo.Unlocked = true;
				}
			}
		}

		public string getPreviousLevelName(Level _refLevel, bool _bUnlockNextLevelIfNotAlready)
		{
			return _getPreviousNextLevelName(_refLevel, _bUnlockNextLevelIfNotAlready, false);
		}

		/// <summary>
		/// Asks the group for the next or previous level, chosen by _bNext, and returns its
		/// TargetLevelFile, or null when the group or the neighbour is missing.
		/// </summary>
		protected string _getPreviousNextLevelName(string _levelId, LevelGroup _group, bool _bUnlockNextLevelIfNotAlready, bool _bNext)
		{
			LevelGroup l_group = _group;
			if(l_group != null)
			{
				LevelInfo l_levelInfo = l_group.getNextLevelInfoOrNil(_levelId, _bNext);
				if(l_levelInfo != null)
				{                    
					if(_bUnlockNextLevelIfNotAlready)
					{
						l_levelInfo.Unlocked = true;
					}                    
					return l_levelInfo.TargetLevelFile;
				}
			}			
			return null;
		}

		protected string _getPreviousNextLevelName(Level _refLevel, bool _bUnlockNextLevelIfNotAlready, bool _bNext)
		{
			return _getPreviousNextLevelName(_refLevel.Name, _refLevel.Group, _bUnlockNextLevelIfNotAlready, _bNext);
		}

		protected LevelDataBase()
		{					
			BTMInfo.CreateDefaultVisuals();										
		}

		/// <summary>
		/// Returns the group's next level name, or null for an unknown group.
		/// </summary>
		private string getNextLevelInLevelGroup(string _levelGroup, string _levelName)
		{		
			LevelGroup l_group = getLevelGroup(_levelGroup);
			if(l_group != null)
			{
				return l_group.getNextLevelOrNil(_levelName, true);
			}
			return null;
		}

		/// <summary>
		/// BTMs load before groups; the flag turns later calls into no-ops, so groups are re-read
		/// through reloadLevelUniverse.
		/// </summary>
		public void load()
		{
			if(!m_bLoaded)
			{
				_loadBTMs();
				_loadLevelGroups();				
				m_bLoaded = true;
			}
		}

		/// <summary>
		/// Reads each BTM element under the first BTMs element. id, paletteId, animId and descTxtId
		/// must be present, or .Value throws; tmId may be absent and becomes null. A repeated id
		/// overwrites the earlier entry, and First throws when no BTMs element exists.
		/// </summary>
		protected void _loadBTMs()
		{			
			XDocument l_BTMs = FlxG.Content.Load<XDocument>("bellero/metainfos/BTMs");
			if(l_BTMs != null)
			{
				XElement root = l_BTMs.Descendants("BTMs").First();
				foreach(XElement BTMElem in root.Descendants("BTM"))
				{
					string BTMId = BTMElem.Attribute("id").Value;
					XAttribute l_tmIdAtt = BTMElem.Attribute("tmId");
					string l_tmId =  (l_tmIdAtt != null) ? l_tmIdAtt.Value : null;
					m_BTMs[BTMId] = new BTMInfo(BTMId, l_tmId, BTMElem.Attribute("paletteId").Value, BTMElem.Attribute("animId").Value, BTMElem.Attribute("descTxtId").Value);
				}
			}
		}

		/// <summary>
		/// Drops and re-reads all groups, leaving BTMs and the load flag as they are; LevelGroup
		/// objects held elsewhere are no longer in the list.
		/// </summary>
		public void reloadLevelUniverse()
		{
			m_levelGroups.Clear();
			_loadLevelGroups();
		}

		/// <summary>
		/// Empties each group's level infos but keeps the groups themselves in the list.
		/// </summary>
		public void clearLevelGroups()
		{
			foreach(LevelGroup l_group in m_levelGroups)
			{
				l_group.clearLevelInfo();
			}
		}
		
		/// <summary>
		/// Groups are appended in document order, each with an optional flag attribute, and each
		/// group parses its own node.
		/// </summary>
		protected void _loadLevelGroups()
		{
			XDocument l_levelUniverse = FlxG.Content.Load<XDocument>("bellero/metainfos/LevelUniverse");
			if(l_levelUniverse != null)
			{
				XElement root = l_levelUniverse.Descendants("LevelUniverse").First();
				foreach(XElement levelGroupElem in root.Descendants("LevelGroup"))
				{
					string levelGroupId = levelGroupElem.Attribute("id").Value;
					XAttribute l_flagAtt = levelGroupElem.Attribute("flag");
					LevelGroup lvlGrp = new LevelGroup(levelGroupId, (l_flagAtt != null) ? l_flagAtt.Value : null);
					lvlGrp.loadFromNode(levelGroupElem);
					m_levelGroups.Add(lvlGrp);
				}
			}
		}
	}
}
