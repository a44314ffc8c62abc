/*
 * Editor HUD that shows the current level's layers as a column of LayerSprite tiles on the right
 * edge of the screen and tracks which layer is selected. Input from update moves the selection
 * with the D-pad and switches, with B, between showing every layer and showing only the selected
 * one. It follows the editor's level lifecycle: it rebuilds the tiles when a level loads and drops
 * its selection references when the level is destroyed. The add, remove and overlap helpers act on
 * the selected layer's group in the editor's Level. LayerChanged is raised after every selection
 * change, including the reset after a level load.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using org.flixel;

using BELLERO.Util;
using BELLERO.Managers;

namespace BELLERO.editor
{
    class LayerExplorer
    {
#region public enum
    /// <summary>
    /// Starts as eLayerDisplay_All, the field's default value of 0.
    /// </summary>
    public enum eLayerDisplay
    {
        eLayerDisplay_All = 0,
        eLayerDisplay_Active,
    };
#endregion

#region accessor
    public FlxGroup Layer
    {
        get { return m_layerHud; }
    }

    public LayerSprite CurLayerSprite
    {
        get { return m_curLayerSprite; }
    }
#endregion

#region members
    // sprite buffer
    private float m_marginRight = 5;
    /// <summary>
    /// Tile column starts two tile steps below the top of the screen.
    /// </summary>
    private float m_marginTop = BELLERO.BTM.GameVars.TileStep * 2;
    /// <summary>
    /// Running y position for the next tile; reset to m_marginTop on each rebuild.
    /// </summary>
    private float m_cur_y = 0;
    private float m_marginInterLayer = 2;

    // display mode
    eLayerDisplay m_displayMode;

    private Editor m_editor;

    // layer
    FlxGroup m_layerHud;
    List<LayerSprite> m_layerSprites = null;
    LayerSprite m_curLayerSprite = null;
    /// <summary>
    /// Previous selection, kept so removeActorInOldLayer can act on the layer that was active
    /// before the last change.
    /// </summary>
    LayerSprite m_oldLayerSprite = null;
    /// <summary>
    /// Index into m_layerSprites; its list order is background layers, physics, player, then
    /// foreground layers.
    /// </summary>
    int m_curLayerSpriteId = 0;
#endregion

#region event
    public event LayerChangedEventHandler LayerChanged;
#endregion

    public LayerExplorer(Editor _editor)
    {
        m_layerSprites = new List<LayerSprite>(20);

        m_layerHud = new FlxGroup();
        m_editor = _editor;

        m_editor.LevelBeingDestroy += new EditorLevelBeingDestroy(_onLevelJustDestroyed);
        m_editor.LevelJustLoaded += new EditorLevelJustLoaded(_onLevelJustLoaded);

        // m_editor must be assigned before this call, because the rebuild reads m_editor.Level,
        // which must already exist.
        _rebuildLayer();
    }
#region public callback
    protected void _onLevelJustLoaded(object sender, EventArgs e)
    {
        // The references are cleared after the rebuild, so _layerChange(0) does not call
        // unselectAnim on a tile from the previous level. With a zero step it keeps the index the
        // rebuild chose, then applies the display mode and notifies listeners.
        _rebuildLayer();
        m_curLayerSprite = null;
        m_oldLayerSprite = null;
        _layerChange(0);
    }

    protected void _onLevelJustDestroyed(object sender, EventArgs e)
    {
        // Until the next level loads, the current-layer helpers must not be called, since they use
        // m_curLayerSprite without a null check.
        m_curLayerSprite = null;
        m_oldLayerSprite = null;
    }
#endregion

#region public service
    public void toggleShowHide()
    {
        m_layerHud.visible = !m_layerHud.visible;
    }

    public void removeActorInCurrentLayer(Actor _actor)
    {
        // Only removes the actor when the selected layer holds it; otherwise the call does
        // nothing.
        if (m_curLayerSprite.containsActor(_actor))
        {
            m_editor.Level.removeActorFromLayer(m_curLayerSprite.Layer, _actor, true);
        }
    }

    public void removeActorInOldLayer(Actor _actor)
    {
        if ((m_oldLayerSprite != null) && (m_oldLayerSprite.containsActor(_actor)))
        {
            m_editor.Level.removeActorFromLayer(m_oldLayerSprite.Layer, _actor, true);
        }
    }

    public void addActorInCurrentLayer(Actor _actor)
    {
        m_editor.Level.addActorToLayer(m_curLayerSprite.Layer, _actor);
    }

    public void overlapActorWithCurrentLayer(Actor _actor, SpriteCollisionEvent Collide)
    {
        // Passes 0.99 as the scale factor to the overlap utility for the selected layer's group.
        Utility.BelleroU_overlapWithScale_Garbage(
            m_curLayerSprite.Layer,
            _actor,
            Collide,
            0.99f
        );
    }

    public void updateContent()
    {
        _rebuildLayer();
    }
#endregion
    public void update()
    {
        _handleInput();
    }

    protected void _notifyOnLayerChanged()
    {
        if (LayerChanged != null)
        {
            LayerChanged(this, EventArgs.Empty);
        }
    }

#region Internal Use

    protected void _handleInput()
    {
        if (InputManager.IsNewButtonPress(Buttons.DPadDown))
        {
            // Down moves toward the foreground end of the list, up toward the background end, with
            // wrap-around in _layerChange.
            _layerChange(1);
        }
        else if (InputManager.IsNewButtonPress(Buttons.DPadUp))
        {
            _layerChange(-1);
        }

        if (InputManager.IsNewButtonPress(Buttons.B))
        {
            _toggleDisplay();
        }
    }

    /// <summary>
    /// Flips the mode. _updateDisplayMode below instead reapplies the current mode, for example
    /// after the selection moves.
    /// </summary>
    protected void _toggleDisplay()
    {
        switch (m_displayMode)
        {
            case eLayerDisplay.eLayerDisplay_All:
                _gotoActiveMode();
                break;
            case eLayerDisplay.eLayerDisplay_Active:
                _gotoAllVisibleMode();
                break;
            default:
                break;
        }
    }

    protected void _updateDisplayMode()
    {
        switch (m_displayMode)
        {
            case eLayerDisplay.eLayerDisplay_All:
                _gotoAllVisibleMode();
                break;
            case eLayerDisplay.eLayerDisplay_Active:
                _gotoActiveMode();
                break;
            default:
                break;
        }
    }

    protected void _gotoActiveMode()
    {
        m_displayMode = eLayerDisplay.eLayerDisplay_Active;
        _layersVisibility(true, false);
    }

    protected void _gotoAllVisibleMode()
    {
        m_displayMode = eLayerDisplay.eLayerDisplay_All;
        _layersVisibility(true, true);
    }

    protected void _layersVisibility(bool _bCurrentLayerVisible, bool _bAllOtherLayersVisible)
    {
        // Applies the other-layers setting to every tile, the selected one included. The lines
        // after the loop then restore the selected tile, so this order must stay; if it were
        // reversed, the loop would hide the selected layer again in active mode.
        foreach (LayerSprite sprite in m_layerSprites)
        {
            if (_bAllOtherLayersVisible)
            {
                sprite.unselectAnim();
            }
            else
            {
                sprite.unvisibleAnim();
            }
            _showHideLayerAndAllContent(sprite.Layer, _bAllOtherLayersVisible);
        }

        m_curLayerSprite.selectedAnim();
        _showHideLayerAndAllContent(m_curLayerSprite.Layer, _bCurrentLayerVisible);
    }

    protected void _showHideLayerAndAllContent(FlxGroup _layer, bool _bVisible)
    {
        // Only acts when the group's flag changes. Actors whose visibility was changed on their
        // own are not reset if the group already matches. Members that are not Actor are left
        // untouched.
        if (_layer.visible != _bVisible)
        {
            _layer.visible = _bVisible;
            for (int i = 0; i < _layer.members.Count; i++)
            {
                Actor actor = _layer.members[i] as Actor;
                if (actor != null)
                {
                    actor.visible = _bVisible;
                }
            }
        }
    }

    protected void _layerChange(int _sense)
    {
        m_curLayerSpriteId += _sense;

        // Wraps at both ends. For example, with 5 tiles, index 0 and a step of -1 gives 4, and
        // index 4 and a step of +1 gives 5, which wraps to 0. The list always holds at least the
        // physics and player tiles, so indexing is in range.
        if (m_curLayerSpriteId < 0)
        {
            m_curLayerSpriteId = m_layerSprites.Count - 1;
        }
        else if (m_curLayerSpriteId >= m_layerSprites.Count)
        {
            m_curLayerSpriteId = 0;
        }

        m_oldLayerSprite = m_curLayerSprite;
        m_curLayerSprite = m_layerSprites[m_curLayerSpriteId];
        if (m_oldLayerSprite != null)
        {
            m_oldLayerSprite.unselectAnim();
        }
        m_curLayerSprite.selectedAnim();
        _updateDisplayMode();

        // Raised after the visibility is updated, so listeners see the final state.
        _notifyOnLayerChanged();
    }

    protected void _rebuildLayer()
    {
        m_layerSprites.Clear();
        // The HUD group is destroyed and then filled again by _addLayerSprite, so old tiles do not
        // stay in it.
        m_layerHud.destroy();
        m_cur_y = m_marginTop;
        m_curLayerSpriteId = 0;

        foreach (BelleroGroup groupBackground in m_editor.Level.LayerBackGround)
        {
            _addLayerSprite(groupBackground, m_editor.Level.LayerBackGround, LayerSprite.eLayerType.eLayerType_Background);
            // Counts only background layers, so after the loop the index points at the physics
            // tile; with 3 background layers it is 3, and the physics layer is selected by
            // default.
            ++m_curLayerSpriteId;
        }
        // Physics and player get a null layer list, while background and foreground tiles keep a
        // reference to the list their group belongs to.
        _addLayerSprite(
            m_editor.Level.LayerPhysics, 
            null,
            LayerSprite.eLayerType.eLayerType_Physics
        );
        _addLayerSprite(m_editor.Level.LayerPlayer, null, LayerSprite.eLayerType.eLayerType_Player);
        foreach (BelleroGroup groupForeground in m_editor.Level.LayerForeGround)
        {
            _addLayerSprite(groupForeground, m_editor.Level.LayerForeGround, LayerSprite.eLayerType.eLayerType_Foreground);
        }

        m_curLayerSprite = m_layerSprites[m_curLayerSpriteId];
        m_curLayerSprite.selectedAnim();
    }

    protected LayerSprite _addLayerSprite(BelleroGroup _layer, List<BelleroGroup> _layerList, LayerSprite.eLayerType _layerType)
    {
        LayerSprite sprite = new LayerSprite(_layerType);
        sprite.selfInit();

        sprite.Layer = _layer;
        sprite.LayerList = _layerList;

        m_layerHud.add(sprite);
        m_layerSprites.Add(sprite);

        // Right-aligned with a 5-pixel margin. Each tile sits below the previous one with a
        // 2-pixel gap; for example, 16-pixel tiles starting at y 32 are placed at 32, 50, 68.
        sprite.x = FlxG.width - sprite.width - m_marginRight;

        sprite.y = m_cur_y;
        m_cur_y += sprite.height + m_marginInterLayer;

        return sprite;
    }

    /// <summary>
    /// Sets only the HUD tiles' visibility, not the level layers themselves; toggleShowHide flips
    /// the same flag.
    /// </summary>
    public void showHideLayer(bool _visible)
    {
        m_layerHud.visible = _visible;
    }

#endregion internal use

}
}
