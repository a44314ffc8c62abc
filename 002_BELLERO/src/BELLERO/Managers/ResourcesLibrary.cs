using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using org.flixel;
using BELLERO;
using BELLERO.BTM;
using BELLERO.editor;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using BELLERO.Managers.BTM;

namespace BELLERO.Managers
{
    /// <summary>
    /// Ressource Lirbary is in charge of reading and storing all game initial resources
    /// such as sprites, actors and any asset needed in the editor or in the game
    /// 
    /// The Resouces_x.xml file is composed of :
    ///     -A "Sprites" tag containing all sprites declarations
    ///     -A "Actors" tag containing all actors declaration
    ///
    /// Each Resources_x.xml file has its corresponding sprite sheet png file.
    /// The runtime automaticly chose its associated files by scalling the Resources_x.xml file and picking up the 
    /// corect image set.
    /// 
    /// It must be notified than all zoom scaled sprite sheets *must* fit the same number of sprites and the same spacing between sprites
    /// Example :
    ///     -The standard zoom size is 20x20 (defined by GameVars.TileStep = 20 by default)
    ///     -We want to run the game with zooms of values 20 and 30 
    ///     -We have to build two different Resources_x.xml files. Edit and rename the one already existing Resource_20.xml to Resource_30.xml
    ///     -The Resource x.png files will be Resource_20.png and Resource_30.png
    ///     -The actual size of those files is 200x400 for x=20 (thus 10 sprites by 20 sprites) and 300x600(thus 10 sprites by 20 sprites) for x=30
    ///     -Finally set GameVars.TileStep = 20 and build game. The retread file will be Resource_20.xml for TileStep = 20 and Resource_30.xml for TileStep = 30
    ///     and runtimes and ressources library will pick up the corresponding.
    ///
    ///     Resource x.xml files can be edited in the editor.First edit and save x=20 file. Then edit x=30 and customize specific parameters.
    ///     Then rename the x=30 file to Resource_30.xml. Save it again and build BELLERO again with new parameters.
    ///     
    ///     
    /// </summary>
    internal class ResourcesLibrary
    {
        #region MEMBERS

        protected static ResourcesLibrary m_Instance;

        private bool m_bLoaded;

        private Dictionary<string, int> m_tabNameIndex;
        private Dictionary<string, FlxSprite> m_sprites;
        private Dictionary<string, Actor> m_actorsLib;
        private List<List<Actor>> m_actors;

        protected List<TabInfo> m_tabs;

        private Dictionary<string, List<string>> m_levelSequences;
        private List<string> m_levelSequencesName = new List<string>();
        #endregion

        #region INTERNAL PROPERTIES

        /// <summary>
        /// Accessor for m_tabs.
        /// Will be used by the editor at load time
        /// </summary>
        public List<TabInfo> Tabs { get { return m_tabs; } }

        public bool hasLelevelSequences()
        {
            // This is false before loading, and also when the file holds no non-empty sequence.
            return m_levelSequences != null && m_levelSequences.Count > 0;
        }

        public List<string> getLevelsSequences()
        {
            return m_levelSequencesName;
        }

        public string getFirstLevelInSequence(string _sequenceName)
        {
            // Only non-empty lists are stored, so index 0 exists for every known sequence. An
            // unknown name throws.
            return m_levelSequences[_sequenceName][0];
        }

        public string getLevelNextToLevel(string _levelName, string _sequenceName, bool _bPreviousLevel)
        {
            string levelNext = null;

            // An unknown sequence name throws KeyNotFoundException. Check hasLevelsSequence first.
            List<string> seq = m_levelSequences[_sequenceName];
            int i=0;
            for (i=0; i< seq.Count; i++)
            {
                if (seq[i] == _levelName)
                {
                    break;
                }
            }

            // A level name that is not in the sequence leaves i equal to seq.Count, so null is
            // returned.
            if (i<seq.Count)
            {
                // Navigation wraps around at both ends of the sequence.
                i += _bPreviousLevel ? -1 : 1;
                if (i<0)
                {
                    // With a 3-level sequence, going previous from index 0 gives -1, which becomes
                    // 3 + (-1) = 2, the last level.
                    i = seq.Count + i;
                }
                else
                {
                    // With a 3-level sequence, going next from index 2 gives 3, which becomes 3 %
                    // 3 = 0, the first level.
                    i %= seq.Count;
                }
                
                levelNext = seq[i];
            }

            return levelNext;
        }

        public bool hasLevelsSequence(string _sequenceName)
        {
            // m_levelSequences is null until LoadResources has run.
            if (m_levelSequences == null)
            {
                return false;
            }
            return m_levelSequences.ContainsKey(_sequenceName);
        }
        #endregion

        /// <summary>
        /// Singleton
        /// </summary>
        public static ResourcesLibrary Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = new ResourcesLibrary();
                }

                return m_Instance;
            }
        }

        /// <summary>
        /// Contructs a new instance
        /// </summary>
        protected ResourcesLibrary()
        {
            m_bLoaded = false;
        }

        /// <summary>
        /// Loads all resources and fill the data that contains tabs, actors, sprite and everything else
        /// defined in the Resources_x .xml file
        /// Will not reload if resources already loaded
        /// </summary>
        public void LoadResources()
        {
            // Loading happens only once per run. Later calls keep the first result, even if
            // TileStep has changed since.
            if (!m_bLoaded)
            {
                _loadResources();
                m_bLoaded = true;
            }
        }

        /// <summary>
        /// Real resource loading function.
        /// Load the taged elements described above the Ressource_x.xml file
        /// </summary>
        protected void _loadResources()
        {
            
            // The file name is built from the current TileStep, so TileStep must hold its final
            // value before loading. A TileStep entry inside the file is applied afterwards and
            // does not change which file was chosen.
            string resourcePath = "bellero/resource/resources"+BELLERO.BTM.GameVars.TileStep.ToString();
            XDocument doc = null;

            try
            {
                // Any load failure leaves doc null. Every loader then skips its work, so the game
                // runs on default GameVars with no tabs, sprites, actors or sequences instead of
                // stopping here.
                doc = FlxG.Content.Load<XDocument>(resourcePath);

            }
            catch (Exception) { }
            
            

            // The order matters: tabs must load before sprites and actors, because m_actors is
            // sized from m_tabs.Count and _loadActors resolves tab names through m_tabNameIndex.
            _loadGameVars(doc);
            _loadBlocSounds(doc);

            m_levelSequences = new Dictionary<string, List<string>>();
            _loadLevelSequences(doc);

            m_tabNameIndex = new Dictionary<string, int>(10);
            m_tabs = new List<TabInfo>(10);
            _loadTabs(doc);


            m_sprites = new Dictionary<string, FlxSprite>(100);
            // Sprites must load before actors, since each actor looks up its sprite by friendly
            // name in m_sprites.
            _loadSprites(doc);

            m_actorsLib = new Dictionary<string, Actor>(100);
            // There is one actor list per tab, at the same index as m_tabs. PopulateLayer and
            // GetTabActor rely on that alignment.
            m_actors = new List<List<Actor>>(m_tabs.Count);

            for (int i = 0; i < m_tabs.Count; i++)
            {
                m_actors.Add(new List<Actor>(40));
            }

            _loadActors(doc);

        }

        protected void _loadBlocSounds(XDocument doc)
        {
            if(doc != null)
            {
                XElement elemSounds = doc.Descendants("BlocSounds").First();
                if(elemSounds != null)
                {
                    foreach(XElement elem in elemSounds.Descendants("BlocSound"))
                    {
                        string id = elem.Attribute("id").Value;
                        string value = elem.Attribute("value").Value;

                        BlocksSoundsManager.AddSoundToLibrary(id, value);
                    }
                }
            }
        }

        /// <summary>
        /// Load game variables from xml
        /// if a variable is not specified in the Ressource_x.xml, the default value will be used
        /// </summary>
        /// <param name="doc"></param>
        protected void _loadGameVars(XDocument doc)
        {
            if (doc != null)
            {
                XElement elemGameParams = doc.Descendants("GameParams").First();

                if (elemGameParams != null)
                {
                    string par;

                    foreach (XElement elem in elemGameParams.Descendants("GameParam"))
                    {
                        par = elem.Attribute("id").Value;
                        // Unknown parameter ids are silently ignored, and missing ones keep their
                        // GameVars defaults.
                        if (par == "BlocManagerTick")
                        {
                            BELLERO.BTM.GameVars.BlocManagerTick = Convert.ToInt32(elem.Attribute("value").Value);
                        }
                        else if (par == "TileStep")
                        {
                            BELLERO.BTM.GameVars.TileStep = Convert.ToInt32(elem.Attribute("value").Value);
                        }
                        else if (par == "UseHologramZone")
                        {
                            // Flags are integers, and any value above 0 means true.
                            BELLERO.BTM.GameVars.UseHologramZone = Convert.ToInt32(elem.Attribute("value").Value) > 0;
                        }
                        else if (par == "NumBlocToMakeAPiece")
                        {
                            BELLERO.BTM.GameVars.BlocCountToFormPiece = Convert.ToInt32(elem.Attribute("value").Value);
                        }
                        else if (par == "HologramZoneHeight")
                        {
                            BELLERO.BTM.GameVars.HologramBlocHeight = Convert.ToInt32(elem.Attribute("value").Value);
                        }
                        else if (par == "PuzzleModeColorStainRGB")
                        {
                            string[] rgb = elem.Attribute("value").Value.Split(',');
                            // RGB components are separated by commas, while the vector values
                            // below use semicolons. Each entry must use its own separator.
                            BELLERO.BTM.GameVars.PuzzleColorStain = new Color(Convert.ToInt32(rgb[0]), Convert.ToInt32(rgb[1]), Convert.ToInt32(rgb[2]));
                        }
                        else if (par == "PuzzleModeColorLineRGB")
                        {
                            string[] rgb = elem.Attribute("value").Value.Split(',');
                            BELLERO.BTM.GameVars.PuzzleColorLine = new Color(Convert.ToInt32(rgb[0]), Convert.ToInt32(rgb[1]), Convert.ToInt32(rgb[2]));
                        }
                        else if (par == "PuzzleModeColorFullscreenGridRGBA")
                        {
                            string[] rgba = elem.Attribute("value").Value.Split(',');
                            BELLERO.BTM.GameVars.PuzzleModeColorFullscreenGrid = new Color(Convert.ToInt32(rgba[0]), Convert.ToInt32(rgba[1]), Convert.ToInt32(rgba[2]), Convert.ToInt32(rgba[3]));
                        }
                        else if (par == "PuzzleModeColorAroundCursorGridRGBA")
                        {
                            string[] rgba = elem.Attribute("value").Value.Split(',');
                            BELLERO.BTM.GameVars.PuzzleModeColorAroundCursorGrid = new Color(Convert.ToInt32(rgba[0]), Convert.ToInt32(rgba[1]), Convert.ToInt32(rgba[2]), Convert.ToInt32(rgba[3]));
                        }
                        else if (par == "HudAroundCursor")
                        {
                            BELLERO.BTM.GameVars.UseHudAroundCursor = Convert.ToInt32(elem.Attribute("value").Value) > 0;
                        }
                        else if (par == "HudAroundCursorDistFactorXY")
                        {
                            string[] xy = elem.Attribute("value").Value.Split(';');
                            BELLERO.BTM.GameVars.HudAroundCursorDistFactorXY = new Vector2(Convert.ToSingle(xy[0]), Convert.ToSingle(xy[1]));
                        }
                        else if (par == "CameraPercOffsetXY")
                        {
                            string[] xy = elem.Attribute("value").Value.Split(';');
                            // The file value is divided by 200. For example, 50;20 becomes
                            // 0.25;0.1.
                            BELLERO.BTM.GameVars.CameraPercOffsetXY = new Vector2(Convert.ToSingle(xy[0])/200, Convert.ToSingle(xy[1])/200) ;
                            // The loaded offset is also kept as the init value, so the camera
                            // offset can be restored later.
                            BELLERO.BTM.GameVars.CameraPercOffsetXYinit = BELLERO.BTM.GameVars.CameraPercOffsetXY;
                        }
                        else if (par == "CameraBoundMarginsTBLR")
                        {
                            string[] tblr = elem.Attribute("value").Value.Split(';');
                            BELLERO.BTM.GameVars.CameraBoundMarginsTBLR = new Vector4(Convert.ToSingle(tblr[0]), Convert.ToSingle(tblr[1]),
                                                                                  Convert.ToSingle(tblr[2]), Convert.ToSingle(tblr[3]));
                        }
                        else if (par == "GreenScanSpeed")
                        {
                            BELLERO.BTM.GameVars.GreenScanSpeed = Convert.ToSingle(elem.Attribute("value").Value);
                        }
                        else if (par == "BlueScanShakeAmplitudeDuration")
                        {
                            string[] ad = elem.Attribute("value").Value.Split(';');
                            BELLERO.BTM.GameVars.BlueScanShakeAmplitudeDuration = new Vector2(Convert.ToSingle(ad[0]), Convert.ToSingle(ad[1]));
                        }
                        else if (par == "ChocolateBlockCanBeCollected")
                        {
                            BELLERO.BTM.GameVars.ChocolateBlockCanBeCollected(Convert.ToInt32(elem.Attribute("value").Value) > 0);
                        }
                        else if (par == "ChocolateBlockCanDoLines")
                        {
                            BELLERO.BTM.GameVars.ChocolateBlockCanDoLines(Convert.ToInt32(elem.Attribute("value").Value) > 0);
                        }
                        else if (par == "ChocolateDestroyDelay")
                        {
                            BELLERO.BTM.GameVars.ChocolateDestroyDelay(Convert.ToSingle(elem.Attribute("value").Value));
                        }
                        else if (par == "ChocolatePinkStick")
                        {
                            BELLERO.BTM.GameVars.ChocolatePinkStick(Convert.ToInt32(elem.Attribute("value").Value) > 0);
                        }
                        
                        
                    }
                }
            }
        }

        protected void _loadLevelSequences(XDocument doc)
        {
            if(doc != null)
            {
                XElement elemSequences = doc.Descendants("LevelSequences").First();
                if(elemSequences != null)
                {
                    string id;
                    foreach (XElement elemSequence in elemSequences.Descendants("LevelSequence"))
                    {
                        id = elemSequence.Attribute("id").Value;

                        _loadLevelSequence(elemSequence, id);
                    }
                }
            }
        }

        protected void _loadLevelSequence(XElement _elemLevelSequence, string _id)
        {
            if(_elemLevelSequence.HasElements)
            {
                List<string> lst = new List<string>();
                string file;
                foreach(XElement elemLevel in _elemLevelSequence.Descendants("Level"))
                {
                    file = elemLevel.Attribute("id").Value;

                    lst.Add(file);
                }

                if (lst.Count > 0)
                {
                    // Only sequences with at least one Level are registered. A repeated id
                    // replaces the earlier list in the dictionary.
                    m_levelSequencesName.Add(_id);
                    m_levelSequences[_id] = lst;
                }
            }
        }

        /// <summary>
        /// Load editor's tabs from xml
        /// Fill the tabs information into the data m_tabs
        /// </summary>
        /// <param name="doc"></param>
        protected void _loadTabs(XDocument doc)
        {
            if (doc != null)
            {
                XElement elemTabs = doc.Descendants("EditorTabs").First();

                if (elemTabs != null)
                {
                    int willBeIndex = 0;
                    string friendly;
                    bool visible;
                    // linkedLayer is required on every tab. The "none" initial value is always
                    // overwritten.
                    string linkedLayer = "none";
                    foreach (XElement elemTab in elemTabs.Descendants("EditorTab"))
                    {
                        friendly = elemTab.Attribute("friendly").Value;
                        visible = Convert.ToBoolean(elemTab.Attribute("visible").Value);
                        linkedLayer = elemTab.Attribute("linkedLayer").Value;

                        m_tabs.Add(new TabInfo(friendly, visible, linkedLayer));

                        // The index is the tab's position in m_tabs. A repeated friendly name
                        // points to its last occurrence, while both entries stay in m_tabs.
                        m_tabNameIndex[friendly] = willBeIndex;
                        willBeIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Load sprites from xml
        /// Fill the sprite information into the data m_sprites
        /// </summary>
        /// <param name="doc"></param>
        protected void _loadSprites(XDocument doc)
        {
            if (doc != null)
            {
                FlxSprite toAdd;

                XElement elemSprites = doc.Descendants("Sprites").First();

                string friendly;
                string id = null;
                string[] color;

                foreach (XElement elemSprite in elemSprites.Descendants("Sprite"))
                {
                    friendly = elemSprite.Attribute("friendly").Value;

                    toAdd = new FlxSprite();

                    id = elemSprite.Attribute("id").Value;

                    // A non-empty id loads a texture from content. An empty id builds a solid
                    // rectangle from the "color" attribute, which is then required.
                    if (id.Length > 0)
                    {
                        toAdd.loadGraphic(FlxG.Content.Load<Texture2D>(id),
                                          Convert.ToBoolean(elemSprite.Attribute("animated").Value),
                                          false,
                                          Convert.ToInt32(elemSprite.Attribute("width").Value),
                                          Convert.ToInt32(elemSprite.Attribute("height").Value)
                                         );
                    }
                    else
                    {
                        color = elemSprite.Attribute("color").Value.Split(',');

                        toAdd.createGraphic( Convert.ToInt32(elemSprite.Attribute("width").Value),
                                             Convert.ToInt32(elemSprite.Attribute("height").Value),
                                             new Color(Convert.ToInt32(color[0]), Convert.ToInt32(color[1]), Convert.ToInt32(color[2]))
                                                );
                    }

                    _loadAnimList(toAdd, elemSprite);
                    _loadAnchorList(toAdd, elemSprite);
                    // Library sprites are fixed on screen. InstanciateSprite switches copies to
                    // world scrolling.
                    toAdd.scrollFactor = Vector2.Zero;

                    // A repeated sprite friendly name replaces the earlier sprite.
                    m_sprites[friendly] = toAdd;
                }
            }
        }

        /// <summary>
        /// Load actors
        /// Fill the sprite information into the data m_Actors and library of actors : m_actorsLib
        /// </summary>
        /// <param name="doc"></param>
        protected void _loadActors(XDocument doc)
        {
            Actor loadActor = null;
            if (doc != null)
            {
                XElement elemActors = doc.Descendants("Actors").First();
                string[] tabFriendlies;
                string tabFriendlysAttribute;
                string friendly;
                string friendlySprite;
                XAttribute publicAttribut;

                bool actorVisible = true;

                foreach (XElement elemActor in elemActors.Descendants("Actor"))
                {
                    // FriendlyName
                    friendly = elemActor.Attribute("friendly").Value;
                    
                    // In wich tab will the actor appear in the editor ?
                    tabFriendlysAttribute = elemActor.Attribute("friendlyEdittab").Value;
                    // An actor may list several tabs separated by '/'. Each name must match an
                    // EditorTab friendly name, or the lookup below throws.
                    tabFriendlies = tabFriendlysAttribute.Split('/');
                    
                    // Sets the sprite for the actor
                    friendlySprite = elemActor.Attribute("friendlySprite").Value;

                    publicAttribut = elemActor.Attribute("public");

                    // The actor's sprite must be declared in Sprites, or this lookup throws.
                    loadActor = new Actor(m_sprites[friendlySprite]);

                    // Fills the data of blocs, activator or guys
                    _loadActorInnerElements(loadActor, elemActor);

                    loadActor.scrollFactor = Vector2.Zero;

                    // If bloc is too big for the tile size, re-scale it to fit in one tile occupation
                    _scaleActorToFeetLibTab(ref loadActor);
                    
                    // Sets the friendly name
                    loadActor.FriendlyName = friendly;
                    
                    // Puts the fully loaded actor in the library
                    m_actorsLib[friendly] = loadActor;

                    // When "public" is absent the actor is listed in the editor tabs. Either way,
                    // it is always in m_actorsLib.
                    if (publicAttribut != null)
                    {
                        actorVisible = Convert.ToBoolean(publicAttribut.Value);
                    }
                    else
                    {
                        actorVisible = true;
                    }

                    if (actorVisible)
                    {
                        foreach (string tabFriendly in tabFriendlies)
                        {
                            // The same actor instance is shared by every tab it is listed in.
                            m_actors[m_tabNameIndex[tabFriendly]].Add(loadActor);
                        }
                    }
                    
                }
            }
        }
        /// <summary>
        /// Tune a bloc to fit in one tile occupation
        /// for example : a 60x20 bloc cannot fit a GameVars.TileStep = 20 layout because
        /// the layout is composed of 20x20 tiles
        /// 
        /// This function will resize the bloc to fit in one tile : 20x20 in that example
        /// </summary>
        /// <param name="_actor"></param>
        protected void _scaleActorToFeetLibTab(ref Actor _actor)
        {
            // This is the ratio of actor size to tile size. For example, a 60x20 actor with
            // TileStep 20 gives 3 and 1.
            float widthRatio = _actor.width / GameVars.TileStep;
            float heightRatio = _actor.height / GameVars.TileStep;

            // Only oversized actors are shrunk, and the scale is never raised above its current
            // value here. Actors that already fit one tile keep their scale.
            if (widthRatio > 1 || heightRatio > 1)
            {
                float maxRatio = Math.Max(widthRatio, heightRatio);
                // The larger ratio drives a uniform scale, so the aspect ratio is kept. For
                // example, 60x20 at TileStep 20 gives a scale of 1/3, which draws as 20x6.67.
                _actor.scale = 1 / maxRatio;
            }
        }

        /// <summary>
        /// Load bloc or activators or GUYS
        /// </summary>
        /// <param name="actor"></param>
        /// <param name="_elemActor"></param>
        protected void _loadActorInnerElements(Actor actor, XElement _elemActor)
        {
            if (_elemActor.HasElements)
            {

                _loadActorComponents(actor, _elemActor);
                // The bbox tweak runs after components are created and before the scale tweak.
                _loadActorBBoxTweak(actor, _elemActor);
                _loadActorScaleTweak(actor, _elemActor);
                

            }
        }

        /// <summary>
        /// Some bloc needs their bbox to be twham pawered.
        /// For example : bloc blue multi-state bloc : the bbox size is different on both state
        /// We neeed to tune this size to really simulate multi state behavior
        /// </summary>
        /// <param name="actor"></param>
        /// <param name="_elemActor"></param>
        protected void _loadActorBBoxTweak(Actor actor, XElement _elemActor)
        {
            IEnumerable<XElement> elemsBbox = _elemActor.Descendants("BBoxTweak");
            if (Enumerable.Count(elemsBbox) > 0)
            {
                // Only the first BBoxTweak is used.
                XElement elemBbox = elemsBbox.First();
                int width = Convert.ToInt32(elemBbox.Attribute("width").Value);
                int height = Convert.ToInt32(elemBbox.Attribute("height").Value);
                int offsetX = Convert.ToInt32(elemBbox.Attribute("offsetx").Value);
                int offsetY = Convert.ToInt32(elemBbox.Attribute("offsety").Value);

                actor.tweakBoundingBox(width, height, offsetX, offsetY);
            }
        }


        protected void _loadActorScaleTweak(Actor actor, XElement _elemActor)
        {
            IEnumerable<XElement> elemsBbox = _elemActor.Descendants("BBoxScale");
            if (Enumerable.Count(elemsBbox) > 0)
            {
                // Only the first BBoxScale is used.
                XElement elemBbox = elemsBbox.First();
                float scale = Convert.ToSingle(elemBbox.Attribute("scale").Value);

                

                actor.tweakScale(scale);
            }
        }

        /// <summary>
        /// Load behaviours items of an actor
        /// Load its components, set inner behavior variables
        /// </summary>
        /// <param name="actor"></param>
        /// <param name="_elemActor"></param>
        protected void _loadActorComponents(Actor actor, XElement _elemActor)
        {
            IEnumerable<XElement> elemsComponents = _elemActor.Descendants("Components");
            if (Enumerable.Count(elemsComponents) > 0)
            {
                XElement elemComponents = elemsComponents.First();

                string id;
                Behaviour behaviourCreated;

                foreach (XElement elemComponent in elemComponents.Descendants("Component"))
                {
                    id = elemComponent.Attribute("value").Value;



                    // Each Component's value names the behaviour to create for this actor, and its
                    // Params are applied right after.
                    behaviourCreated = BehaviourManager.InstanciateBehaviour(id, actor);

                    _loadBehaviourInnerElements(behaviourCreated, elemComponent); ;

                }
            }
        }

        /// <summary>
        /// Load parameters of behaviors : z-axis ?. directive ? kind of bloc?
        /// </summary>
        /// <param name="_behaviour"></param>
        /// <param name="_elemComponent"></param>
        protected void _loadBehaviourInnerElements(Behaviour _behaviour, XElement _elemComponent)
        {
            IEnumerable<XElement> elemsParams = _elemComponent.Descendants("Params");
            if (Enumerable.Count(elemsParams) > 0)
            {
                XElement elemParams = elemsParams.First();

                XAttribute descAttribute = null;
                XAttribute editAttribute = null;

                string id;
                string type;
                string value;

                foreach (XElement elemParam in elemParams.Descendants("Param"))
                {
                    id = elemParam.Attribute("id").Value;
                    type = elemParam.Attribute("type").Value;
                    value = elemParam.Attribute("value").Value;
                    descAttribute = elemParam.Attribute("desc");
                    editAttribute = elemParam.Attribute("edit");

                    // A missing "desc" is passed as null. A missing "edit" means editable, and
                    // when present, only "1" means editable.
                    _behaviour.addParameter(id, type, value, descAttribute != null ? descAttribute.Value : null, editAttribute != null ? editAttribute.Value == "1" : true);
                }
            }
        }

        /// <summary>
        /// Some blocs are mutli anchore. Loading those anchors
        /// </summary>
        /// <param name="_sprite"></param>
        /// <param name="_elemSprite"></param>
        protected void _loadAnchorList(FlxSprite _sprite, XElement _elemSprite)
        {
            IEnumerable<XElement> elemsAnchors = _elemSprite.Descendants("Anchors");
            if (Enumerable.Count(elemsAnchors) > 0)
            {
                XElement elemAnchors = elemsAnchors.First();


                if (elemAnchors != null)
                {
                    Vector3[] tabFrames;
                    foreach (XElement elemAnchor in elemAnchors.Descendants("Anchor"))
                    {
                        tabFrames = _loadAnchorFramesArray(elemAnchor);

                        _sprite.addAnchorAnimation(elemAnchor.Attribute("id").Value, tabFrames);
                    }
                }
            }
        }

        /// <summary>
        /// Load the animation of a bloc (except multi state blocs)
        /// </summary>
        /// <param name="_sprite"></param>
        /// <param name="_elemSprite"></param>
        protected void _loadAnimList(FlxSprite _sprite, XElement _elemSprite)
        {
            if (_elemSprite.HasElements)
            {
                XElement elemAnims = _elemSprite.Descendants("Anims").First();

                if (elemAnims != null)
                {
                    string defaultAnim = elemAnims.Attribute("default").Value;

                    int[] tabFrames;
                    int speed;
                    bool loop;
                    XAttribute loopAttribute;
                    XAttribute speedAttribute;
                    foreach (XElement elemAnim in elemAnims.Descendants("Anim"))
                    {
                        tabFrames = _loadFramesArray(elemAnim);
                        // Multi-frame animations default to Editor.FrameRate and looping.
                        // Single-frame ones default to speed 0 and no loop. The "loop" and "frate"
                        // attributes override these.
                        speed = tabFrames.Length > 1 ? Editor.FrameRate : 0;
                        loop = tabFrames.Length > 1;
                        loopAttribute = elemAnim.Attribute("loop");
                        if (loopAttribute != null)
                        {
                            loop = loopAttribute.Value == "1";
                        }

                        speedAttribute = elemAnim.Attribute("frate");

                        if (speedAttribute != null)
                        {
                            speed = Convert.ToInt32(speedAttribute.Value);
                        }

                        _sprite.addAnimation(elemAnim.Attribute("id").Value,
                                             tabFrames,
                                             speed,
                                             loop
                                            );
                    }

                    // The default animation named in "default" starts playing immediately, so that
                    // name should match one of the Anim ids.
                    _sprite.play(defaultAnim);
                }
            }
        }

        /// <summary>
        /// THis function is a subfunction of _loadAnimList
        /// it loads each frame of an animation
        /// </summary>
        /// <param name="_elemAnim"></param>
        /// <returns></returns>
        protected int[] _loadFramesArray(XElement _elemAnim)
        {
            if (_elemAnim.HasElements)
            {
                XElement framesElem = _elemAnim.Descendants("Frames").First();

                if (framesElem != null)
                {
                    List<int> lstFrames = new List<int>();
                    foreach (XElement frameElem in framesElem.Descendants("Frame"))
                    {
                        lstFrames.Add(Convert.ToInt32(frameElem.Attribute("id").Value));
                    }

                    if (lstFrames.Count > 0)
                    {
                        return lstFrames.ToArray();
                    }
                }
            }

            // With no frames, a single frame 0 is used, so an animation always has at least one
            // frame.
            return new int[1];
        }

        /// <summary>
        /// This function is a subfunction of the _loadAnchorList function
        /// For multi anchor blocs (like arrow blocs), we need to load each anchors
        /// and then each frame of each anchor
        /// </summary>
        /// <param name="_elemAnchor"></param>
        /// <returns></returns>
        protected Vector3[] _loadAnchorFramesArray(XElement _elemAnchor)
        {
            if (_elemAnchor.HasElements)
            {
                XElement framesElem = _elemAnchor.Descendants("AnchorFrames").First();

                if (framesElem != null)
                {
                    int nTmp = 0;
                    Vector3 f = Vector3.Zero;

                    List<Vector3> lstFrames = new List<Vector3>();
                    foreach (XElement frameElem in framesElem.Descendants("Frame"))
                    {
                        Convert.ToInt32(frameElem.Attribute("id").Value);

                        nTmp++;

                        // Each anchor frame packs x offset, y offset and rotation into X, Y and Z.
                        f.X = Convert.ToSingle(frameElem.Attribute("xoff").Value);
                        f.Y = Convert.ToSingle(frameElem.Attribute("yoff").Value);
                        f.Z = Convert.ToSingle(frameElem.Attribute("rot").Value);

                        lstFrames.Add(f);
                    }

                    return lstFrames.ToArray();
                }
            }

            // Without AnchorFrames, the anchor gets one zero offset with no rotation.
            return new Vector3[] { Vector3.Zero };
        }

        /// <summary>
        /// Public access to a sprite used by a bloc
        /// This function is used when the behavior of a bloc loads
        /// </summary>
        /// <param name="_friendly"></param>
        /// <returns></returns>
        public FlxSprite InstanciateSprite(string _friendly)
        {
            // This returns a new sprite built from the library one, switched to world scrolling.
            // The library sprite keeps its fixed scroll factor.
            FlxSprite spr = new FlxSprite(m_sprites[_friendly]);
            spr.scrollFactor = Vector2.One;
            return spr;
        }

        /// <summary>
        /// Actor instanciation for normal scrolling playground (not editor)
        /// </summary>
        /// <param name="_friendly"></param>
        /// <param name="_level"></param>
        /// <returns></returns>
        public Actor InstanciateActor(string _friendly, Level _level)
        {
            // Game instances scroll with the world, unlike the fixed library and editor actors.
            Actor act = new Actor(m_actorsLib[_friendly], _level);
            act.scrollFactor = Vector2.One;
            act.FriendlyName = _friendly;
            return act;
        }

        public Actor GetLibraryActor(string _friendlyName)
        {
            return m_actorsLib[_friendlyName];
        }

        /// <summary>
        /// Actor instanciation for editor popup tab
        /// </summary>
        /// <param name="_level"></param>
        /// <param name="_indexTab"></param>
        /// <param name="_indexCursorPos"></param>
        /// <returns></returns>
        public Actor InstanciateLibActor(Level _level, int _indexTab, int _indexCursorPos)
        {
            // Editor tab instances stay fixed on screen. The indices follow the tab order and the
            // order actors appear in the file.
            Actor act = new Actor(m_actors[_indexTab][_indexCursorPos], _level);
            act.scrollFactor = Vector2.Zero;
            return act;
        }

        public Actor GetTabActor(int _indexTab, int _indexCursorPos)
        {
            return m_actors[_indexTab][_indexCursorPos];
        }

        /// <summary>
        /// FlxGroup population for editor popup tab
        /// </summary>
        /// <param name="_group"></param>
        /// <param name="_tabIndex"></param>
        /// <param name="_startx"></param>
        /// <param name="_stepx"></param>
        /// <param name="_starty"></param>
        /// <param name="_stepy"></param>
        public void PopulateLayer(FlxGroup _group, int _tabIndex, float _startx, float _stepx, float _starty, float _stepy)
        {
            float offsetx = _startx;
            float offsety = _starty;
            Actor adjusted;
            foreach (Actor act in m_actors[_tabIndex])
            {
                adjusted = new Actor(act, null);

                // The slot position is also written on the shared library actor, not only on the
                // copy.
                act.x = offsetx;
                // This shifts the copy so the scaled sprite stays centred in its slot. For a
                // 60-wide actor at scale 1/3: 30 - 10 = 20 pixels.
                adjusted.x = offsetx - (act.width * 0.5f - (act.width * act.scale) * 0.5f);

                act.y = offsety;
                adjusted.y = offsety - (act.height * 0.5f - (act.height * act.scale) * 0.5f);

                adjusted.scale = act.scale;
                adjusted.scrollFactor = Vector2.Zero;

                // The copy's scale is set before this call, so the bbox tweak values are
                // recomputed for the scaled size.
                adjusted.reinitValueBBoxTweakRelated();

                _group.add(adjusted);

                // Each actor advances by one step on both axes, so a step of 0 on one axis lays
                // the tab out in a single row or column.
                offsetx += _stepx;
                offsety += _stepy;
            }
        }

        public int GetTabActorNum(int _tabIndex)
        {
            // The count follows public actors only, and it counts an actor once per tab it lists.
            return m_actors[_tabIndex].Count;
        }


        /// <summary>
        /// Editor tab description. Name is the friendly name used by actors' friendlyEdittab, and
        /// LinkedLayer comes from the linkedLayer attribute.
        /// </summary>
        public class TabInfo
        {
            #region MEMBERS
            string m_name;
            bool m_bVisible;
            string m_linkedLayer;
            #endregion

            #region INTERNAL ACCESSORS
            public string Name { get { return m_name; } }
            public bool Visible { get { return m_bVisible; } }
            public string LinkedLayer { get { return m_linkedLayer; } }
            #endregion


            #region INTERNAL METHODS
            public TabInfo(string _name, bool _visible, string _linkedLayer)
            {
                m_name = _name;
                m_bVisible = _visible;
                m_linkedLayer = _linkedLayer; 
            }
            #endregion
        }
    }
}
