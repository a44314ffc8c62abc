/*
 * Editor palette for browsing the actors of the shared ResourcesLibrary one tab at a time. The
 * constructor builds the layers and cursor sprite, then places the cursor and fills the atlas
 * layer for tab 0, item 0. Selecting an editor layer switches to the tab linked to it, and D-pad
 * or shoulder presses move the cursor through that tab's items. Each change repositions the cursor
 * and raises ItemChanged. instanciateLibActor turns the current tab and cursor position into an
 * actor, while the other public methods pass straight through to the library.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using org.flixel;
using BELLERO;
using BELLERO.BTM;
using BELLERO.Managers;
using BELLERO.Util;

namespace BELLERO.editor
{
    class LibExplorer
    {
        // *** Members
        protected ResourcesLibrary m_resourceLibrary;
        /// <summary>
        /// Selected item within the current tab; _handleInput keeps it between 0 and the tab's item
        /// count minus one, and a tab switch resets it to 0.
        /// </summary>
        protected int m_indexCursorPos;
        /// <summary>
        /// Index into the library's Tabs list; changed only by onNewLayerSelected.
        /// </summary>
        protected int m_indexCursorTab;
        protected FlxSprite m_cursorLib;
        protected FlxSprite m_shellBackground;
        /// <summary>
        /// Starts false, so the first toggleShowHide shows the layers.
        /// </summary>
        protected bool m_bVisible;

        // *** Layers
        protected FlxGroup m_layerBackground;
        protected FlxGroup m_layerCursorAtlas;
        protected FlxGroup m_layerAtlas;

        // *** Public Meths
        public bool hasLelevelSequences()
        {
            return m_resourceLibrary.hasLelevelSequences();
        }

        public List<string> getLevelsSequences()
        {
            return m_resourceLibrary.getLevelsSequences();
        }

        public string getFirstLevelInSequence(string _sequenceName)
        {
            return m_resourceLibrary.getFirstLevelInSequence(_sequenceName);
        }

        public string getLevelNextToLevel(string _levelName, string _sequenceName, bool _bPreviousLevel)
        {
            return m_resourceLibrary.getLevelNextToLevel(_levelName, _sequenceName, _bPreviousLevel);
        }

        public bool hasLevelsSequence(string _sequenceName)
        {
            return m_resourceLibrary.hasLevelsSequence(_sequenceName);
        }

        // *** Properties
        public FlxGroup LayerBackground
        {
            get { return m_layerBackground; }
        }

        public FlxGroup LayerCursor
        {
            get { return m_layerCursorAtlas; }
        }

        public FlxGroup LayerAtlas
        {
            get { return m_layerAtlas; }
        }

        // *** Event
        public event ItemChangedEventHandler ItemChanged;

        public LibExplorer()
        {
            m_layerBackground = new FlxGroup();
            m_layerCursorAtlas = new FlxGroup();
            m_layerAtlas = new FlxGroup();

            m_shellBackground = new FlxSprite(0, 0);
            m_shellBackground.createGraphic(FlxG.width, 32, Color.Beige);
            m_shellBackground.scrollFactor = Vector2.Zero;

            m_cursorLib = new FlxSprite();
            m_cursorLib.loadGraphic(FlxG.Content.Load<Texture2D>("bellero/editor/lib_cursor"), false, false, 16, 16);
            m_cursorLib.scrollFactor = Vector2.Zero;
            m_layerCursorAtlas.add(m_cursorLib);

            m_resourceLibrary = ResourcesLibrary.Instance;

            // Both read the tab and cursor indices, still 0 here, so the explorer opens on the
            // first item of the first tab.
            _positionatedLibCursor();
            _populateLayerAtlas();
        }

        protected void _onLibItemChanged()
        {
            if (ItemChanged != null)
                ItemChanged(this, EventArgs.Empty);
        }

        protected void _positionatedLibCursor()
        {
            Actor actor = m_resourceLibrary.GetTabActor(m_indexCursorTab, m_indexCursorPos);

            // Centers the cursor under the actor's scaled size: an actor at x 48, width 32, scale
            // 1 with the 16 pixel cursor gives x = 48 + 16 - 8 = 56, and y sits on the actor's
            // scaled bottom edge.
            float x = actor.x + actor.width * actor.scale * 0.5f - m_cursorLib.width * 0.5f;
            float y = actor.y + actor.height * actor.scale;

            m_cursorLib.x = x;
            m_cursorLib.y = y;
        }

        protected void _populateLayerAtlas()
        {
            // Integer division: with a TileStep of 16 this is 16 + 8 = 24.
            int X = GameVars.TileStep + (GameVars.TileStep / 2);
            int Y = 0;
            // Called before refilling so the previously shown tab's items are dropped.
            m_layerAtlas.destroy();

            m_resourceLibrary.PopulateLayer(m_layerAtlas, m_indexCursorTab, Y, X, 0, 0);
        }

        public bool onNewLayerSelected(string _layerName)
        {
            bool bLibChanged = false;

            int newTabIndex = _findTabIndexAssociateWithLayer(_layerName);
            // Only a found tab that differs from the current one changes anything; an unknown
            // layer (-1) or the same tab returns false with the selection untouched.
            if (m_indexCursorTab != newTabIndex && newTabIndex > -1)
            {
                m_indexCursorPos = 0;       // *** propose top item !
                m_indexCursorTab = newTabIndex;
                _populateLayerAtlas();
                bLibChanged = true;
                _positionatedLibCursor();
                // Raised last so handlers already see the new tab and cursor position.
                _onLibItemChanged();
            }

            return bLibChanged;
        }

        protected int _findTabIndexAssociateWithLayer(string _layerName)
        {
            int foundIndex = -1;
            for (int i = 0; i < m_resourceLibrary.Tabs.Count; i++)
            {
                // The first tab whose LinkedLayer matches wins; -1 is returned when none do.
                if (m_resourceLibrary.Tabs[i].LinkedLayer == _layerName)
                {
                    foundIndex = i;
                    break;
                }
            }

            return foundIndex;
        }

        public void showHideLayer(bool _visible)
        {
            m_bVisible = _visible;
            m_layerBackground.visible = _visible;
            m_layerAtlas.visible = _visible;
            m_layerCursorAtlas.visible = _visible;
        }

        public void update()
        {
            // Input is read only in edit mode, and _handleInput ignores it again while the
            // explorer is hidden.
            if (Editor.EditMode)
                _handleInput();
        }

        protected void _toggleShowHide()
        {
            showHideLayer(!m_bVisible);
        }

        public void toggleShowHide()
        {
            _toggleShowHide();
        }

        protected void _handleInput()
        {
            if (m_bVisible)
            {
                // Because of the else-if, right wins when both directions are pressed in one
                // frame. Movement stops at either end instead of wrapping, and the event fires
                // only when the position actually changes.
                if (InputManager.IsNewButtonPress(Buttons.DPadRight) || InputManager.IsNewButtonPress(Buttons.RightShoulder))
                {
                    if (m_indexCursorPos < m_resourceLibrary.GetTabActorNum(m_indexCursorTab) - 1)
                    {
                        m_indexCursorPos++;
                        _positionatedLibCursor();
                        _onLibItemChanged();
                    }
                }
                else if (InputManager.IsNewButtonPress(Buttons.DPadLeft) || InputManager.IsNewButtonPress(Buttons.LeftShoulder))
                {
                    if (m_indexCursorPos > 0)
                    {
                        m_indexCursorPos--;
                        _positionatedLibCursor();
                        _onLibItemChanged();
                    }
                }
            }
        }

        public FlxSprite instanciateSprite(string _friendly)
        {
            return m_resourceLibrary.InstanciateSprite(_friendly);
        }
        
        public Actor instanciateActor(string _friendly, Level _level)
        {
            return m_resourceLibrary.InstanciateActor(_friendly, _level);
        }

        public Actor getLibraryActor(string _friendlyName)
        {
            return m_resourceLibrary.GetLibraryActor(_friendlyName);
        }

        public Actor instanciateLibActor(Level _level)
        {            
            // Creates an actor from the item the cursor currently marks.
            return m_resourceLibrary.InstanciateLibActor(_level, m_indexCursorTab, m_indexCursorPos);
        }
    }
}
