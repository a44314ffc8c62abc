/*
 * Draws a group of actors in a sorted order instead of list order when special sorted rendering is
 * on. Each frame in online-content mode, the update pass clears a grid a little larger than the
 * screen. It then places every visible member and the unbreakable blocs of the level's collision
 * grid into the cells they cover. Render walks that grid line by line, drawing each actor once and
 * holding back actors that still reach into the line above. Outside that mode the grid is filled
 * during render instead, and with sorting off every pass falls back to FlxGroup. Actors flagged to
 * render over all are kept apart and drawn last.
 */
using System;
using System.Collections.Generic;
using org.flixel;
using BELLERO.BTM;
using BELLERO.Managers.BTM;

namespace BELLERO
{
	public class BelleroGroup : FlxGroup
	{
		// Special rendering.
		private FlxSprite						m_fullScreenAlignedQuad;
		/// <summary>
		/// Actors flagged RenderOverall; they never enter the grid and are drawn after it.
		/// </summary>
		private List<Actor>						m_renderingOverAllList;
		/// <summary>
		/// Scratch cell range of the actor being placed by _addRenderingElement, inclusive on both
		/// ends.
		/// </summary>
		private int								m_idColResBeg;
		private int								m_idColResEnd;
		private int								m_idLineResBeg;
		private int								m_idLineResEnd;
		/// <summary>
		/// Half a tile, subtracted from the quad's position so the quad, one tile larger than the
		/// screen, reaches half a tile past every screen edge; actors overlapping the quad count as
		/// on screen.
		/// </summary>
		private float							m_fullscreenQuadMargin = GameVars.TileStep * 0.5f;
		/// <summary>
		/// Indexed [line, column, slot]; each cell holds up to m_renderingGridLayerNum actors, with
		/// the filled count per cell kept in m_renderingGridLayerCount.
		/// </summary>
		private Actor[,,]						m_renderingGrid;
		private int[,]							m_renderingGridLayerCount;
		private int								m_renderingGridColNum;
		private int								m_renderingGridLineNum;
		private int								m_renderingGridLayerNum;
		/// <summary>
		/// World position of grid cell (0,0), snapped to whole tiles four tiles above and to the
		/// left of the view.
		/// </summary>
		private int								m_topMargin;
		private int								m_leftMargin;
		/// <summary>
		/// Count of actors placed in at least one cell, and count of actors drawn by _renderActor.
		/// </summary>
		private int								m_numActorToRender;
		private int								m_numActorRendered;
		private BELLEROLayerType					m_belleroLayerType = BELLEROLayerType.BELLEROLayerType_None;
		private Level							m_level;
		protected bool							m_bSpecialSortedRendering;
		public BELLEROLayerType LayerType { get { return m_belleroLayerType;	} set { m_belleroLayerType = value;	} }
		/// <summary>
		/// Needed to poll the collision grid; while null only group members are placed.
		/// </summary>
		public Level LevelOwner { set { m_level = value; } }
		
		public enum BELLEROLayerType
		{
			BELLEROLayerType_None,
			BELLEROLayerType_Portal,
			BELLEROLayerType_Player,
			BELLEROLayerType_Background,
			BELLEROLayerType_Foreground,
			BELLEROLayerType_PieceProjection,
			BELLEROLayerType_BlocDelimiter,
			BELLEROLayerType_PassiveIsoRendering,
			BELLEROLayerType_ActiveIsoRendering,
			BELLEROLayerType_Physics,
			BELLEROLayerType_ParticleEffects,
			BELLEROLayerType_PostProcess,
			BELLEROLayerType_Vignettage,
			BELLEROLayerType_Hud,
		};

		public bool SpecialSortRendering
		{
			get
			{
				return m_bSpecialSortedRendering;
			}
			// Turning sorting on allocates the quad and the grid. Columns and lines are the screen
			// size in tiles plus 8, four tiles of slack on each side matching the margins set in
			// _initRenderingBounds. For example, a 640-wide screen with a tile step of 32 gives 20
			// + 8 = 28 columns. Turning it off keeps the arrays.
			set
			{	// Can be set before GameMode has been initialized.
				m_bSpecialSortedRendering = value;
				if(m_bSpecialSortedRendering)
				{
					m_fullScreenAlignedQuad = new FlxSprite();
					int tileStep = GameVars.TileStep;
					m_fullScreenAlignedQuad.createGraphic(FlxG.width + tileStep, FlxG.height + tileStep, Microsoft.Xna.Framework.Color.Yellow);

					m_fullScreenAlignedQuad.alpha = 0.5f;
					m_renderingOverAllList = new List<Actor>(20);

					m_renderingGridColNum =(int)(FlxG.width * GameVars.OneOverTileStep) + 8;
					m_renderingGridLineNum = (int)(FlxG.height*GameVars.OneOverTileStep) + 8;
					// A cell keeps at most five actors; further ones are not stored in that cell.
					m_renderingGridLayerNum = 5;
                    m_renderingGrid = new Actor[m_renderingGridLineNum, m_renderingGridColNum, m_renderingGridLayerNum]; // Elem grid.
					m_renderingGridLayerCount = new int[m_renderingGridLineNum, m_renderingGridColNum];    // Number of each elem.
				}
			}
		}

		/// <summary>
		/// In online-content mode outside editing, unbreakable actors stay out of the member list,
		/// because the update pass reads them from the level's collision grid. The slime drop is
		/// added anyway but flagged, so that updateMembers does not place it a second time. The
		/// other unbreakables only get their hulls refreshed. Every other actor is added as is.
		/// </summary>
		public void addActor(Actor _actor, bool _bEdit)
		{
			bool bMustAdd = true;

			// We must not add blocs that are presents in collision grid.
			if(GameVars.GameMode() == GameMode.GameMode_OnlineContent)
			{
				if(!_bEdit)
				{
					if( _actor.Material == Actor.eActorMaterial.eActorMaterial_Unbreakable
					  || _actor.Material == Actor.eActorMaterial.eActorMaterial_UnbreakableAutoAnim)
					{	// Slime extraction.
						if(_actor.FriendlyName == "groundsDRY_slimeDrop")
						{
							_actor.addFlag(Actor.eSpecialFlag.eSpecialFlag_AvoidRenderTwice);
							add(_actor);
						}
						else
						{
							_actor.refreshHulls();
						}
						bMustAdd = false;
					}
				}
			}
			if(bMustAdd)
			{
				add(_actor);
			}
		}

		/// <summary>
		/// Rebuilds the rendering grid like updateMembers but calls update on no actor, placing
		/// members first and collision-grid blocs second. Outside online-content mode it does
		/// nothing.
		/// </summary>
		public void alwaysUpdate()
		{
			if(GameVars.GameMode() == GameMode.GameMode_OnlineContent)
			{
				if(m_bSpecialSortedRendering)
				{
					// Clear rendering lists./
					m_numActorToRender = 0;
					m_numActorRendered = 0;
					Array.Clear(m_renderingGrid, 0, m_renderingGridColNum * m_renderingGridLineNum * m_renderingGridLayerNum);
					Array.Clear(m_renderingGridLayerCount, 0, m_renderingGridColNum * m_renderingGridLineNum);
					_initRenderingBounds();

					FlxBasic l_object;
					for(int i=0, imax=this.members.Count; i<imax; ++i)
					{
						l_object = members[i] as FlxBasic;
						Actor l_actor = l_object as Actor;
						if(l_actor != null && l_actor.exists && l_actor.visible)
						{
							if(l_actor.AlwaysVisible || Util.Utility.IsActorsVisualOverlappingFast(l_actor, m_fullScreenAlignedQuad))
							{
								_addRenderingElement(l_actor);
							}
						}
					}
					
					if(m_level != null)
					{
						BlocManager l_blockManager = m_level.BlocManager;
						int l_blocXmin=0, l_blocXmax=0, l_blocYmin=0, l_blocYmax=0;
						l_blockManager.getPointGridLocationClamped(m_fullScreenAlignedQuad.x, m_fullScreenAlignedQuad.y, out l_blocXmin, out l_blocYmin);
						l_blockManager.getPointGridLocationClamped(m_fullScreenAlignedQuad.x + m_fullScreenAlignedQuad.width + GameVars.TileStep, m_fullScreenAlignedQuad.y + m_fullScreenAlignedQuad.height, out l_blocXmax, out l_blocYmax);

						Actor l_actorColl = null;
						for(int y=l_blocYmax;y <= l_blocYmin;++y)
						{				
							for(int x=l_blocXmin; x<l_blocXmax; ++x)
							{
								l_actorColl = l_blockManager.getActorInBlocSlot(y, x , false);
								if(l_actorColl != null)
								{
									if( l_actorColl.Material == Actor.eActorMaterial.eActorMaterial_Unbreakable
										|| l_actorColl.Material == Actor.eActorMaterial.eActorMaterial_UnbreakableAutoAnim)
									{
										_addRenderingElement(l_actorColl);
									}
								}
							}
						}
					}
				}
				else
				{
					// otherwise default behavior.
					base.updateMembers();
				}
			}
		}

		/// <summary>
		/// Update pass. In online-content mode with sorting on, it clears the grid and places
		/// unbreakable blocs from the collision grid, skipping these in edit mode. It then updates
		/// each active member and places each visible on-screen one, so render only draws the
		/// result. Blocs are placed first and so take the lower slots of a cell, which are drawn
		/// first within that cell.
		/// </summary>
		protected override void updateMembers()
		{
			// Special sorted rendering.
			if(GameVars.GameMode() == GameMode.GameMode_OnlineContent)
			{
				if(m_bSpecialSortedRendering)
				{
					m_numActorToRender = 0;
					m_numActorRendered = 0;
					// Array.Clear on a multi-dimensional array takes the total element count,
					// hence the product of all dimensions.
					Array.Clear(m_renderingGrid, 0, m_renderingGridColNum * m_renderingGridLineNum * m_renderingGridLayerNum);
					Array.Clear(m_renderingGridLayerCount, 0, m_renderingGridColNum * m_renderingGridLineNum);
					_initRenderingBounds();

					// Poll items in collision grid.
					if(m_level != null && m_level.Mode != Level.eLevelMode.eLevelMode_Edit)
					{
						BlocManager l_blockManager = m_level.BlocManager;
						int l_blocXmin=0, l_blocXmax=0, l_blocYmin=0, l_blocYmax=0;
						l_blockManager.getPointGridLocationClamped(m_fullScreenAlignedQuad.x, m_fullScreenAlignedQuad.y, out l_blocXmin, out l_blocYmin);
						l_blockManager.getPointGridLocationClamped(m_fullScreenAlignedQuad.x + m_fullScreenAlignedQuad.width + GameVars.TileStep, m_fullScreenAlignedQuad.y + m_fullScreenAlignedQuad.height, out l_blocXmax, out l_blocYmax);

						Actor l_actorColl = null;
						for(int y=l_blocYmax;y <= l_blocYmin;++y)
						{				
							for(int x=l_blocXmin; x<l_blocXmax; ++x)
							{
								l_actorColl = l_blockManager.getActorInBlocSlot(y, x , false);
								if(l_actorColl != null)
								{
									if( l_actorColl.Material == Actor.eActorMaterial.eActorMaterial_Unbreakable
									|| l_actorColl.Material == Actor.eActorMaterial.eActorMaterial_UnbreakableAutoAnim)
									{
										_addRenderingElement(l_actorColl);
									}
								}
							}
						}
					}

					// Then poll items in BELLEROGroup list.
					Actor l_actor;
					for(int i=0, imax=this.members.Count; i<imax; ++i)
					{
						l_actor = members[i] as Actor;
						if(l_actor != null && l_actor.exists)
						{
							if(l_actor.active)
							{
								l_actor.update();
							}

							if(l_actor.visible)
							{
								if(l_actor.AlwaysVisible || Util.Utility.IsActorsVisualOverlappingFast(l_actor, m_fullScreenAlignedQuad))
								{
									// Avoid adding twice: eg groundsDRY_slimeDrop
									if(!l_actor.hasFlag(Actor.eSpecialFlag.eSpecialFlag_AvoidRenderTwice))
									{
										_addRenderingElement(l_actor);
									}
								}
							}
						}
					}
				}
				else
				{
					// otherwise default behavior.
					base.updateMembers();
				}
			}
			else
			{
				base.updateMembers();
			}
		}

		/// <summary>
		/// In online-content mode the grid was filled by the update pass and is only drawn here. In
		/// other modes it is cleared and filled from the members just before drawing, without
		/// collision-grid blocs.
		/// </summary>
		public override void render(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
		{
			// For wm we use special rendering system.
			if(m_bSpecialSortedRendering)
			{
				if(GameVars.GameMode() == GameMode.GameMode_OnlineContent)
				{
					_renderRenderingList(spriteBatch);
				}
				else
				{
					// Clear rendering lists./
					m_numActorToRender = 0;
					m_numActorRendered = 0;
					Array.Clear(m_renderingGrid, 0, m_renderingGridColNum * m_renderingGridLineNum * m_renderingGridLayerNum);
					Array.Clear(m_renderingGridLayerCount, 0, m_renderingGridColNum * m_renderingGridLineNum);

					// Compute rendering list.
					_computeRenderingList();

					// Render rendering list.
					_renderRenderingList(spriteBatch);
				}
			}
			else
			{	// Otherwise default behavior.
				base.render(spriteBatch);
			}
		}

		protected void _computeRenderingList()
		{
			// Get rendering bounds.
			_initRenderingBounds();

			// Rendering sorted per column/lines with special cases.
			_myOverlapOldSchool();
		}

		/// <summary>
		/// Moves the quad to the camera; scroll is the negative of the view position, so -scroll is
		/// the view's top-left. Each margin is that position in whole tiles minus four. For
		/// example, scroll.Y = -100 with a tile step of 32 gives (int)3.125 - 4 = -1, so
		/// m_topMargin = -32. It also empties the over-all list, so it must run before actors are
		/// placed.
		/// </summary>
		protected void _initRenderingBounds()
		{
			m_fullScreenAlignedQuad.x = -FlxG.scroll.X - m_fullscreenQuadMargin;
			m_fullScreenAlignedQuad.y = -FlxG.scroll.Y - m_fullscreenQuadMargin;
			m_renderingOverAllList.Clear();
			m_topMargin = (int)(-FlxG.scroll.Y*GameVars.OneOverTileStep) - 4;
			m_topMargin *= GameVars.TileStep;
			m_leftMargin = (int)(-FlxG.scroll.X*GameVars.OneOverTileStep) - 4;
			m_leftMargin *= GameVars.TileStep;
		}

		/// <summary>
		/// Collision-callback shaped overload: places the event's first object and returns false.
		/// </summary>
		protected bool _addRenderingElement(Object _object, FlxSpriteCollisionEvent _sce)
		{
			_addRenderingElement(_sce.Object1 as Actor);
			return false;
		}

		/// <summary>
		/// Places every visible member that is always visible or overlaps the quad.
		/// </summary>
		protected void _myOverlapOldSchool()
		{
			// OldSchool
			Actor l_object = null;
			for(int i = 0; i < members.Count; i++)
			{
				l_object = members[i] as Actor;
				if(l_object != null && l_object.exists && l_object.visible)
				{
					if(l_object.AlwaysVisible || Util.Utility.IsActorsVisualOverlappingFast(l_object, m_fullScreenAlignedQuad))
					{
						_addRenderingElement(l_object);
					}
				}
			}
		}

		protected void _addRenderingElement(Actor a)
		{
			float l_bottomOffset = 1.5f;
			float l_topOffset = 5.5f;
			if(a!=null && a.exists && a.visible)
			{
				a.addFlag(Actor.eSpecialFlag.eSpecialFlag_NotRenderedYet);
				if(a.hasFlag(Actor.eSpecialFlag.eSpecialFlag_RenderOverall))
				{
					m_renderingOverAllList.Add(a);
				}
				else
				{
					m_idLineResBeg = (int)((a.y + l_topOffset - m_topMargin) * GameVars.OneOverTileStep);
					m_idLineResEnd = (int)((a.y + a.height - l_topOffset - m_topMargin) * GameVars.OneOverTileStep);
					m_idColResBeg = (int)((a.x + l_bottomOffset - m_leftMargin) * GameVars.OneOverTileStep);
					m_idColResEnd = (int)((a.x + a.width - l_bottomOffset - m_leftMargin) * GameVars.OneOverTileStep);

					if(m_idLineResBeg == m_idLineResEnd)
					{
						a.addFlag(Actor.eSpecialFlag.eSpecialFlag_AlignedWithGrid);
					}
					else
					{
						a.removeFlag(Actor.eSpecialFlag.eSpecialFlag_AlignedWithGrid);
					}
					bool bRender = false;
					for(int l=m_idLineResBeg; l<=m_idLineResEnd; ++l)
					{
						for(int c=m_idColResBeg; c<=m_idColResEnd; ++c)
						{
							// Cells outside the grid are skipped, and a full cell drops the actor
							// for that cell only; the actor still counts as to-render if any cell
							// took it.
							if(l >= 0 && l < m_renderingGridLineNum 
								&& c >= 0 && c < m_renderingGridColNum)
							{
								int l_cellIdx = m_renderingGridLayerCount[l,c];
								if(l_cellIdx < m_renderingGridLayerNum)
								{
									m_renderingGrid[l, c, l_cellIdx] = a;
									l_cellIdx++;
									bRender = true;
									m_renderingGridLayerCount[l,c] = l_cellIdx;
								}
							}
						}
					}
					if(bRender)
					{
						m_numActorToRender++;
					}
				}
			}
		}

		/// <summary>
		/// True when the actor's bottom edge lies exactly on a tile boundary.
		/// </summary>
		protected bool _isAlignedWithGrid(Actor _actor)
		{
			return ((_actor.y + _actor.height)%GameVars.TileStep == 0.0f);
		}

		protected bool _isNotAlignedActorPresentOnTopOfCell(Actor _actor, int _cellLi, int _cellCo)
		{
			_cellLi--;
			if(_cellLi >= 0)
			{
				int l_numActor = m_renderingGridLayerCount[_cellLi, _cellCo];
				Actor l_actor = null;
				for(int i=0; i<l_numActor; ++i)
				{
					l_actor = m_renderingGrid[_cellLi, _cellCo, i];
					if(l_actor != null && l_actor.Equals(_actor))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Walks lines from the last to the first and, within each, columns from last to first.
		/// Aligned actors are drawn at once. A not-yet-drawn multi-line actor that also occupies
		/// the line above ends the column scan after this cell, and the walk moves to that upper
		/// line. One that does not is drawn, and the walk restarts from the last line. Drawn actors
		/// are skipped by their flag, so every restart draws at least one new actor and the walk
		/// ends.
		/// </summary>
		protected void _renderRenderingList(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
		{
			Actor l_actor;
			int l_numActor;

			int lineNumComp = m_renderingGridLineNum - 1;
			int colNumComp = m_renderingGridColNum - 1;
			int l=lineNumComp; int c = colNumComp;
			bool bRestartCol = false, bRestartLine = false, bRestarted = false;

			while(l >= 0)
			{
				c = colNumComp;
				bRestartCol = false;
				bRestartLine = false;
				bRestarted = false;
				for(c=colNumComp; !bRestartCol && c>=0; --c)
				{
					l_numActor = m_renderingGridLayerCount[l,c];
					
					if(l_numActor > 0)
					{
						// Render the element if aligned with grid OR this element was not rendered yet.
						for(int i=0; i<l_numActor; ++i)
						{
							l_actor = m_renderingGrid[l, c, i];
							if(l_actor.hasFlag(Actor.eSpecialFlag.eSpecialFlag_AlignedWithGrid))
							{
								_renderActor(l_actor, spriteBatch);
							}
							else if(l_actor.hasFlag(Actor.eSpecialFlag.eSpecialFlag_NotRenderedYet))
							{
								// Just render item which is not present on top of any other elements.
								if(_isNotAlignedActorPresentOnTopOfCell(l_actor, l, c))
								{
									bRestartCol = true;
									bRestartLine = true;
								}
								else
								{
									if(_renderActor(l_actor, spriteBatch))
									{
										bRestarted = true;
										bRestartCol = true;
									}
								}
							}
						}
					}
				}
				// Moving up wins over a restart when both happened on the same line.
				if(bRestartLine) 
				{	// Go on with the upper line.
					c = colNumComp; 
					l--; 
				}
				else if(bRestarted) 
				{	// New elements have been rendered: re-render all, keeping the initial rendering order.
					l = lineNumComp;
					c = colNumComp; 
				} 
				else 
				{	// Render next line (upper one), because elements on this line have all been rendered.
					l--; 
				}
			}

			// Renders overall elements.
			if(m_renderingOverAllList.Count > 0) 
			{
				// Over-all actors are drawn after the whole grid, so they land on top of it.
				foreach(Actor over in m_renderingOverAllList)
				{
					if(over.hasFlag(Actor.eSpecialFlag.eSpecialFlag_NotRenderedYet))
					{
						over.render(spriteBatch);
						over.removeFlag(Actor.eSpecialFlag.eSpecialFlag_NotRenderedYet);
					}
				}
			}
		}

		/// <summary>
		/// Draws only an actor still flagged not-yet-drawn and clears the flag, so an actor stored
		/// in several cells is drawn once; the return value tells the walk whether anything new was
		/// drawn.
		/// </summary>
		protected bool _renderActor(Actor _actor, Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
		{
			if(_actor.hasFlag(Actor.eSpecialFlag.eSpecialFlag_NotRenderedYet))
			{
				_actor.render(spriteBatch);
				_actor.removeFlag(Actor.eSpecialFlag.eSpecialFlag_NotRenderedYet);
				m_numActorRendered++;
				return true;
			}
			return false;
		}
	}
}
