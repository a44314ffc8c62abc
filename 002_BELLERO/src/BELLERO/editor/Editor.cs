/*
 * Hosts the level editor's overlay: library explorer, layer explorer, placement cursor and an
 * actor description line, each kept in its own flixel group. The constructor builds these objects
 * hidden and forwards the level's load and destroy events as the editor's own events. A state must
 * call registerLayer for the groups to be drawn. enterEditMode and leaveEditMode switch everything
 * on and off together, while update drives the explorers, the cursor and the Y-button shortcuts.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using org.flixel;
using BELLERO;
using BELLERO.Util;

namespace BELLERO.editor
{
    class Editor
    {
        public static int FrameRate
        {
            get { return m_FrameRate; }
        }

        /// <summary>
        /// Static, so every editor shares it; _showHideLayers sets it.
        /// </summary>
        public static bool EditMode
        {
            get { return m_bEditMode; }
        }

        public Actor Player
        {
            get { return m_player; }
        }

        public LibExplorer LibExplorer
        {
            get { return m_libExplorer; }
        }

        public LayerExplorer LayerExplorer
        {
            get { return m_layerExplorer; }
        }

        public Level Level
        {
            get { return m_level; }
        }

        public event EditorLevelJustLoaded LevelJustLoaded;
        public event EditorLevelBeingDestroy LevelBeingDestroy;

        public Editor(Level _level)
        {
            m_level = _level;

            // Must come first: the description text is added to m_layerText, and the cursor is
            // built on m_layerCursorScene.
            _buildLayers();
            m_textActorDesc = new FlxText(0, FlxG.height - 20, FlxG.width);
            m_textActorDesc.alignment = FlxJustification.Left;
            m_textActorDesc.text = "";
            m_textActorDesc.scrollFactor = Vector2.Zero;
            m_layerText.add(m_textActorDesc);
            m_layerExplorer = new LayerExplorer(this);
            m_layerExplorer.LayerChanged += new LayerChangedEventHandler(layerExplorerLayerChangedEvent);
            m_libExplorer = new  LibExplorer();
            m_libExplorer.ItemChanged += new ItemChangedEventHandler(libItemChangedEvent);
            m_editorCursor = new Cursor(m_layerCursorScene, this);
            // The editor starts hidden, with EditMode false.
            _showHideLayers(false);

            // Level events are re-raised with the editor as the sender.
            m_level.LevelJustLoaded += new EditorLevelJustLoaded(_levelJustLoaded);
            m_level.LevelBeingDestroy += new EditorLevelBeingDestroy(_levelBeingDestroy);
        }

        public void updateInfoText()
        {
            Actor _actCursor = m_editorCursor.CurActorCursor;
            Actor _actTest = m_editorCursor.ActorOverlapingFirst;

            // A map actor under the cursor takes priority over the cursor's own actor. With
            // neither, "[none]" is shown.
            if ( _actTest != null )
            {
                m_textActorDesc.text = "[map] " + _actTest.getEditorDescription();
            }
            else
            if ( _actCursor != null )
            {
                m_textActorDesc.text = "[cursor] " + _actCursor.getEditorDescription();
            }
            else
            {
                m_textActorDesc.text = "[none]";
            }
        }

        /// <summary>
        /// Level sequence queries are passed straight to the library explorer.
        /// </summary>
        public bool hasLevelsSequence(string _sequenceName)
        {
            return m_libExplorer.hasLevelsSequence(_sequenceName);
        }

        public List<string> getLevelsSequences()
        {
            return m_libExplorer.getLevelsSequences();
        }

        public string getFirstLevelInSequence(string _sequenceName)
        {
            return m_libExplorer.getFirstLevelInSequence(_sequenceName);
        }

        public string getLevelNextToLevel(string _levelName, string _sequenceName, bool _bPreviousLevel)
        {
            return m_libExplorer.getLevelNextToLevel(_levelName, _sequenceName, _bPreviousLevel);
        }

        protected void _levelJustLoaded(object sender, EventArgs e)
        {
            _notifyLevelJustLoaded();
        }

        protected void _levelBeingDestroy(object sender, EventArgs e)
        {
            _notifyLevelBeingDestroyed();
        }

        public void initDefaultLevel()
        {
            _defaultPlayerLoad();
        }

        protected void _defaultPlayerLoad()
        {
           // Raises LevelJustLoaded for listeners even though no level file was loaded.
           _notifyLevelJustLoaded();
        }

        protected void _notifyLevelJustLoaded()
        {
            // The null check is needed because raising an event with no subscribers would throw a
            // NullReferenceException.
            if ( LevelJustLoaded != null )
            { 
                LevelJustLoaded(this, EventArgs.Empty);
            }
        }

        protected void _notifyLevelBeingDestroyed()
        {
            if ( LevelBeingDestroy != null )
            {
                LevelBeingDestroy(this, EventArgs.Empty);
            }
        }

        protected void _buildLayers()
        {
            m_layerCursorScene = new FlxGroup();
            m_layerText = new FlxGroup();
            m_layerText.scrollFactor = Vector2.Zero;
        }

        public Actor instanciateActor(string _friendly, Level _level)
        {
            return m_libExplorer.instanciateActor(_friendly, _level);
        }

        public FlxSprite instanciateSprite(string _friendly)
        {
            return m_libExplorer.instanciateSprite(_friendly);
        }

        public void registerLayer(FlxState _ownerState)
        {
            // Groups are added in draw order, so the description text ends up above the explorers
            // and the cursor scene.
            _ownerState.add(m_layerCursorScene);
            _ownerState.add(m_libExplorer.LayerBackground);
            _ownerState.add(m_libExplorer.LayerAtlas);
            _ownerState.add(m_libExplorer.LayerCursor);
            _ownerState.add(m_layerExplorer.Layer);
            _ownerState.add(m_layerText);
        }

        public void showCursorActor()
        {
            // Showing the cursor actor puts the cursor in insert mode; hiding it switches to
            // delete mode.
            m_editorCursor.setMode(Cursor.eCursorMode.eCursorMode_Insert);
        }

        public void hideCursorActor()
        {
            m_editorCursor.setMode(Cursor.eCursorMode.eCursorMode_Delete);
        }

        protected void _showHideLayers(bool _visible)
        {
            m_bEditMode = _visible;
            m_layerCursorScene.visible = _visible;
            m_layerText.visible = _visible;
            m_layerExplorer.showHideLayer(_visible);
            m_libExplorer.showHideLayer(_visible);
            m_editorCursor.showHide(_visible);
        }

        /// <summary>
        /// The cursor is told first, then the library is refreshed for the new layer's label text.
        /// </summary>
        protected void layerExplorerLayerChangedEvent(object sender, EventArgs e)
        {
            m_editorCursor.onLayerChanged();
            m_libExplorer.onNewLayerSelected(m_layerExplorer.CurLayerSprite.TextString);
        }

        protected void libItemChangedEvent(object sender, EventArgs e)
        {
            m_editorCursor.onLibItemChanged();
        }

        public void enterEditMode()
        {
            _showHideLayers(true);
        }

        public void leaveEditMode()
        {
            _showHideLayers(false);
        }

        /// <summary>
        /// Tracks how long Y is held after a new press, for the player visibility shortcut.
        /// </summary>
        private bool m_bYcount;
        private float m_elapsedTimeYdown;

        public void update()
        {
            // The explorers are frozen while the cursor is tweaking an actor. The cursor itself
            // always updates.
            if (!m_editorCursor.TweakingActor)
            {
                m_libExplorer.update();
                m_layerExplorer.update();
            }

            m_editorCursor.update();

            // Shortcuts apply only outside playable mode. A new Y press toggles the panels, and
            // holding Y past 1 s also toggles the main player once. For example, a 3 s hold
            // toggles the panels at the press and the player at about 1 s, then clears m_bYcount
            // so nothing more toggles.
            if ( !m_level.PlayableMode )
            { 
                if (InputManager.IsNewButtonPress(Buttons.Y))
                {
                    m_libExplorer.toggleShowHide();
                    m_layerExplorer.toggleShowHide();
                    m_editorCursor.toggleShowHide();
                    m_textActorDesc.visible = !m_textActorDesc.visible;
                    m_bYcount = true;
                    m_elapsedTimeYdown = 0;
                }

                if ( InputManager.IsButtonDown(Buttons.Y) && m_bYcount )
                {
                    m_elapsedTimeYdown += FlxG.elapsed;

                    if ( m_elapsedTimeYdown > 1.0f )
                    {
                        m_bYcount = false;
                        m_elapsedTimeYdown = 0;
                        m_level.MainPlayer.visible = !m_level.MainPlayer.visible;
                    }
                }
            }
        }

        public Actor getLibraryActor(string _friendlyName)
        {
            return m_libExplorer.getLibraryActor(_friendlyName);
        }

        public Actor getActorCursor()
        {
            if (m_editorCursor == null)
                return null;

            return m_editorCursor.CurActorCursor;
        }

        public Actor instanciateActorUnderCursor(Actor _actor, float _x, float _y)
        {
            // A null template returns null. Otherwise the template's tweak-related bounding box is
            // reset before copying and restored afterwards, so only the copy keeps default values.
            if (_actor != null)
            {
                _actor.reinitValueBBoxTweakRelated();
                Actor _instanciate = new Actor(_actor, m_level);
                _instanciate.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_OnEditSpawn, _actor);
                _instanciate.createComponents(m_level);
                // A scroll factor of 1 makes the placed actor move with the camera, unlike the
                // fixed overlay groups.
                _instanciate.scrollFactor.X = 1.0f;
                _instanciate.scrollFactor.Y = 1.0f;
                _instanciate.x = _x;
                _instanciate.y = _y;
                // The colour is set to white first, then the actor is messaged to apply its own
                // default colour.
                _instanciate.color = Color.White;
                _instanciate.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_ActorInitDefaultColor, _actor);
                m_layerExplorer.addActorInCurrentLayer(_instanciate);
                _actor.restaureValueBBoxTweakRelated();
                
                return _instanciate;
            }

            return null;
        }

        protected void _unloadLevel()
        {
            // Listeners are notified before unload, so the level is still intact when they run.
            _notifyLevelBeingDestroyed();
            m_level.unload();
        }

        public void onLevelLoaded()
        {
            m_editorCursor.reinit();
        }

        public static int m_FrameRate = 15;
        private static bool m_bEditMode = false;
        private Actor m_player;
        private FlxGroup m_layerCursorScene;
        private FlxGroup m_layerText;
        private FlxText m_textActorDesc;
        private LibExplorer m_libExplorer;
        private LayerExplorer m_layerExplorer;
        private Cursor m_editorCursor;
        private Level m_level;
    }
}
