/*
 * Drives the level editor's grid cursor. The left stick moves a tile-sized sprite, and a preview
 * actor taken from the library explorer follows it. Pressing A places a copy of that preview into
 * the current layer, after first erasing the non-player actors under it. Each move re-runs an
 * overlap test on the current layer: overlapped actors are tinted red and kept in m_listOverlaps
 * until the next move clears them. The triggers open a parameter menu or copy parameters into the
 * preview. The constructor subscribes to Editor.LevelJustLoaded, and many methods assume a preview
 * actor exists.
 */
using System;
using System.Collections.Generic;
using org.flixel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BELLERO.Util;
using Microsoft.Xna.Framework.Input;
using BELLERO.BTM;
using BELLERO.UI;

namespace BELLERO.editor
{
    class Cursor
    {
        public Actor CurActorCursor { get { return m_curActor; } }
        /// <summary>
        /// This is the first actor found by the last highlight pass, or null if nothing overlapped.
        /// </summary>
        public Actor ActorOverlapingFirst { get { if (m_listOverlaps.Count <= 0) return null; return m_listOverlaps[0]; } }
        public float X { get { return m_cursor.x; } }
        public float Y { get { return m_cursor.y; } }
        public bool TweakingActor { get { return m_editParamsActorMenu.Visible; } }

        private FlxSprite m_cursor;
        private Actor m_curActor;
        private FlxGroup m_refLayer;
        private Editor m_refEditor;
        /// <summary>
        /// Filled by the eraseOverlappingActor callback during a destructive overlap pass and
        /// emptied by _flushEraseList.
        /// </summary>
        private List<Actor> m_listToErase = new List<Actor>();
        /// <summary>
        /// Filled by actorOverlapsExisting, and its red tints are undone by _checkUnHilight before
        /// each move.
        /// </summary>
        private List<Actor> m_listOverlaps = new List<Actor>();

        private MenuActorParamEdit m_editParamsActorMenu;

        private eCursorDir m_lastDir;

        public enum eCursorMode
        {
            eCursorMode_Insert,
            eCursorMode_Delete,
        }

        public enum eCursorDir
        {
            eCursorDir_None,
            eCursorDir_Left,
            eCursorDir_Right,
            eCursorDir_Up,
            eCursorDir_Down,
        }

        private eCursorMode m_mode;
        /// <summary>
        /// Seconds the stick has been held since the last auto-repeat step; with the 0.25 s limit,
        /// holding the stick repeats the move about four times per second.
        /// </summary>
        private float m_timeThumbDown = 0.0f;
        private float m_maxTimeThumbDown = 0.25f;

        public Cursor(FlxGroup _layer, Editor _editor)
        {
            m_refLayer = _layer;
            m_refEditor = _editor;

            m_cursor = new FlxSprite();
            m_cursor.loadGraphic(FlxG.Content.Load<Texture2D>("bellero/editor/cursor_64"), false, false, 64, 64);
            // This scales the 64-pixel texture to one tile. For example, a TileStep of 32 gives a
            // scale of 0.5.
            m_cursor.scale = BELLERO.BTM.GameVars.TileStep / 64f;
            m_refLayer.add(m_cursor);

            m_editParamsActorMenu = new MenuActorParamEdit(m_refLayer);

            m_refEditor.LevelJustLoaded += _onLevelJustLoaded;
        }

        protected void _onLevelJustLoaded(object sender, EventArgs e)
        {
            // The preview actor is only recreated for editing, not when the loaded level is in
            // playable mode.
            if (!m_refEditor.Level.PlayableMode)
            {
                onLibItemChanged();
            }
        }

        public void toggleShowHide()
        {
            m_cursor.visible = !m_cursor.visible;
            // This assumes a preview actor exists, since m_curActor is not null-checked here.
            m_curActor.visible = !m_curActor.visible;
        }

        public void update()
        {
            // While the parameter menu is open it takes all input, so the cursor neither moves nor
            // places anything.
            if (m_editParamsActorMenu.Visible)
            {
                m_editParamsActorMenu.update();
                return;
            }

            bool bUpdateParams = false;
            bool bUpdatePosition = false;

            if (InputManager.IsNewButtonPress(Buttons.RightTrigger) && !InputManager.IsAnyStick())
            {
                // The right trigger edits the first overlapped actor if there is one, and
                // otherwise the preview. It is ignored while any stick is moved, because the
                // trigger also speeds up stick repeat.
                m_editParamsActorMenu.tweakActor(ActorOverlapingFirst != null ? ActorOverlapingFirst : CurActorCursor);
            }

            if (InputManager.IsNewButtonPress(Buttons.LeftTrigger))
            {
                // copy
                if (ActorOverlapingFirst != null && CurActorCursor != null)
                {
                    _copyParams(ActorOverlapingFirst, CurActorCursor);
                }
                else
                {
                    // The red flash signals that a copy needs both an overlapped actor and a
                    // preview.
                    FlxG.flash.start(Color.Red);
                }
            }

            // When several directions are held at once, the priority order is down, left, right,
            // then up.
            if (InputManager.IsButtonDown(Buttons.LeftThumbstickDown))
            {
                m_lastDir = eCursorDir.eCursorDir_Down;
            }
            else if (InputManager.IsButtonDown(Buttons.LeftThumbstickLeft))
            {
                m_lastDir = eCursorDir.eCursorDir_Left;
            }
            else if (InputManager.IsButtonDown(Buttons.LeftThumbstickRight))
            {
                m_lastDir = eCursorDir.eCursorDir_Right;
            }
            else if (InputManager.IsButtonDown(Buttons.LeftThumbstickUp))
            {
                m_lastDir = eCursorDir.eCursorDir_Up;
            }
            else
            {
                m_lastDir = eCursorDir.eCursorDir_None;
            }

            if (m_lastDir != eCursorDir.eCursorDir_None)
            {
                m_timeThumbDown += FlxG.elapsed;
                // Holding the right trigger quarters the repeat delay, for example from 0.25 s to
                // 0.0625 s.
                if (m_timeThumbDown > m_maxTimeThumbDown * (InputManager.IsButtonDown(Buttons.RightTrigger) ? 0.25f : 1f))
                {
                    bUpdateParams = true;
                    m_timeThumbDown = 0.0f;
                }
            }
            else
            {
                m_timeThumbDown = 0.0f;
            }

            // A fresh stick press moves at once, while a held stick moves on each repeat. The
            // else-if chain allows only one tile step per frame.
            if (InputManager.IsNewButtonPress(Buttons.LeftThumbstickLeft)
                || (bUpdateParams && m_lastDir == eCursorDir.eCursorDir_Left))
            {
                m_cursor.x -= BELLERO.BTM.GameVars.TileStep;
                _synchronizeCurInstanceWithCursor();
                bUpdatePosition = true;
            }
            else if (InputManager.IsNewButtonPress(Buttons.LeftThumbstickRight)
                || (bUpdateParams && m_lastDir == eCursorDir.eCursorDir_Right))
            {
                m_cursor.x += BELLERO.BTM.GameVars.TileStep;
                _synchronizeCurInstanceWithCursor();
                bUpdatePosition = true;
            }
            else if (InputManager.IsNewButtonPress(Buttons.LeftThumbstickUp)
                || (bUpdateParams && m_lastDir == eCursorDir.eCursorDir_Up))
            {
                m_cursor.y -= BELLERO.BTM.GameVars.TileStep;
                _synchronizeCurInstanceWithCursor();
                bUpdatePosition = true;
            }
            else if (InputManager.IsNewButtonPress(Buttons.LeftThumbstickDown)
                || (bUpdateParams && m_lastDir == eCursorDir.eCursorDir_Down))
            {
                m_cursor.y += BELLERO.BTM.GameVars.TileStep;
                _synchronizeCurInstanceWithCursor();
                bUpdatePosition = true;
            }

            if (InputManager.IsNewButtonPress(Buttons.X))
            {
                _toggleMode();
            }

            int tmp;

            // If the cursor leaves the visible area after a move, the main player is shifted by
            // one tile instead. Otherwise the cursor snaps to the first fully visible column; with
            // scroll.X at -100 and a width of 32, tmp becomes (int)(100/32) = 3 and x becomes 96.
            if (m_cursor.x < -FlxG.scroll.X)
            {
                tmp = (int)(-FlxG.scroll.X / m_cursor.width);
                if (bUpdatePosition)
                {
                    m_refEditor.Level.MainPlayer.x -= BELLERO.BTM.GameVars.TileStep;
                }
                else
                {
                    m_cursor.x = tmp * m_cursor.width;
                }
                _synchronizeCurInstanceWithCursor();
            }
            else if ((m_cursor.x + m_cursor.width) > (FlxG.width - FlxG.scroll.X))
            {
                // This is the last column that still fits on screen. For example, with a screen
                // width of 640, scroll.X at -100 and a width of 32, (708/32) truncates to 22,
                // giving x = 704.
                tmp = (int)((FlxG.width - FlxG.scroll.X - m_cursor.width) / m_cursor.width);
                if (bUpdatePosition)
                {
                    m_refEditor.Level.MainPlayer.x += BELLERO.BTM.GameVars.TileStep;
                }
                else
                {
                    m_cursor.x = tmp * m_cursor.width;
                }
                _synchronizeCurInstanceWithCursor();
            }

            if (m_cursor.y < -FlxG.scroll.Y)
            {
                tmp = (int)(-FlxG.scroll.Y / m_cursor.width);
                if (bUpdatePosition)
                {
                    m_refEditor.Level.MainPlayer.y -= BELLERO.BTM.GameVars.TileStep;
                }
                else
                {
                    m_cursor.y = tmp * m_cursor.height;
                }
                _synchronizeCurInstanceWithCursor();
            }
            else if ((m_cursor.y + m_cursor.height) > (FlxG.height - FlxG.scroll.Y))
            {
                tmp = (int)((FlxG.height - FlxG.scroll.Y - m_cursor.height) / m_cursor.height);
                if (bUpdatePosition)
                {
                    m_refEditor.Level.MainPlayer.y += BELLERO.BTM.GameVars.TileStep;
                }
                else
                {
                    m_cursor.y = tmp * m_cursor.height;
                }
                _synchronizeCurInstanceWithCursor();
            }

            // A new press places once. Holding A also places on every frame in which the cursor
            // moved, which paints a trail of actors.
            bool bActivate = InputManager.IsNewButtonPress(Buttons.A);
            bool bActivateQuick = InputManager.IsButtonDown(Buttons.A);
            if (bActivate || (bActivateQuick && bUpdatePosition != false))
            {
                // This erase runs in both modes, so in delete mode pressing A only removes the
                // non-player actors under the preview.
                _checkOverlaps(true);

                if (m_mode == eCursorMode.eCursorMode_Insert)
                {
                    float x = m_curActor.x;
                    float y = m_curActor.y;

                    m_curActor.visible = true;
                    Actor instance = m_refEditor.instanciateActorUnderCursor(m_curActor, x, y);
                    if (instance.Material == Actor.eActorMaterial.eActorMaterial_UnbreakableAutoAnim)
                    {
                        // Ground is recomputed after a placement only for UnbreakableAutoAnim
                        // actors.
                        m_refEditor.Level.recomputeGround();
                    }
                    // The preview is removed and added back to the current layer after the new
                    // instance is created, and it is then tinted gray because it now sits on that
                    // instance.
                    m_refEditor.LayerExplorer.removeActorInCurrentLayer(m_curActor);
                    m_refEditor.LayerExplorer.addActorInCurrentLayer(m_curActor);
                    _actorOverlapsFeedBack(true);
                }
            }
        }

        protected void _copyParams(Actor _source, Actor _dest)
        {
            // Each destination behaviour receives copyParametersValue from every source behaviour,
            // so two behaviours on each side mean four calls. Which values actually transfer is up
            // to copyParametersValue.
            foreach (Behaviour behaviSource in _source.Behaviours)
            {
                foreach (Behaviour behaviDest in _dest.Behaviours)
                {
                    behaviDest.copyParametersValue(behaviSource);
                }
            }
        }

        protected void _toggleMode()
        {
            if (m_mode == eCursorMode.eCursorMode_Insert)
            {
                // In delete mode the preview is hidden, and it is shown again when switching back
                // to insert mode.
                m_curActor.visible = false;
                m_mode = eCursorMode.eCursorMode_Delete;
            }
            else if (m_mode == eCursorMode.eCursorMode_Delete)
            {
                m_curActor.visible = true;
                m_mode = eCursorMode.eCursorMode_Insert;
            }
        }

        public void setMode(eCursorMode _mode)
        {
            if (m_mode != _mode)
            {
                // This does nothing when the mode is unchanged, and the preview is visible only in
                // insert mode.
                m_curActor.visible = (_mode == eCursorMode.eCursorMode_Insert);
                m_mode = _mode;
            }
        }

        protected void _synchronizeCurInstanceWithCursor()
        {
            if (m_curActor != null)
            {
                // Old highlights are cleared before moving, so only actors under the new position
                // end up red.
                _checkUnHilight();
                m_curActor.x = m_cursor.x;
                // The bottom edges are aligned so that tall actors extend upward. For example,
                // with the cursor at y 128 and height 64, an actor of height 128 is placed at y
                // 64.
                m_curActor.y = m_cursor.y + m_cursor.height - m_curActor.height;
                _checkOverlaps(false);

            }
            // The editor's info text is refreshed even when there is no preview actor.
            m_refEditor.updateInfoText();
        }

        protected void _checkUnHilight()
        {
			foreach (Actor act in m_listOverlaps) {
				act.color = Microsoft.Xna.Framework.Color.White;
			}
            m_listOverlaps.Clear();
        }

        protected void _checkOverlaps(bool _destroyOverlapping)
        {
            // The preview's tint is reset to white before either pass. A destructive pass returns
            // early, so it never highlights anything.
            _actorOverlapsFeedBack(false);

            if (_destroyOverlapping)
            {
                m_refEditor.LayerExplorer.overlapActorWithCurrentLayer(m_curActor, eraseOverlappingActor);
                _flushEraseList();
                return;
            }

            m_refEditor.LayerExplorer.overlapActorWithCurrentLayer(m_curActor, actorOverlapsExisting);
        }

        public bool eraseOverlappingActor(object _object, FlxSpriteCollisionEvent _sce)
        {
            Actor actor = _sce.Object1 as Actor;
            // Player actors are never queued for erasing. Returning true lets the overlap test
            // carry on with other actors.
            if (actor.Material != Actor.eActorMaterial.eActorMaterial_Player)
            {
                m_listToErase.Add(actor);
            }
            return true;
        }

        protected void _flushEraseList()
        {
            // Ground is recomputed once, after all removals, if any erased actor was
            // UnbreakableAutoAnim.
            bool bNeedReCalcGround = false;
            foreach (Actor actor in m_listToErase)
            {
                if (actor.Material == Actor.eActorMaterial.eActorMaterial_UnbreakableAutoAnim)
                {
                    bNeedReCalcGround = true;
                }
                m_refEditor.LayerExplorer.removeActorInCurrentLayer(actor);
            }
            m_listToErase.Clear();
            if (bNeedReCalcGround)
            {
                m_refEditor.Level.recomputeGround();
            }
        }

        public void showHide(bool _visible)
        {
            if (_visible)
            {
                onLibItemChanged();
            }
            else
            {
                // Hiding removes the preview from its layer, kills it and clears the reference,
                // and showing it again builds a new preview.
                if (!_visible && m_curActor != null)
                {
                    m_refEditor.LayerExplorer.removeActorInCurrentLayer(m_curActor);
                    m_curActor.kill();
                    m_curActor = null;
                }
            }
        }

        public void onLibItemChanged()
        {
            if (m_curActor != null)
            {
                // The old preview is only removed from its layer here, not killed.
                m_refEditor.LayerExplorer.removeActorInCurrentLayer(m_curActor);
            }
            m_curActor = m_refEditor.LibExplorer.instanciateLibActor(m_refEditor.Level);
            // A scroll factor of one makes the preview move with the level.
            m_curActor.scrollFactor = Vector2.One;
            m_refEditor.LayerExplorer.addActorInCurrentLayer(m_curActor);

            // A new preview forces insert mode so that it becomes visible.
            if (m_mode == eCursorMode.eCursorMode_Delete)
            {
                _toggleMode();
            }

            _synchronizeCurInstanceWithCursor();
        }

        protected void _actorOverlapsFeedBack(bool _overlap)
        {
            if (_overlap)
            {
                m_curActor.color = Microsoft.Xna.Framework.Color.Gray;
            }
            else
            {
                m_curActor.color = Microsoft.Xna.Framework.Color.White;
            }
        }

        public bool actorOverlapsExisting(object _object, FlxSpriteCollisionEvent _sce)
        {
            Actor actor = _sce.Object1 as Actor;
            m_listOverlaps.Add(actor);
            // Each overlapped actor is recorded and tinted red, and returning true lets the test
            // report further actors.
            actor.color = Microsoft.Xna.Framework.Color.Red;
            return true;
        }

        public void reinit()
        {
            // Only the erase list is cleared here; highlights and the preview are left as they
            // are.
            m_listToErase.Clear();
        }

        public void onLayerChanged()
        {
            if (m_curActor != null)
            {
                _checkUnHilight();
                // The preview moves from the old layer to the current one, and overlaps are then
                // re-checked against the new layer.
                m_refEditor.LayerExplorer.removeActorInOldLayer(m_curActor);
                m_refEditor.LayerExplorer.addActorInCurrentLayer(m_curActor);
                _checkOverlaps(false);
            }
        }
    }
}
