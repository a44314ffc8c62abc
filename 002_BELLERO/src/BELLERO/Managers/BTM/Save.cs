/*
 * Converts game progress to and from an XML save document. createFromData parses a string and
 * writes its values into the global game variables, the rendering settings, the music volume and
 * the level database. createFromLevelDataBase builds a new document from those same sources, and
 * getSaveContent returns the current document as text. After loading, the player flags are raised
 * to the minimum that the number of finished Main levels implies.
 */
using System;
using System.Collections.Generic;

using System.Xml.Linq;

using org.flixel;

namespace BELLERO.Managers.BTM
{
    using BTM = BELLERO.BTM;
    using GameVars = BELLERO.BTM.GameVars;

	public class Save
	{
        /// <summary>
        /// Each create method replaces this document completely, so getSaveContent returns the
        /// result of whichever ran last.
        /// </summary>
        private XDocument m_saveDoc;

		public Save()
		{
            // Before any create method runs, getSaveContent returns this empty document with a
            // Save root and empty Player and LevelsGroups elements.
            m_saveDoc = new XDocument(new[] {
			    new XElement("Save",
                    new XElement("Player"),
                    new XElement("LevelsGroups")
			    )
		    });
		}

        public void createFromData( string _data )
        {
            // A null or empty string leaves both the document and the game state unchanged.
            // XDocument.Parse throws on malformed XML before anything is applied.
            if( _data != null && _data.Length > 0 )
            {
                m_saveDoc = XDocument.Parse(_data);
                _applySaveToGame();
            }
        }

        protected void _applySaveToGame()
        {
            // The level data is reloaded before any saved level stats are written into it.
            LevelDataBase.Instance.reloadLevelUniverse();

            // In this method, a missing attribute leaves the current game value unchanged, and
            // Convert throws on text that is not a number.
            XAttribute attrib = m_saveDoc.Root.Attribute("saveVersion");
            if( attrib != null )
            {
                // The version is read before the levels, because the par handling below depends on
                // it. If the attribute is missing, the earlier value of GameLoadSaveVersion stays.
                BTM.GameVars.GameLoadSaveVersion = Convert.ToInt32(attrib.Value);
            }

            attrib = m_saveDoc.Root.Attribute("saveCheated");
            if (attrib != null)
            {
                BTM.GameVars.CheatedSave = Convert.ToInt32(attrib.Value);
            }

            // Every ScreenSettings element is applied in document order, so a later one overrides
            // an earlier one. Both Convert.ToSingle here and ToString on saving use the current
            // culture, so a save reads back correctly only under a matching number format.
            foreach (XElement screenSettingTag in m_saveDoc.Descendants("ScreenSettings"))
            {
                attrib = screenSettingTag.Attribute("screensize");
                if (attrib != null)
                {
                    FlxG.RenderingScale = Convert.ToSingle(attrib.Value);
                }

                attrib = screenSettingTag.Attribute("saturation");
                if (attrib != null)
                {
                    FlxG.RenderingSaturation = Convert.ToSingle(attrib.Value);
                }

                attrib = screenSettingTag.Attribute("brightness");
                if (attrib != null)
                {
                    FlxG.RenderingBrightness = Convert.ToSingle(attrib.Value);
                }

                attrib = screenSettingTag.Attribute("contrast");
                if (attrib != null)
                {
                    FlxG.RenderingContrast = Convert.ToSingle(attrib.Value);
                }

                attrib = screenSettingTag.Attribute("rBalance");
                if (attrib != null)
                {
                    FlxG.RenderingRedBalance = Convert.ToSingle(attrib.Value);
                }

                attrib = screenSettingTag.Attribute("gBalance");
                if (attrib != null)
                {
                    FlxG.RenderingGreenBalance = Convert.ToSingle(attrib.Value);
                }

                attrib = screenSettingTag.Attribute("bBalance");
                if (attrib != null)
                {
                    FlxG.RenderingBlueBalance = Convert.ToSingle(attrib.Value);
                }

                attrib = screenSettingTag.Attribute("volume");
                if (attrib != null)
                {
                    // The volume goes through the clamping setter instead of being assigned
                    // directly.
                    MusicManager.Instance.setVolumeAutoClamped(Convert.ToSingle(attrib.Value));
                }
            }

            foreach( XElement playerTag in m_saveDoc.Descendants("Player") )
            {
                attrib = playerTag.Attribute("canDoPuzzle");
                if( attrib != null )
                {
                    BTM.GameVars.PlayerCanDoPuzzle = Convert.ToInt32(attrib.Value);
                }

                attrib = playerTag.Attribute("canDoLines");
                if ( attrib != null )
                {
                    BTM.GameVars.PlayerCanDoLines = Convert.ToInt32(attrib.Value);
                }

                attrib = playerTag.Attribute("drillLevel");
                if( attrib != null )
                {
                    BTM.GameVars.MaxDrillableMatId = Convert.ToInt32(attrib.Value);
                }
            }

            foreach (XElement levelsGroupsTag in m_saveDoc.Descendants("LevelsGroups"))
            {
                foreach (XElement levelsGroupTag in levelsGroupsTag.Descendants("LevelsGroup"))
                {
                    // A group id, and a level's id, par and btm attributes, are required; when one
                    // is missing, reading .Value throws.
                    string levelsGroupID = levelsGroupTag.Attribute("id").Value;
                    foreach(XElement levelTag in levelsGroupTag.Descendants("Level") )
                    {
                        attrib = levelTag.Attribute("opened");
                        // A missing opened or done attribute counts as true. Any value other than
                        // "0" also counts as true.
                        bool bLevelOpened = attrib != null ? attrib.Value != "0" : true;
                        attrib = levelTag.Attribute("done");
                        bool bLevelDone = attrib != null ? attrib.Value != "0" : true;
                        int parBestValue = Convert.ToInt32(levelTag.Attribute("par").Value);
                        // Par values from saves older than version 2 are ignored. For example,
                        // version 1 with par 12 stores 0.
                        if( BTM.GameVars.GameLoadSaveVersion < 2 )
                        {
                            parBestValue = 0;
                        }
                        LevelDataBase.Instance.updateLevelStats(levelsGroupID, levelTag.Attribute("id").Value, 
                            levelTag.Attribute("btm").Value != "0", parBestValue,
                            bLevelOpened, bLevelDone);
                    }
                }
            }

            // This runs after all levels are applied, so it counts the finished levels just
            // loaded.
            _PatchSaveFromErrors();
        }

		/// <summary>
		/// Raises player flags to the minimum set by the number of finished Main levels, and never
		/// lowers them. For example, 20 finished levels set puzzle and lines to 1 and the drill to
		/// at least DrillStep02. Nothing changes if there is no Main group.
		/// </summary>
		protected void _PatchSaveFromErrors()
		{
            LevelGroup mainLevelGroup = LevelDataBase.Instance.getLevelGroup("Main");
            if( mainLevelGroup != null )
            {
                int levelDoneNumber = mainLevelGroup.getLevelDoneNumber();
                if( levelDoneNumber >= 1 )
                {
                    if( BTM.GameVars.PlayerCanDoPuzzle < 1 )
                    {
                        BTM.GameVars.PlayerCanDoPuzzle = 1;
                    }
                    if( BTM.GameVars.MaxDrillableMatId < (int) Actor.eActorMatId.eActorMatId_DrillStep01 )
                    {
                        BTM.GameVars.MaxDrillableMatId = (int) Actor.eActorMatId.eActorMatId_DrillStep01;
                    }
                }
                if (levelDoneNumber >= 8 && BTM.GameVars.PlayerCanDoLines < 1)
                {
                    BTM.GameVars.PlayerCanDoLines = 1;
                }
                if (levelDoneNumber >= 19 && BTM.GameVars.MaxDrillableMatId < (int)Actor.eActorMatId.eActorMatId_DrillStep02)
                {
                    BTM.GameVars.MaxDrillableMatId = (int)Actor.eActorMatId.eActorMatId_DrillStep02;
                }
                if (levelDoneNumber >= 33 && BTM.GameVars.MaxDrillableMatId < (int)Actor.eActorMatId.eActorMatId_DrillStep03)
                {
                    BTM.GameVars.MaxDrillableMatId = (int)Actor.eActorMatId.eActorMatId_DrillStep03;
                }
            }
		}

        public void createFromLevelDataBase()
        {
            // Screen settings are written from the current renderer and volume values, with the
            // same attribute names the loader reads.
            XElement screenSettingTag = new XElement("ScreenSettings",
                    new XAttribute("screensize", FlxG.RenderingScale.ToString()),
                    new XAttribute("saturation", FlxG.RenderingSaturation.ToString()),
                    new XAttribute("brightness", FlxG.RenderingBrightness.ToString()),
                    new XAttribute("contrast", FlxG.RenderingContrast.ToString()),
                    new XAttribute("rBalance", FlxG.RenderingRedBalance.ToString()),
                    new XAttribute("gBalance", FlxG.RenderingGreenBalance.ToString()),
                    new XAttribute("bBalance", FlxG.RenderingBlueBalance.ToString()),
                    new XAttribute("volume", MusicManager.Instance.GeneralVolume.ToString())
                );

            XElement playerTag = null;
            // When AvoidSavePlayerProperties returns true, the values come from the ...ToSave
            // accessors instead of the live ones.
            if( GameVars.AvoidSavePlayerProperties() )
            {
                playerTag = new XElement("Player",
                        new XAttribute("canDoPuzzle", GameVars.PlayerCanDoPuzzleToSave()),
                        new XAttribute("drillLevel", GameVars.MaxDrillableMatIdToSave()),
                        new XAttribute("canDoLines", GameVars.PlayerCanDoLinesToSave())
                    );
            }
            else
            {
                playerTag = new XElement("Player",
                        new XAttribute("canDoPuzzle", GameVars.PlayerCanDoPuzzle),
                        new XAttribute("drillLevel", GameVars.MaxDrillableMatId),
                        new XAttribute("canDoLines", GameVars.PlayerCanDoLines)
                    );
            }

            XElement levelsGroupsTag = new XElement("LevelsGroups");
            List<LevelGroup> levelsGroups = LevelDataBase.Instance.LevelsGroups;
            foreach( LevelGroup levelsGroup in levelsGroups )
            {
                XElement levelsGroupTag = new XElement("LevelsGroup",
                    new XAttribute("id", levelsGroup.Id));

                List<LevelInfo> levelsInfo = levelsGroup.LevelInfos;
                foreach( LevelInfo levelInfo in levelsInfo )
                {
                    // Only unlocked levels are written. Loading never calls updateLevelStats for a
                    // level that is left out. Flags are stored as 1 or 0, which matches the != "0"
                    // test used on load.
                    if( levelInfo.Unlocked )
                    {
                        levelsGroupTag.Add(new XElement("Level",
                            new XAttribute("id", levelInfo.TargetLevelFile),
                            new XAttribute("par", levelInfo.ParBestValue),
                            new XAttribute("btm", levelInfo.BTMFound ? 1 : 0),
                            new XAttribute("opened", levelInfo.Opened ? 1 : 0),
                            new XAttribute("done", levelInfo.Done ? 1 : 0)
                        ));
                    }
                }

                levelsGroupsTag.Add(levelsGroupTag);
            }

            // The version written is GameSaveVersion, not the version that was loaded, so a save
            // that is loaded and saved again carries the current version.
            m_saveDoc = new XDocument(
			    new XElement("Save",
                    new XAttribute("saveVersion", GameVars.GameSaveVersion),
                    new XAttribute("saveCheated", GameVars.CheatedSave),
                    screenSettingTag,
                    playerTag,
                    levelsGroupsTag
			    )
		    );
        }

        public string getSaveContent()
        {
            // XDocument.ToString returns indented XML with no XML declaration.
            return m_saveDoc.ToString();
        }

    }
}
