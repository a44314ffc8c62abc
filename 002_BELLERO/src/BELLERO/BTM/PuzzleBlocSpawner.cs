/*
 * Drives the placement mode in which the player spends collected blocs to build pieces on the
 * level grid. A preview bloc follows a cursor, and each pose must avoid overlaps. The first bloc
 * of a piece must touch an existing or pending bloc, and later blocs must touch the piece being
 * built. Every BlocCountToFormPiece poses, the piece becomes a set of half-transparent pending
 * blocs that a LineScanner examines. The expected call order is beginActivation, then update once
 * per frame, then leave, then further update calls until the scanner is Off and
 * PuzzleBlocSpawnerJustLeave fires, and finally endActivation, which commits the pending blocs. A
 * screen-wide overlay grid bounds the cursor, and a square kernel grid centred on a piece's first
 * bloc shows where the next bloc may go.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.flixel;
using BELLERO.Tween;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using BELLERO.Util;
using BELLERO.Managers.BTM;
using BELLERO.Behaviours.BTM;

namespace BELLERO.BTM
{
    public class PuzzleBlocSpawner
    {
        /// <summary>
        /// Alpha given to posed blocs that are not in the bloc manager yet, both in the piece in
        /// progress and in completed pieces waiting in m_actorToMaterialize; _realMaterializeBlocs
        /// restores full alpha.
        /// </summary>
        private const float AlphaBlocNotMaterializedYet = 0.5f;

        /// <summary>
        /// Raised from update once a requested leave finds the line scanner Off.
        /// </summary>
        private PuzzleBlocSpawnerLeave m_logicJustLeave;
        public event PuzzleBlocSpawnerLeave PuzzleBlocSpawnerJustLeave
        {
            add { m_logicJustLeave += value; }
            remove { m_logicJustLeave -= value; }
        }
        /// <summary>
        /// Raised at the end of _move when the cursor position changed or cursorPoseAvailable
        /// flipped.
        /// </summary>
        private CursorMovedDelegate m_logicCursorMoved;
        public event CursorMovedDelegate CursorMoved
        {
            add { m_logicCursorMoved += value; }
            remove { m_logicCursorMoved -= value; }
        }
        private ScanLineLaunchedDelegate m_logicScanLineLaunched;
        private ScanLineDoneDelegate m_logicScanLineDone;
        private DestroyLineLaunchedDelegate m_logicDestroyLineLaunched;
        private DestroyLineDoneDelegate m_logicDestroyLineDone;

        public event ScanLineLaunchedDelegate ScanLineLaunched
        {
            add { m_logicScanLineLaunched += value; }
            remove { m_logicScanLineLaunched -= value; }
        }
        public event ScanLineDoneDelegate ScanLineDone
        {
            add { m_logicScanLineDone += value; }
            remove { m_logicScanLineDone -= value; }
        }
        public event DestroyLineLaunchedDelegate DestroyLineLaunched
        {
            add { m_logicDestroyLineLaunched += value; }
            remove { m_logicDestroyLineLaunched -= value; }
        }
        public event DestroyLineDoneDelegate DestroyLineDone
        {
            add { m_logicDestroyLineDone += value; }
            remove { m_logicDestroyLineDone -= value; }
        }

        /// <summary>
        /// Blocs of completed pieces, kept at half alpha and registered as removable with the bloc
        /// manager until _realMaterializeBlocs commits them; they count as filled slots for
        /// linking, overlap and kernel checks.
        /// </summary>
        protected BelleroGroup m_actorToMaterialize = new BelleroGroup();
        /// <summary>
        /// Blocs posed for the piece in progress, in pose order; _removeLastBloc pops from the end,
        /// and the count normally matches m_blocCounter.
        /// </summary>
        protected BelleroGroup m_currentPieceGroup = new BelleroGroup();

        protected BelleroGroup m_blocLayer;
        protected BelleroGroup m_delimiterLayer;

        /// <summary>
        /// Preview bloc that follows the cursor; syncMaterial replaces it after every pose, undo or
        /// material change, and it is null before the first syncMaterial and after
        /// _killCurrentBloc.
        /// </summary>
        protected Actor m_currentBloc;
        /// <summary>
        /// Target grid cell computed by _move for a real move and compared against the visible
        /// overlay bounds.
        /// </summary>
        protected int m_currentBlocColId;
        protected int m_currentBlocLineId;
        /// <summary>
        /// Set by _checkOverlaps when the preview intersects a bloc, the player or an enemy, or
        /// leaves the level.
        /// </summary>
        protected bool m_bOverlap;
        /// <summary>
        /// Set by _checkLinking when a neighbour reached through one of the four link offsets holds
        /// a bloc the preview may attach to.
        /// </summary>
        protected bool m_bLinkedToExitingBloc;
        /// <summary>
        /// Number of blocs posed in the current piece, from 0 up to BlocCountToFormPiece - 1;
        /// reaching the piece size resets it to 0 in update.
        /// </summary>
        protected int m_blocCounter;
        /// <summary>
        /// Spawn position read by syncMaterial; it is either snapped by _computeSpawnPointPivotNear
        /// or copied from the preview being replaced.
        /// </summary>
        protected float m_spawnx;
        protected float m_spawny;
        /// <summary>
        /// One count label per bloc of a piece, indexed by pose number minus one; it stays null
        /// when pieces are a single bloc.
        /// </summary>
        protected FlxText[] m_arrBlocCountDownTexts;
        protected Actor m_cursor;
        protected PlayerBehaviour m_playerComponent;
        /// <summary>
        /// Shake offsets given to each new preview bloc; they are reset to zero when the bloc is
        /// posed or committed.
        /// </summary>
        protected static float CurrentBlocOffsetx = -5.0f;
        protected static float CurrentBlocOffsety = -5.0f;

        /// <summary>
        /// Screen-sized grid of overlay cells, one per tile plus one extra row and column, laid out
        /// again on activation to match the camera.
        /// </summary>
        protected Actor[,] m_fullscreenGrid;
        protected int m_fullscreenGridSizeX;
        protected int m_fullscreenGridSizeY;
        /// <summary>
        /// Grid index bounds of the overlay cells counted as on screen, computed by
        /// _positionnateFullscreenGrid; _move drops real moves whose target falls outside them.
        /// </summary>
        protected int m_fullscreenGridColIdMin;
        protected int m_fullscreenGridLineIdMin;
        protected int m_fullscreenGridColIdMax;
        protected int m_fullscreenGridLineIdMax;

        protected static Color AroundGridCusor_Color = new Color(1.0f, 1.0f, 1.0f);
        protected static float AroundGridCusor_Alpha = 0.8f;
        protected static Color GridCusor_Color = new Color(1.0f, 1.0f, 1.0f);
        protected static float GridCusor_Alpha = 0.8f;
        /// <summary>
        /// Scale passed to isVisibleOnScreen when deciding which overlay cells bound cursor
        /// movement.
        /// </summary>
        protected static float GridCellVisibleOnScreenScale = 0.4f;
        /// <summary>
        /// Grid line and column of the first bloc of the piece in progress. This cell maps to the
        /// kernel centre, so kernel index = centre + grid index - origin.
        /// </summary>
        protected int m_cursorIdLineOrigin;
        protected int m_cursorIdColOrigin;
        /// <summary>
        /// Square grid of hint cells around the piece origin, indexed [line, column]. Its width
        /// BlocCountToFormPiece * 2 - 1 leaves room for any connected piece grown from the origin.
        /// </summary>
        protected Actor[,] m_cursorKernelGrid;
        protected int m_cursorKernelGridSize;
        protected int m_cursorCenterKernelId;

        /// <summary>
        /// Pixel offset between a bloc's position and the cursor's position; _move places the
        /// cursor at bloc plus this offset, and _positionnateBlocUnderCursor subtracts it back.
        /// </summary>
        protected float m_cursorOffsetx = 10.0f;
        protected float m_cursorOffsety = 10.0f;

        /// <summary>
        /// Set by leave and cleared in update after the scanner finishes; while it is set, update
        /// only drives the scanner.
        /// </summary>
        protected bool m_bLeaverequested = false;
        public bool UseLineScan
        {
            get { return m_bLineScan; }
        }
        protected bool m_bLineScan = true;
        /// <summary>
        /// Scans for completed lines after each finished piece or undo of one, and performs the
        /// destroy or cancel requested by leave.
        /// </summary>
        private LineScanner m_lineScanner;

        /// <summary>
        /// Auto-repeat timers: time since the last repeated step, and total time any direction has
        /// been held.
        /// </summary>
        protected float m_timeStickDownElapsed = 0.0f;
        protected float m_timeStickDownElapsedTotal = 0.0f;
        protected float m_timeFromBegToEnd = 1.0f;
        protected float m_timeAutoStickMaxBeg = 0.25f;
        protected float m_timeAutoStickMaxEnd = 0.1f;
        /// <summary>
        /// Current repeat interval, recomputed on every frame a direction is held.
        /// </summary>
        protected float m_timeAutoStickMaxInterpol;

        /// <summary>
        /// True on frames where the cursor ended away from its start-of-update position; holding A
        /// while it is set poses again.
        /// </summary>
        protected bool m_bJustMove = false;

        /// <summary>
        /// Pulsing alpha of the preview bloc and the clock that drives it; the clock restarts for
        /// each new preview.
        /// </summary>
        protected float m_alphaBloc = 1.0f;
        protected float m_timeElapsed = 0.0f;

        protected FlxSound m_sndPoseBloc;
        protected FlxSound m_sndMoveBloc;
        protected FlxSound m_sndCancelBloc;

        /// <summary>
        /// Only tracked while the ACH_IJLOSTZ achievement is still locked.
        /// </summary>
        protected bool m_bCheckIJLOSTZ;
        /// <summary>
        /// Seven per-shape counters; the achievement unlocks once every counter is non-zero.
        /// </summary>
        protected int[] m_numPiecesIJLOSTZ;
        /// <summary>
        /// Static 4x4 scratch map, indexed [y, x], of the cells covered by pending blocs relative
        /// to their minimum index; being static, it is shared by all instances.
        /// </summary>
        protected static bool[,] IJLOSTZ = new bool[4, 4];
        protected static int[] DetermineTetrominoIdX = new int[4];
        protected static int[] DetermineTetrominoIdY = new int[4];

        /// <summary>
        /// Builds and hides every overlay actor up front, so beginActivation only has to reposition
        /// and show them. The scanner is given the delimiter layer and the level, and its scan
        /// results are forwarded through LineScanDone.
        /// </summary>
        public PuzzleBlocSpawner(PlayerBehaviour _playerComponent, BelleroGroup _blocLayer, BelleroGroup _delimiterLayer)
        {
            m_playerComponent = _playerComponent;
            m_blocLayer = _blocLayer;
            m_delimiterLayer = _delimiterLayer;

            //creer l'affichage
            _buildFullscreenGrid();
            _buildCursorGrid();

            // oblige pour le positionnement initial.
            _showHideCursorGrid(false);

            _buildTexts();
            _buildSounds();

            m_lineScanner = new LineScanner(_delimiterLayer, m_playerComponent.Level);
            m_lineScanner.LineScanDone += new LineScanDoneDelegate(LineScanDone);

            // Achievement tracking is skipped entirely once ACH_IJLOSTZ is unlocked, and the
            // counters array is then left null.
            m_bCheckIJLOSTZ = !AchievementManager.Instance().isAchievementUnlocked("ACH_IJLOSTZ");
            if (m_bCheckIJLOSTZ)
            {
                m_numPiecesIJLOSTZ = new int[7];
                Array.Clear(m_numPiecesIJLOSTZ, 0, 7);
            }
        }
        /// <summary>
        /// True while the scanner is animating either a line scan or a destruction.
        /// </summary>
        public bool isScanningOrDestoring()
        {
            return m_lineScanner.ScanState == LineScanner.eScanState.eScanState_ScanningLine || m_lineScanner.ScanState == LineScanner.eScanState.eScanState_DestroyingLine;
        }

        /// <summary>
        /// A destruction is offered only when the last scan found at least one line and the scanner
        /// is either showing that result or idle.
        /// </summary>
        public bool isDestroyScanAvailable()
        {
            return m_lineScanner.NumLineScanned > 0
                && (m_lineScanner.ScanState == LineScanner.eScanState.eScanState_ScanningLineShowResult
                   || m_lineScanner.ScanState == LineScanner.eScanState.eScanState_Off);
        }

        /// <summary>
        /// Each sound's asset name comes from a string parameter on the player component, and each
        /// sound is loaded without looping.
        /// </summary>
        protected void _buildSounds()
        {
            m_sndPoseBloc = new FlxSound();
            m_sndPoseBloc.loadEmbedded(m_playerComponent.getStringParameter("SndBlocPose"), false);
            m_sndMoveBloc = new FlxSound();
            m_sndMoveBloc.loadEmbedded(m_playerComponent.getStringParameter("SndCursorMove"), false);
            m_sndCancelBloc = new FlxSound();
            m_sndCancelBloc.loadEmbedded(m_playerComponent.getStringParameter("SndCursorCancel"), false);
        }

        /// <summary>
        /// Creates one hidden overlay cell per tile covering the screen, but only in playable mode.
        /// The +1 in each size covers a partly visible tile: a 1280-pixel width with a 32-pixel
        /// step gives 40 + 1 = 41 columns.
        /// </summary>
        protected void _buildFullscreenGrid()
        {
            if (!m_playerComponent.Level.PlayableMode)
            {
                return;
            }
            Actor act = null;
            m_fullscreenGridSizeX = (int)(FlxG.width  * GameVars.OneOverTileStep) + 1;
            m_fullscreenGridSizeY = (int)(FlxG.height * GameVars.OneOverTileStep) + 1;

            m_fullscreenGrid = new Actor[m_fullscreenGridSizeY,m_fullscreenGridSizeX];
            for (int l = 0; l < m_fullscreenGridSizeY; l++)
            {
                for (int c = 0; c < m_fullscreenGridSizeX; c++)
                {
                    act = m_playerComponent.Level.instanciateActor("puzzleCursorNew");
                    act.play("grid");
                    act.visible = false;
                    act.color = GameVars.PuzzleModeColorFullscreenGrid;
                    // Alpha is taken from the colour's own A channel, scaled from 0–255 to 0–1.
                    act.alpha = GameVars.PuzzleModeColorFullscreenGrid.A * GameVars.OneOver255;
                    m_fullscreenGrid[l, c] = act;
                    m_delimiterLayer.add(act);
                }
            }
        }

        /// <summary>
        /// Lays out the overlay cells row by row from the grid cell under the camera's top-left
        /// corner, and records the grid index range of the cells judged on screen. The bounds are
        /// reset to extreme values first, so if no cell counts as visible, every later real move is
        /// refused. It must therefore run before the first checked _move.
        /// </summary>
        protected void _positionnateFullscreenGrid()
        {
            // position Ecran en idx
            float camx = - FlxG.scroll.X;
            float camy = - FlxG.scroll.Y;
            int idxLeft, idxBottom;
            m_playerComponent.Level.BlocManager.getPointGridLocationClamped(camx, camy, out idxLeft, out idxBottom);
            // Grid lines are laid out at y = -line * TileStep, so line indices grow upward; adding
            // one starts the layout one line above the cell found under the corner.
            idxBottom++;

            m_fullscreenGridColIdMin = int.MaxValue;
            m_fullscreenGridLineIdMin = int.MaxValue;
            m_fullscreenGridColIdMax = int.MinValue;
            m_fullscreenGridLineIdMax = int.MinValue;

            int curIdLine, curIdCol;
            float curx = GameVars.TileStep*idxLeft + m_cursorOffsetx;
            float cury = -GameVars.TileStep * idxBottom + m_cursorOffsety;
            FlxSprite cell = null;

            for (int l = 0; l < m_fullscreenGridSizeY; l++)
            {
                // Each row restarts at the left column, and rows then step down the screen by one
                // tile.
                curx = GameVars.TileStep * idxLeft + m_cursorOffsetx;
                for (int c = 0; c < m_fullscreenGridSizeX; c++)
                {
                    cell = m_fullscreenGrid[l, c];
                    cell.x = curx;
                    cell.y = cury;

                    cell.color = GameVars.PuzzleModeColorFullscreenGrid;
                    cell.alpha = GameVars.PuzzleModeColorFullscreenGrid.A * GameVars.OneOver255;

                    // Only cells judged on screen widen the movement bounds; for example, visible
                    // cells at grid columns 4 to 43 give a column minimum of 4 and a maximum of
                    // 43.
                    if (cell.isVisibleOnScreen(GridCellVisibleOnScreenScale))
                    {
                        m_playerComponent.Level.BlocManager.getPointGridLocationClamped(curx, cury, out curIdCol, out curIdLine);
                        if (curIdCol > m_fullscreenGridColIdMax)
                        {
                            m_fullscreenGridColIdMax = curIdCol;
                        }
                        if (curIdCol < m_fullscreenGridColIdMin)
                        {
                            m_fullscreenGridColIdMin = curIdCol;
                        }
                        if (curIdLine > m_fullscreenGridLineIdMax)
                        {
                            m_fullscreenGridLineIdMax = curIdLine;
                        }
                        if (curIdLine < m_fullscreenGridLineIdMin)
                        {
                            m_fullscreenGridLineIdMin = curIdLine;
                        }
                    }
                    else
                    {
                        // Off-screen cells are drawn fully opaque instead of at the grid colour's
                        // alpha.
                        cell.alpha = 1.0f;
                    }
                    curx += GameVars.TileStep;
                }
                cury += GameVars.TileStep;
            }
        }

        /// <summary>
        /// Does nothing outside playable mode, where _buildFullscreenGrid never created the array.
        /// </summary>
        protected void _showHideFullscreenGrid(bool _bShow)
        {
            if (!m_playerComponent.Level.PlayableMode)
            {
                return;
            }
            for (int l = 0; l < m_fullscreenGridSizeY; l++)
            {
                for (int c = 0; c < m_fullscreenGridSizeX; c++)
                {
                    m_fullscreenGrid[l, c].visible = _bShow;
                }
            }
        }

        /// <summary>
        /// With a piece of 4 blocs, the kernel is 7 cells wide and the centre index is 3, so every
        /// cell up to three steps from the piece origin has a slot. The cursor itself is a separate
        /// actor drawn on a higher HUD material than the kernel cells.
        /// </summary>
        protected void _buildCursorGrid()
        {
            m_cursorKernelGridSize = GameVars.BlocCountToFormPiece * 2 - 1;
            m_cursorCenterKernelId = m_cursorKernelGridSize / 2;

            m_cursorKernelGrid = new Actor[m_cursorKernelGridSize,m_cursorKernelGridSize];

            // initialisation cases
            for (int l = 0; l < m_cursorKernelGridSize; l++)
            {
                for (int c = 0; c < m_cursorKernelGridSize; c++)
                {
                    Actor act = m_playerComponent.Level.instanciateActor("puzzleCursorNew");
                    act.Material = Actor.eActorMaterial.eActorMaterial_Hud_L2;
                    act.play("c");
                    act.color = GameVars.PuzzleModeColorAroundCursorGrid;
                    act.alpha = GameVars.PuzzleModeColorAroundCursorGrid.A * GameVars.OneOver255;
                    act.visible = false;
                    m_delimiterLayer.add(act);
                    m_cursorKernelGrid[l, c] = act;
                }
            }
            m_cursorKernelGrid[m_cursorCenterKernelId, m_cursorCenterKernelId].visible = false;

            m_cursor = m_playerComponent.Level.instanciateActor("puzzleCursorNew");
            m_cursor.Material = Actor.eActorMaterial.eActorMaterial_Hud_L1;
            m_cursor.visible = false;
            m_delimiterLayer.add(m_cursor);
        }

        /// <summary>
        /// Re-sorts the whole delimiter layer, which holds the kernel, the overlay grid, the cursor
        /// and the count labels.
        /// </summary>
        protected void _sortCursorKernelGrid()
        {
            m_playerComponent.Level.sortIsoLayer(m_delimiterLayer);
        }
        /// <summary>
        /// Showing from a hidden state is refused while the stock cannot fill a whole piece.
        /// Showing when already visible only refreshes the single-bloc hints. Hiding clears every
        /// kernel cell and the cursor.
        /// </summary>
        protected void _showHideCursorGrid(bool _bShow)
        {
            if (_bShow && m_cursor.visible != _bShow)
            {
                if (m_playerComponent.NumCollectableLeft < GameVars.BlocCountToFormPiece)
                {
                    return;
                }
            }

            if (_bShow)
            {
                _updateCursorKernenGridVisibility_OneBloc();
                m_cursor.visible = true;
            }
            else
            {
                for (int l = 0; l < m_cursorKernelGridSize; l++)
                {
                    for (int c = 0; c < m_cursorKernelGridSize; c++)
                    {
                        m_cursorKernelGrid[l, c].visible = false;
                    }
                }
                m_cursor.visible = false;
            }
        }

        /// <summary>
        /// Adds or removes one flag on every kernel cell; it is used to clear the occupied marks
        /// before they are set again.
        /// </summary>
        protected void _flagGridCells(Actor.eSpecialFlag _flag, bool _addFlag)
        {
            for (int l = 0; l < m_cursorKernelGridSize; l++)
            {
                for (int c = 0; c < m_cursorKernelGridSize; c++)
                {
                    if (_addFlag)
                    {
                        m_cursorKernelGrid[l, c].addFlag(_flag);
                    }
                    else
                    {
                        m_cursorKernelGrid[l, c].removeFlag(_flag);
                    }
                }
            }
        }

        protected void _flagGridCellUnderActor(Actor _actor, Actor.eSpecialFlag _flag, bool _addFlag)
        {
            int idLine, idCol;
            m_playerComponent.Level.BlocManager.getActorGridLocation(_actor, out idCol, out idLine);

            // relatif au centre du cusor kernel, dans la matrice carré du kernel
            idLine = m_cursorCenterKernelId + idLine - m_cursorIdLineOrigin;
            idCol = m_cursorCenterKernelId + idCol - m_cursorIdColOrigin;

            if (idLine >= 0 && idLine < m_cursorKernelGridSize && idCol >= 0 && idCol < m_cursorKernelGridSize)
            {
                if (_addFlag)
                {
                    m_cursorKernelGrid[idLine, idCol].addFlag(_flag);
                }
                else
                {
                    m_cursorKernelGrid[idLine, idCol].removeFlag(_flag);
                }
            }
        }

        /// <summary>
        /// Places the kernel so its centre cell sits on _centerActor, optionally shifted by the
        /// cursor offset. It only acts when forced or when no bloc of the piece is posed, which
        /// keeps the kernel fixed on the origin while a piece is built. Cell [l, c] goes to x =
        /// root + (c - centre) * TileStep and y = root - (l - centre) * TileStep, so higher line
        /// indices appear higher on screen.
        /// </summary>
        protected void _positionateCursorKernenGrid(Actor _centerActor, bool _bForce, bool _bOffset)
        {
            if (_bForce || m_blocCounter == 0)
            {
                int curIdCol, curIdLine;
                FlxSprite cell;

                float rootx = _centerActor.x + (_bOffset ? m_cursorOffsetx : 0.0f);
                float rooty = _centerActor.y + (_bOffset ? m_cursorOffsety : 0.0f);

                curIdCol = -m_cursorKernelGridSize / 2;
                for (int l = 0; l < m_cursorKernelGridSize; l++)
                {
                    curIdLine = -m_cursorKernelGridSize / 2;
                    for (int c = 0; c < m_cursorKernelGridSize; c++)
                    {
                        cell = m_cursorKernelGrid[l, c];
                        cell.x = rootx + curIdLine * GameVars.TileStep;
                        cell.y = rooty - curIdCol * GameVars.TileStep;

                        curIdLine++;
                    }
                    curIdCol++;
                }
            }
        }

        /// <summary>
        /// Rebuilds the hints for a piece in progress. It clears everything and flags the cells
        /// under posed blocs as occupied. It then shows the cells at each posed bloc and at its
        /// four link offsets unless those slots are filled. After a move,
        /// _computeNextCursorPosition adjusts the cursor within the shown hints. Returns true on
        /// every path.
        /// </summary>
        protected bool _updateCursorKernenGridVisibility_MultiBloc(float _lastMoveDx, float _lastMoveDy)
        {
            // Hiding first also hides the cursor, which is made visible again below.
            _showHideCursorGrid(false);

            _flagGridCells(Actor.eSpecialFlag.eSpecialFlag_Occupied, false);

            for (int i = 0; i < m_currentPieceGroup.members.Count; i++)
            {
                _flagGridCellUnderActor((Actor)(m_currentPieceGroup.members[i]), Actor.eSpecialFlag.eSpecialFlag_Occupied, true);
            }
            m_cursor.visible = true;

            Point point = Point.Zero;
            _updateKernelGrid(0, 0);

            for (int i = 0; i < 4; i++)
            {
                point = PieceDefVars.PieceLinkOffets[i];
                _updateKernelGrid(point.X, point.Y);
            }

            if (_lastMoveDx != 0.0f || _lastMoveDy != 0.0f)
            {
                return _computeNextCursorPosition(_lastMoveDx, _lastMoveDy);
            }
            return true;
        }

        /// <summary>
        /// Shows as candidates the kernel cells at each posed bloc shifted by _offsetX columns and
        /// _offsetY lines. A cell is hidden when its grid slot holds a bloc, holds a pending bloc,
        /// or matches the controlled actor's location read above; otherwise it shows as a plain
        /// hint. Later blocs must link to the piece, so in a piece of 4 the at most 3 posed blocs
        /// lie within two steps of the origin, and every shifted cell stays inside the 7-wide
        /// kernel.
        /// </summary>
        protected void _updateKernelGrid(int _offsetX, int _offsetY)
        {
            int gridIdCol, gridIdLine;
            int row, col;
            Actor bloc;
            Actor act;
            int controlledActorRow, controlledActorCol;

            m_playerComponent.Level.BlocManager.getActorGridLocation(m_playerComponent.Owner, out controlledActorRow, out controlledActorCol);

            for (int i = 0; i < m_currentPieceGroup.members.Count; i++)
            {
                bloc = (Actor)(m_currentPieceGroup.members[i]);
                m_playerComponent.Level.BlocManager.getActorGridLocation(bloc, out gridIdCol, out gridIdLine);

                gridIdCol += _offsetX;
                gridIdLine += _offsetY;

                row = m_cursorCenterKernelId + gridIdLine - m_cursorIdLineOrigin;
                col = m_cursorCenterKernelId + gridIdCol - m_cursorIdColOrigin;
                act = m_cursorKernelGrid[row, col];

                if (m_playerComponent.Level.BlocManager.isBlocSlotOccupied(gridIdLine, gridIdCol)
                    || _isBlocNotMaterializedYetAt(gridIdLine, gridIdCol)
                    || controlledActorRow == gridIdCol && controlledActorCol == gridIdLine)
                {
                    act.visible = false;
                }
                else
                {
                    act.visible = true;
                    act.play("c");
                    act.color = AroundGridCusor_Color;
                    act.alpha = AroundGridCusor_Alpha;
                }
            }
        }

        /// <summary>
        /// Undoes the move just applied to the cursor, then re-applies one step per axis only if
        /// the neighbouring kernel cell in that direction is visible, so the cursor only steps onto
        /// shown hints. Example: moving right from kernel column 3, the cursor returns to column 3
        /// and advances by TileStep only if cell [line, 4] is visible.
        /// </summary>
        protected bool _computeNextCursorPosition(float _lastMoveDx, float _lastMoveDy)
        {
            m_cursor.x -= _lastMoveDx;
            m_cursor.y -= _lastMoveDy;

            int idCol, idLine;
            int moveX = 0;
            int moveY = 0;

            m_playerComponent.Level.BlocManager.getActorOffsetedGridLocationClamped(m_cursor, m_cursorOffsetx, m_cursorOffsety, out idCol, out idLine);

            idLine = idLine - m_cursorIdLineOrigin + m_cursorCenterKernelId;
            idCol = idCol - m_cursorIdColOrigin + m_cursorCenterKernelId;

            if (_lastMoveDx > 0)
            {
                moveX = 1;
            }
            else if (_lastMoveDx < 0)
            {
                moveX = -1;
            }

            int testId = idCol;
            if (moveX != 0)
            {
                testId += moveX;
                if (testId >= 0 && testId < m_cursorKernelGridSize)
                {
                    if (m_cursorKernelGrid[idLine, testId].visible)
                    {
                        m_cursor.x += (testId - idCol) * GameVars.TileStep;
                    }
                }
            }

            // Screen y grows downward while kernel lines grow upward, so a positive dy lowers the
            // line index; the later adjustment (idLine - testId) * TileStep turns this back into
            // +TileStep on screen.
            if (_lastMoveDy > 0)
            {
                moveY = -1;
            }
            else if (_lastMoveDy < 0)
            {
                moveY = 1;
            }

            testId = idLine;
            if (moveY != 0)
            {
                testId += moveY;
                if (testId >= 0 && testId < m_cursorKernelGridSize)
                {
                    if (m_cursorKernelGrid[testId, idCol].visible)
                    {
                        m_cursor.y += (idLine - testId) * GameVars.TileStep;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts the column range in either order, and returns true as soon as any cell of that
        /// inclusive range on the given kernel line is a valid cursor slot.
        /// </summary>
        protected bool _isValidGridLineSlotForCursor(int _idLine, int _idColBeg, int _idColEnd)
        {
            int idBeg = _idColBeg;
            int idEnd = _idColEnd;

            if (_idColBeg > _idColEnd)
            {
                idBeg = _idColEnd;
                idEnd = _idColBeg;
            }

            for (int i = idBeg; i <= idEnd; i++)
            {
                if (_isValidGridSlotForCursor(_idLine, i))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A slot is valid when its hint is shown and no posed bloc already sits there.
        /// </summary>
        protected bool _isValidGridSlotForCursor(int _idLine, int _idCol)
        {
            return m_cursorKernelGrid[_idLine, _idCol].visible && !m_cursorKernelGrid[_idLine, _idCol].hasFlag(Actor.eSpecialFlag.eSpecialFlag_Occupied);
        }

        /// <summary>
        /// Runs when the scanner finishes a scan, and re-raises the result as ScanLineDone with
        /// this spawner as sender.
        /// </summary>
        protected void LineScanDone(object sender, EventArgs args)
        {
            _updateCursorHudVisibility();

            if (m_logicScanLineDone != null)
            {
                m_logicScanLineDone(this, null);
            }
        }
        protected void _updateCursorHudVisibility()
        {
        }

        /// <summary>
        /// Refreshes the hints for the first bloc of a piece, and only does so while m_blocCounter
        /// is 0. The four cells orthogonal to the cursor get directional frames, and every other
        /// kernel cell is hidden. If any of those four slots holds a bloc or a pending bloc, each
        /// linking cell turns red when the preview overlaps, green when its slot is filled, and
        /// white otherwise. With no filled neighbour, all four turn red.
        /// </summary>
        protected void _updateCursorKernenGridVisibility_OneBloc()
        {
            Actor act;
            int idCol, idLine;
            int numNeighbour = 0;

            m_playerComponent.Level.BlocManager.getActorOffsetedGridLocationClamped(m_cursor, m_cursorOffsetx, m_cursorOffsety, out idCol, out idLine);
            // curIdLine and curIdCol walk the grid cells that correspond to the kernel cells, with
            // the kernel centre on the cursor's cell.
            int curIdLine = idLine - m_cursorCenterKernelId;
            int curIdCol;

            for (int l = 0; l < m_cursorKernelGridSize; l++)
            {
                curIdCol = idCol - m_cursorCenterKernelId;
                for (int c = 0; c < m_cursorKernelGridSize; c++)
                {
                    act = m_cursorKernelGrid[l, c];

                    if (m_blocCounter == 0)
                    {
                        if (_isCrossCursorNeighbour(l, c))
                        {
                            act.visible = true;

                            // Row centre - 1 lies one line below the cursor and row centre + 1 one
                            // line above it.
                            if (l == m_cursorCenterKernelId - 1)
                            {
                                act.play("b");
                            }
                            else if (l == m_cursorCenterKernelId + 1)
                            {
                                act.play("t");
                            }
                            else if (c == m_cursorCenterKernelId + 1)
                            {
                                act.play("r");
                            }
                            else if (c == m_cursorCenterKernelId - 1)
                            {
                                act.play("l");
                            }
                            if (m_playerComponent.Level.BlocManager.isBlocSlotOccupied(curIdLine, curIdCol) || _isBlocNotMaterializedYetAt(curIdLine, curIdCol))
                            {
                                numNeighbour++;
                            }
                        }
                        else
                        {
                            act.visible = false;
                        }
                    }
                    curIdCol++;
                }
                curIdLine++;
            }

            if (m_blocCounter == 0)
            {
                if (numNeighbour > 0)
                {
                    Point point = Point.Zero;

                    int _off_idCol, _off_idLine;
                    int kernelIdX, kernelIdY;
                    Actor cell = null;

                    for (int i = 0; i < 4; i++)
                    {
                        point = PieceDefVars.PieceLinkOffets[i];
                        _off_idLine = point.X + idLine;
                        _off_idCol = point.Y + idCol;

                        // The link offset's X is used as a line offset and its Y as a column
                        // offset, both for the grid slot and for the kernel cell, so the two stay
                        // aligned.
                        kernelIdX = point.X + m_cursorCenterKernelId;
                        kernelIdY = point.Y + m_cursorCenterKernelId;

                        cell = m_cursorKernelGrid[kernelIdX, kernelIdY];
                        cell.alpha = GridCusor_Alpha;
                        if (m_bOverlap)
                        {
                            cell.color = Color.Red;
                        }
                        else if (m_playerComponent.Level.BlocManager.isBlocSlotOccupied(_off_idLine, _off_idCol) || _isBlocNotMaterializedYetAt(_off_idLine, _off_idCol))
                        {
                            cell.color = Color.Green;
                        }
                        else
                        {
                            cell.color = Color.White;
                        }
                    }
                }
                else
                {
                    Actor top = m_cursorKernelGrid[m_cursorCenterKernelId - 1, m_cursorCenterKernelId];
                    Actor right = m_cursorKernelGrid[m_cursorCenterKernelId + 1, m_cursorCenterKernelId];
                    Actor bot = m_cursorKernelGrid[m_cursorCenterKernelId, m_cursorCenterKernelId - 1];
                    Actor left = m_cursorKernelGrid[m_cursorCenterKernelId, m_cursorCenterKernelId + 1];

                    top.color = Color.Red;
                    right.color = Color.Red;
                    bot.color = Color.Red;
                    left.color = Color.Red;
                }
            }
        }


        /// <summary>
        /// Searches the pending blocs in order for one whose grid cell matches, and returns false
        /// at once when there are none.
        /// </summary>
        protected bool _isBlocNotMaterializedYetAt(int _lineId, int _colId)
        {
            if (m_actorToMaterialize.members.Count() == 0)
            {
                return false;
            }

            int idLine, idCol;
            for (int i = 0; i < m_actorToMaterialize.members.Count(); i++)
            {
                Actor a = ((Actor)(m_actorToMaterialize.members[i]));
                m_playerComponent.Level.BlocManager.getActorGridLocation(a, out idCol, out idLine);
                if (idCol == _colId && idLine == _lineId)
                {
                    return true;
                }
            }
            return false;
        }

        protected bool _overlapingPlayerOrEnnemies(int _idLine, int _idCol)
        {
            return false;
        }

        /// <summary>
        /// True only for the four cells one step from the centre along its row or column; with
        /// centre 3, these are [3,2], [3,4], [2,3] and [4,3].
        /// </summary>
        protected bool _isCrossCursorNeighbour(int li, int co)
        {
            return (li == m_cursorCenterKernelId && (co == m_cursorCenterKernelId - 1 || co == m_cursorCenterKernelId + 1))
                    || (co == m_cursorCenterKernelId
                    && (li == m_cursorCenterKernelId - 1
                    || li == m_cursorCenterKernelId + 1));
        }

        /// <summary>
        /// Creates the count labels once, hidden, with a scroll factor of 1 so they move with the
        /// level. Single-bloc pieces skip this and leave the array null.
        /// </summary>
        protected void _buildTexts()
        {
            if (GameVars.BlocCountToFormPiece > 1)
            {
                m_arrBlocCountDownTexts = new FlxText[GameVars.BlocCountToFormPiece];
                for (int i = 0; i < m_arrBlocCountDownTexts.Length; i++)
                {
                    FlxText curText = new FlxText(0, 0, 100);
                    curText.alignment = FlxJustification.Center;
                    curText.visible = false;
                    curText.scrollFactor.X = 1.0f;
                    curText.scrollFactor.Y = 1.0f;
                    m_delimiterLayer.add(curText);

                    m_arrBlocCountDownTexts[i] = curText;
                }
            }
        }
        /// <summary>
        /// Updates the label for pose number _counter (1-based) and centres it on the actor. For
        /// example, an actor at x 64 with no offset and width 32, with a 100-wide label, puts the
        /// label at x = 64 + 16 - 50 = 30. The text reads counter over total, such as 2/4.
        /// </summary>
        protected void _positionateInfoText(int _counter, Actor _actor)
        {
            if (m_arrBlocCountDownTexts != null && _counter <= m_arrBlocCountDownTexts.Length)
            {
                FlxText curText = m_arrBlocCountDownTexts[_counter - 1];
                if (_actor != null)
                {
                    curText.text = string.Format("{0}/{1}", _counter, GameVars.BlocCountToFormPiece);
                    curText.x = _actor.x + _actor.offset.X + (_actor.width * 0.5f) - (curText.width * 0.5f);
                    curText.y = _actor.y + _actor.offset.Y + (_actor.height * 0.5f) - (curText.height * 0.5f);
                    curText.visible = false;
                }
                else
                {
                    curText.visible = false;
                }
            }
        }

        /// <summary>
        /// Enters placement mode. The overlay grid is shown and laid out before the first move
        /// because that move is checked against the bounds it records. The first preview spawns at
        /// the snapped cell half the player's width across and one player height above it, and is
        /// then moved one more tile up. Enemy movement is turned off, and the scanner starts.
        /// </summary>
        public void beginActivation()
        {
            if (!GameVars.UseHologramZone)
            {
                _showDelimiterZones();
            }
            _showHideCursorGrid(true);
            _showHideFullscreenGrid(true);
            _positionnateFullscreenGrid();
            m_blocCounter = 0;
            _addBlocNearPoint(
                m_playerComponent.Owner.x + m_playerComponent.Owner.width * 0.5f,
                m_playerComponent.Owner.y - m_playerComponent.Owner.height
                );
            _move(0.0f, -GameVars.TileStep, true, true);

            m_playerComponent.Owner.Level.AllowEnnemiesMove = false;

            m_lineScanner.beginUse();
            m_lineScanner.launchLineScanner(true);
        }

        /// <summary>
        /// Leaving is allowed only while the scanner is idle.
        /// </summary>
        public bool canLeave()
        {
            return (m_lineScanner.ScanState == LineScanner.eScanState.eScanState_Off);
        }

        /// <summary>
        /// The first call hides the UI, refunds the unfinished piece and asks the scanner to
        /// destroy or cancel. Later calls do nothing until update sees the scanner Off and clears
        /// the request.
        /// </summary>
        public void leave(bool _leaveWithDestroy)
        {
            if (!m_bLeaverequested)
            {
                m_bLeaverequested = true;

                _endActivationBegin();

                if (_leaveWithDestroy)
                {
                    m_lineScanner.launchDestroyScanner();
                }
                else
                {
                    m_lineScanner.cancelDestroyScanner();
                }
            }
        }

        /// <summary>
        /// Second half of leaving, expected after PuzzleBlocSpawnerJustLeave: it commits the
        /// pending blocs and lets enemies move again.
        /// </summary>
        public void endActivation()
        {
            _endActicvationEnd();
        }

        /// <summary>
        /// Blocs of an unfinished piece go back to the stock by material and are removed from the
        /// level. Completed pieces stay in m_actorToMaterialize for endActivation.
        /// </summary>
        protected void _endActivationBegin()
        {
            if (!GameVars.UseHologramZone)
            {
                _hideDelimiterZones();
            }
            _showHideCursorGrid(false);
            _showHideFullscreenGrid(false);
            _killCurrentBloc();

            if (m_currentPieceGroup.members.Count > 0)
            {
                for (int i = 0; i < m_currentPieceGroup.members.Count; i++)
                {
                    Actor bloc = (Actor)(m_currentPieceGroup.members[i]);
                    m_playerComponent.increaseCollectableStock(bloc.Material);
                    m_playerComponent.Level.removeActorFromLayer(m_blocLayer, bloc);
                    bloc.kill();
                }
                m_currentPieceGroup.members.Clear();
            }
            _hideTextInfo();
        }

        protected void _endActicvationEnd()
        {
            _realMaterializeBlocs();
            m_playerComponent.Owner.Level.AllowEnnemiesMove = true;
        }
        protected void _hideTextInfo()
        {
            if (m_arrBlocCountDownTexts != null)
            {
                for (int i = 0; i < m_arrBlocCountDownTexts.Length; i++)
                {
                    m_arrBlocCountDownTexts[i].visible = false;
                }
            }
        }

        /// <summary>
        /// Commits every pending bloc. A bloc flagged as part of a scanned line is only
        /// unregistered. Any other bloc returns to white at full alpha, is unregistered from the
        /// removable set, and is handed to the bloc manager. Both kinds lose the preview shake and
        /// AlwaysVisible settings, and the list is then emptied.
        /// </summary>
        protected void _realMaterializeBlocs()
        {
            if (m_actorToMaterialize.members.Count > 0)
            {
                Actor bloc;
                for (int i = 0; i < m_actorToMaterialize.members.Count; i++)
                {
                    bloc = (Actor)(m_actorToMaterialize.members[i]);
                    bloc.removeFlag(Actor.eSpecialFlag.eSpecialFlag_AvoidStainColor);
                    if (!bloc.hasFlag(Actor.eSpecialFlag.eSpecialFlag_InALine))
                    {
                        bloc.color = Color.White;
                        bloc.alpha = 1.0f;
                        _unregisterActorForScan(bloc);
                        m_playerComponent.Level.materializeActorsInBlocManager(bloc);
                    }
                    else
                    {
                        _unregisterActorForScan(bloc);
                    }

                    _undoActorHack(bloc);
                }
                m_actorToMaterialize.members.Clear();
            }
        }

        /// <summary>
        /// Snaps the spawn point to the grid and rebuilds the preview through syncMaterial,
        /// restarting the pulse clock. The snapped point only matters when no preview exists,
        /// because syncMaterial otherwise copies the old preview's position.
        /// </summary>
        protected void _addBlocNearPoint(float _nearx, float _neary)
        {
            _computeSpawnPointPivotNear(_nearx, _neary);

            m_timeElapsed = 0.0f;
            
            syncMaterial();
        }

        /// <summary>
        /// Snaps by integer truncation, which rounds toward zero. With a 32 step, x 100 gives
        /// column 3 and position 96, while y -40 gives line -1 and position -32, not -64.
        /// </summary>
        protected void _computeSpawnPointPivotNear(float _x, float _y)
        {
            int idxCol = (int)(_x / GameVars.TileStep);
            int idyLine = (int)(_y / GameVars.TileStep);

            m_spawnx = idxCol * GameVars.TileStep;
            m_spawny = idyLine * GameVars.TileStep;
        }

        /// <summary>
        /// Removes the preview from the bloc layer, kills it, and clears the reference so later
        /// code sees no preview.
        /// </summary>
        protected void _killCurrentBloc()
        {
            if (m_currentBloc != null)
            {
                m_playerComponent.Level.removeActorFromLayer(m_blocLayer, m_currentBloc);
                m_currentBloc.kill();
                m_currentBloc = null;
            }
        }

        /// <summary>
        /// Places the zone markers from the bloc manager's delimiters for the preview, or hides
        /// them when there is no preview.
        /// </summary>
        protected void _updateDelimiterZone()
        {
            if (m_currentBloc != null)
            {
                float leftx, rightx;
                int lineId;
                m_playerComponent.Level.BlocManager.getZoneDelimiter(m_currentBloc, out leftx, out rightx, out lineId);

                _showDelimiterZones();
                _positionnateDelimiterZones(leftx, rightx);
            }
            else
            {
                _hideDelimiterZones();
            }
        }

        protected void _showDelimiterZones()
        {

        }
        protected void _hideDelimiterZones()
        {

        }
        protected void _positionnateDelimiterZones(float _leftx, float _rightx)
        {
        }
        /// <summary>
        /// True when the stock plus the blocs already posed in the piece can complete it; for
        /// example, 2 in stock and 2 posed reach 4.
        /// </summary>
        public bool canDoFullPiece()
        {
            if(m_playerComponent.NumCollectableLeft + m_currentPieceGroup.members.Count >= GameVars.BlocCountToFormPiece)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Per-frame driver. During a requested leave, it only advances the scanner; once the
        /// scanner is idle, it raises PuzzleBlocSpawnerJustLeave and ends scanner use. Otherwise it
        /// reads directional input with auto-repeat, moves the preview, poses on A and undoes on B.
        /// It also pulses the preview alpha, advances the scanner, and hides the cursor when the
        /// stock cannot finish a piece.
        /// </summary>
        public void update()
        {
            if (m_bLeaverequested)
            {
                if (m_lineScanner.ScanState == LineScanner.eScanState.eScanState_Off)
                {
                    if (m_logicJustLeave != null)
                    {
                        m_bLeaverequested = false;
                        m_logicJustLeave(this, null);
                    }
                    m_lineScanner.endUse();
                }
                else
                {
                    m_lineScanner.update();
                }
                return;
            }

            // Cursor position at the start of the frame, compared after the moves to detect a real
            // displacement.
            m_bJustMove = false;
            float savex = m_cursor.x;
            float savey = m_cursor.y;

            bool padLeft = InputManager.IsButtonDown(Buttons.LeftThumbstickLeft) || InputManager.IsButtonDown(Buttons.DPadLeft);
            bool padRight = InputManager.IsButtonDown(Buttons.LeftThumbstickRight) || InputManager.IsButtonDown(Buttons.DPadRight);
            bool padUp = InputManager.IsButtonDown(Buttons.LeftThumbstickUp) || InputManager.IsButtonDown(Buttons.DPadUp);
            bool padDown = InputManager.IsButtonDown(Buttons.LeftThumbstickDown) || InputManager.IsButtonDown(Buttons.DPadDown);
            bool bVerifyMove = false;
            // Auto-repeat for a held direction. The repeat interval is interpolated from 0.25 s
            // down to 0.1 s over m_timeFromBegToEnd (1 s) of continuous holding. For example,
            // after 0.5 s held, a step fires once more than 0.175 s have passed since the last
            // one. The lerp factor is clamped, so past 1 s the interval stays at 0.1 s.
            if (padLeft || padRight || padUp || padDown)
            {
                m_timeStickDownElapsed       += FlxG.elapsed;
                m_timeStickDownElapsedTotal  += FlxG.elapsed;
                m_timeAutoStickMaxInterpol    = MathHelper.Lerp(m_timeAutoStickMaxBeg, m_timeAutoStickMaxEnd, MathHelper.Clamp(m_timeStickDownElapsedTotal / m_timeFromBegToEnd, 0.0f, 1.0f));
                if (m_timeStickDownElapsed > m_timeAutoStickMaxInterpol)
                {
                    m_timeStickDownElapsed = 0.0f;
                    bVerifyMove = true;
                }
            }
            else
            {
                m_timeStickDownElapsedTotal = 0.0f;
                m_timeStickDownElapsed = 0.0f;
            }

            // Held directions only count on frames where the repeat timer fired, while new presses
            // below still act at once.
            padLeft     &= bVerifyMove;
            padRight    &= bVerifyMove;
            padUp       &= bVerifyMove;
            padDown     &= bVerifyMove;

            // The horizontal and vertical axes are independent, so a diagonal input moves one tile
            // on each axis in the same frame. Within an axis, left wins over right and up wins
            // over down.
            if (InputManager.IsNewButtonPress(Buttons.LeftThumbstickLeft) || InputManager.IsNewButtonPress(Buttons.DPadLeft) || padLeft)
            {
                _move(-GameVars.TileStep, 0, true, true);
            }
            else if (InputManager.IsNewButtonPress(Buttons.LeftThumbstickRight) || InputManager.IsNewButtonPress(Buttons.DPadRight) || padRight)
            {
                _move(GameVars.TileStep, 0.0f, true, true);
            }

            if (InputManager.IsNewButtonPress(Buttons.LeftThumbstickUp) || InputManager.IsNewButtonPress(Buttons.DPadUp) || padUp)
            {
                _move(0.0f, -GameVars.TileStep, true, true);
            }
            else if (InputManager.IsNewButtonPress(Buttons.LeftThumbstickDown) || InputManager.IsNewButtonPress(Buttons.DPadDown) || padDown)
            {
                _move(0.0f, GameVars.TileStep, true, true);
            }

            if (savex != m_cursor.x || savey != m_cursor.y)
            {
                m_bJustMove = true;
            }

            // A fresh press poses while the cursor is shown, and holding A poses again after each
            // step, which lets the player paint a path of blocs.
            if ((m_cursor.visible && InputManager.IsNewButtonPress(Buttons.A)) || (m_bJustMove && InputManager.IsButtonDown(Buttons.A)))
            {
                // A pose needs a preview, no overlap, a valid link and at least one bloc in stock;
                // otherwise the screen shakes briefly.
                if (m_currentBloc != null && !m_bOverlap && m_bLinkedToExitingBloc && m_playerComponent.NumCollectableLeft > 0)
                {
                    // The first bloc of a piece fixes the kernel origin at the cursor's grid cell,
                    // and later blocs are measured from it.
                    if (m_blocCounter == 0)
                    {
                        m_playerComponent.Level.BlocManager.getActorOffsetedGridLocationClamped(m_cursor, m_cursorOffsetx, m_cursorOffsety, out m_cursorIdColOrigin, out m_cursorIdLineOrigin);
                    }

                    m_blocCounter++;
                    _positionateInfoText(m_blocCounter, m_currentBloc);
                    _positionnateBlocUnderCursor();
                    _tweenPoseBloc(m_currentBloc);
                    m_currentPieceGroup.members.Add(m_currentBloc);
                    m_sndPoseBloc.play();

                    // When the piece is complete, every bloc becomes pending and is registered as
                    // removable with the bloc manager, and the scanner looks for lines that
                    // include them.
                    if (m_blocCounter == GameVars.BlocCountToFormPiece)
                    {
                        _hideTextInfo();
                        m_blocCounter = 0;

                        Actor bloc;
                        for (int i = 0; i < m_currentPieceGroup.members.Count; i++)
                        {
                            bloc = (Actor)(m_currentPieceGroup.members[i]);
                            bloc.color = Color.White;
                            bloc.alpha = AlphaBlocNotMaterializedYet;
                            bloc.addFlag(Actor.eSpecialFlag.eSpecialFlag_AvoidStainColor);
                            m_actorToMaterialize.members.Add(bloc);
                            m_playerComponent.Level.BlocManager.registerRemovableBloc(bloc);
                        }
                        m_currentPieceGroup.members.Clear();
                        m_lineScanner.launchLineScanner(false);
                    }
                    else
                    {
                        m_currentBloc.alpha = AlphaBlocNotMaterializedYet;
                    }

                    // The new preview is created after the stock decrement, so the selection check
                    // in syncMaterial sees the reduced stock. The explicit x and y afterwards
                    // replace the truncated spawn point with the posed bloc's exact position.
                    float prex = m_currentBloc.x;
                    float prey = m_currentBloc.y;

                    m_currentBloc = null;
                    m_playerComponent.decreaseCurrentCollectableStock();
                    _addBlocNearPoint(prex, prey);

                    m_currentBloc.x = prex;
                    m_currentBloc.y = prey;

                    // Single-bloc pieces skip the pending stage and are committed at once.
                    if (GameVars.BlocCountToFormPiece == 1)
                    {
                        _realMaterializeBlocs();
                    }
                    // A zero move with checks re-evaluates overlap and linking on the same spot,
                    // which now overlaps the bloc just posed.
                    _move(0.0f, 0.0f, true, false);
                }
                else
                {
                    FlxG.quake.start(0.01f, 0.25f);
                }

                if (m_playerComponent.NumCollectableLeft == 0)
                {
                    m_currentBloc.visible = false;
                }
            }
            else if (InputManager.IsNewButtonPress(Buttons.B))
            {
                _removeLastBloc();
            }
            else if (m_bJustMove)
            {
                m_sndMoveBloc.play();
            }


            // 0.5 + cos(7t) / 2 runs from 1 down to 0 and back about every 0.9 s, and the lerp
            // maps it onto 0.5–1, so the preview starts fully opaque.
            float blocAlphaInterpol = (float)(0.5 + Math.Cos(m_timeElapsed * 7) * 0.5);
            m_alphaBloc = MathHelper.Lerp(0.5f, 1.0f, blocAlphaInterpol);
            m_timeElapsed += FlxG.elapsed;
            m_currentBloc.alpha = m_alphaBloc;

            if (!GameVars.UseHologramZone)
            {
                _updateDelimiterZone();
            }
            m_lineScanner.update();

            // Called every frame, but only acts on the frame the scanner drops from showing a
            // result to Off.
            _checkAchievementIJLOSTZ();
            
            // Runs last so that a cursor hidden this frame also hides the preview.
            _checkCursorVisibility();
            if (m_currentBloc != null && !m_cursor.visible)
            {
                m_currentBloc.visible = false;
            }
        }

        /// <summary>
        /// After a scan result ends, shifts the pending blocs' index positions by their minimum x
        /// and y and marks them in the 4x4 map; blocs more than 3 from the minimum are left out.
        /// Example: blocs at (5,7), (6,7), (5,8) and (6,8) mark cells [0,0], [0,1], [1,0] and
        /// [1,1].
        /// </summary>
        protected void _checkAchievementIJLOSTZ()
        {
            if (m_bCheckIJLOSTZ &&
                m_lineScanner.ScanStateOld == LineScanner.eScanState.eScanState_ScanningLineShowResult &&
                m_lineScanner.ScanState == LineScanner.eScanState.eScanState_Off &&
                m_actorToMaterialize.members.Count >= GameVars.BlocCountToFormPiece)
            {
                int minIdPosX = int.MaxValue;
                int minIdPosY = int.MaxValue;

                Actor a;
                int x, y;
                for (int i = 0; i < m_actorToMaterialize.members.Count; i++)
                {
                    a = (m_actorToMaterialize.members[i]) as Actor;
                    if (a != null)
                    {
                        x = a.IndexPosX;
                        y = a.IndexPosY;

                        if (minIdPosX > x)
                        {
                            minIdPosX = x;
                        }
                        if (minIdPosY > y)
                        {
                            minIdPosY = y;
                        }
                    }
                }

                for (int i = 0; i < 4; ++i)
                {
                    for (int j = 0; j < 4; ++j)
                    {
                        IJLOSTZ[i, j] = false;
                    }
                }
                for (int i = 0; i < m_actorToMaterialize.members.Count; i++)
                {
                    a = (m_actorToMaterialize.members[i]) as Actor;
                    if (a != null)
                    {
                        x = a.IndexPosX - minIdPosX;
                        y = a.IndexPosY - minIdPosY;
                        if( x >= 0 && x < 4 && y >= 0 && y < 4 )
                        {
                            IJLOSTZ[y, x] = true;
                        }
                    }
                }

                _checkAchievementGridIJLOSTZ();
            }
        }

        /// <summary>
        /// Tests the map against seven families of four-cell shapes in order, and bumps the counter
        /// of the first family that matches. Family 0 is four cells in a line along either axis,
        /// family 3 is a 2x2 square, and the others are four-cell shapes inside 3x2 or 2x3 boxes.
        /// Each pattern only tests its listed cells, so extra marked cells do not block a match.
        /// When every counter is non-zero, the achievement unlocks and tracking stops.
        /// </summary>
        protected void _checkAchievementGridIJLOSTZ()
        {
            bool bCheckAchievement = true;
            bool bPieceFound = false;

            if (!bPieceFound)
            {
                if ( 
                    IJLOSTZ[0,0] && IJLOSTZ[0,1] && IJLOSTZ[0,2] && IJLOSTZ[0,3] ||
                    IJLOSTZ[0,0] && IJLOSTZ[1,0] && IJLOSTZ[2,0] && IJLOSTZ[3,0]
                    )
                {
                   m_numPiecesIJLOSTZ[0]++;
                   bPieceFound = true;
                }
            }

            if (!bPieceFound)
            {
                if ( 
                    IJLOSTZ[0,1] && IJLOSTZ[1,1] && IJLOSTZ[2,1] && IJLOSTZ[2,0] ||
                    IJLOSTZ[0,0] && IJLOSTZ[1,0] && IJLOSTZ[1,1] && IJLOSTZ[1,2] ||
                    IJLOSTZ[0,0] && IJLOSTZ[0,1] && IJLOSTZ[1,0] && IJLOSTZ[2,0] ||
                    IJLOSTZ[0,0] && IJLOSTZ[0,1] && IJLOSTZ[0,2] && IJLOSTZ[1,2]
                    )
                {
                    m_numPiecesIJLOSTZ[1]++;
                    bPieceFound = true;
                }
            }

            if (!bPieceFound)
            {
                if ( 
                    IJLOSTZ[0,0] && IJLOSTZ[1,0] && IJLOSTZ[2,0] && IJLOSTZ[2,1] ||
                    IJLOSTZ[0,0] && IJLOSTZ[0,1] && IJLOSTZ[0,2] && IJLOSTZ[1,0] ||
                    IJLOSTZ[0,0] && IJLOSTZ[0,1] && IJLOSTZ[1,1] && IJLOSTZ[2,1] ||
                    IJLOSTZ[1,0] && IJLOSTZ[1,1] && IJLOSTZ[1,2] && IJLOSTZ[0,2]
                    )
                {
                    m_numPiecesIJLOSTZ[2]++;
                    bPieceFound = true;
                }
            }

            // The square from the example above fails every earlier pattern, since each of them
            // needs a cell with index 2 or 3, so it is counted here.
            if (!bPieceFound && 
                IJLOSTZ[0,0] && IJLOSTZ[0,1] && IJLOSTZ[1,0] && IJLOSTZ[1,1])
            {
                m_numPiecesIJLOSTZ[3]++;
                bPieceFound = true;
            }

            if (!bPieceFound)
            {
                if ( 
                    IJLOSTZ[1,0] && IJLOSTZ[1,1] && IJLOSTZ[0,1] && IJLOSTZ[0,2] ||
                    IJLOSTZ[0,0] && IJLOSTZ[1,0] && IJLOSTZ[1,1] && IJLOSTZ[2,1]
                    )
                {
                    m_numPiecesIJLOSTZ[4]++;
                    bPieceFound = true;
                }
            }

            if (!bPieceFound)
            {
                if ( 
                    IJLOSTZ[0,0] && IJLOSTZ[0,1] && IJLOSTZ[0,2] && IJLOSTZ[1,1] ||
                    IJLOSTZ[1,0] && IJLOSTZ[0,1] && IJLOSTZ[1,1] && IJLOSTZ[2,1] ||
                    IJLOSTZ[0,1] && IJLOSTZ[1,0] && IJLOSTZ[1,1] && IJLOSTZ[1,2] ||
                    IJLOSTZ[0,0] && IJLOSTZ[1,0] && IJLOSTZ[2,0] && IJLOSTZ[1,1]
                    )
                {
                    m_numPiecesIJLOSTZ[5]++;
                    bPieceFound = true;
                }
            }

            if (!bPieceFound)
            {
                if ( 
                    IJLOSTZ[0,0] && IJLOSTZ[0,1] && IJLOSTZ[1,1] && IJLOSTZ[1,2] ||
                    IJLOSTZ[0,1] && IJLOSTZ[1,1] && IJLOSTZ[1,0] && IJLOSTZ[2,0]
                    )
                {
                    m_numPiecesIJLOSTZ[6]++;
                    bPieceFound = true;
                }
            }

            for (int i = 0; i < m_numPiecesIJLOSTZ.Length; i++)
            {
                if (m_numPiecesIJLOSTZ[i] == 0)
                {
                    bCheckAchievement = false;
                    break;
                }
            }

            if (bCheckAchievement)
            {
                AchievementManager.Instance().unlockAchievement("ACH_IJLOSTZ");
                m_bCheckIJLOSTZ = false;
            }
        }

        /// <summary>
        /// Stops the preview's shake and tweens its scale from the preview's 0.5 back to 1 over
        /// half a second with a bouncing ease.
        /// </summary>
        protected void _tweenPoseBloc(Actor _bloc)
        {
            m_currentBloc.Shake = false;
            m_currentBloc.ShakeX = 0;
            m_currentBloc.ShakeY = 0;
            m_playerComponent.Level.TweenManager.ToScale(m_currentBloc, Vector2.One, 0.5f, EaseType.EASE_OUTBOUNCE);
        }
        /// <summary>
        /// Clears the shake and AlwaysVisible settings that syncMaterial gives a preview, once the
        /// bloc is committed.
        /// </summary>
        protected void _undoActorHack(Actor _bloc)
        {
            _bloc.Shake = false;
            _bloc.ShakeX = 0.0f;
            _bloc.ShakeY = 0.0f;
            _bloc.AlwaysVisible = false;
        }

        /// <summary>
        /// Hides the cursor as soon as stock plus posed blocs can no longer complete a piece, and
        /// asks to show it again when they can; for example, a piece of 4 with 2 posed and 1 in
        /// stock hides it.
        /// </summary>
        protected void _checkCursorVisibility()
        {
            if (m_cursor.visible && m_playerComponent.NumCollectableLeft + m_blocCounter < GameVars.BlocCountToFormPiece)
            {
                _showHideCursorGrid(false);
            }
            else if (!m_cursor.visible && m_playerComponent.NumCollectableLeft + m_blocCounter >= GameVars.BlocCountToFormPiece)
            {
                _showHideCursorGrid(true);
            }
        }

        /// <summary>
        /// Reverses the cursor placement done in _move: the bloc goes to the cursor position minus
        /// the offset.
        /// </summary>
        protected void _positionnateBlocUnderCursor()
        {
            m_currentBloc.x = m_cursor.x - m_cursorOffsetx;
            m_currentBloc.y = m_cursor.y - m_cursorOffsety;
        }

        /// <summary>
        /// Undo is possible when blocs are posed in the current piece or when blocs of finished
        /// pieces are pending.
        /// </summary>
        public bool canUndo()
        {
            return (m_blocCounter > 0 || m_actorToMaterialize.members.Count > 0);
        }
        /// <summary>
        /// Undoes one pose. In the middle of a piece, it pops the last posed bloc. Otherwise, if a
        /// whole piece is pending, it removes the newest pending bloc and moves the rest of that
        /// piece back into the current piece, so building resumes one bloc short. In both cases the
        /// removed bloc is refunded to the stock, its material is selected, and the preview is
        /// rebuilt in its place.
        /// </summary>
        protected void _removeLastBloc()
        {
            Actor bloc = null;

            if (m_blocCounter > 0)
            {
                if (m_currentPieceGroup.members.Count > 0)
                {
                    bloc = m_currentPieceGroup.members.Last() as Actor;
                    m_currentPieceGroup.members.Remove(bloc);
                    m_blocCounter--;
                    m_arrBlocCountDownTexts[m_blocCounter].visible = false;
                }
            }
            else if (m_actorToMaterialize.members.Count >= GameVars.BlocCountToFormPiece)
            {
                bloc = m_actorToMaterialize.members.Last() as Actor;
                m_actorToMaterialize.members.Remove(bloc);
                _unregisterActorForScan(bloc);

                {
                    Actor other = null;
                    int curBloc;
                    // Inserting at index 0 keeps pose order: with a piece of 4 and pending blocs 1
                    // to 8, removing 8 moves 7, then 6, then 5 to the front, leaving [5, 6, 7].
                    for (curBloc = 0; curBloc < (GameVars.BlocCountToFormPiece - 1); curBloc++)
                    {
                        other = m_actorToMaterialize.members.Last() as Actor;
                        m_actorToMaterialize.members.Remove(other);
                        _unregisterActorForScan(other);

                        m_currentPieceGroup.members.Insert(0, other);
                    }

                    m_blocCounter = (GameVars.BlocCountToFormPiece - 1);
                    _updateCurrentPieceGroupTextAndColor();

                    // The first remaining bloc becomes the kernel origin again, and the kernel is
                    // forced there because m_blocCounter is no longer 0.
                    Actor blocToReposition = ((m_currentPieceGroup.members[0]) as Actor);
                    m_playerComponent.Level.BlocManager.getActorGridLocation(blocToReposition, out m_cursorIdColOrigin, out m_cursorIdLineOrigin);
                    _positionateCursorKernenGrid(blocToReposition, true, true);
                    _updateCursorKernenGridVisibility_MultiBloc(0.0f, 0.0f);
                    // The pending set has changed, so lines are scanned again.
                    m_lineScanner.launchLineScanner(false);
                }
            }

            // The preview and cursor take the removed bloc's place before syncMaterial, which
            // copies the preview's position into its replacement.
            if (bloc != null)
            {
                m_currentBloc.x = bloc.x;
                m_currentBloc.y = bloc.y;
                m_cursor.x = bloc.x + m_cursorOffsetx;
                m_cursor.y = bloc.y + m_cursorOffsety;

                m_playerComponent.increaseCollectableStock(bloc.Material);
                m_playerComponent.changeCollectableIndex(bloc.Material);
                m_playerComponent.Level.removeActorFromLayer(m_blocLayer, bloc);
                bloc.kill();
                _move(0, 0.0f, true, false);
                syncMaterial();
                m_sndCancelBloc.play();
            }
        }

        /// <summary>
        /// Reverses the registration done when a piece completes: it drops the blink and line flags
        /// and removes the bloc from the bloc manager's removable set.
        /// </summary>
        protected void _unregisterActorForScan(Actor _actor)
        {
            _actor.removeFlag(Actor.eSpecialFlag.eSpecialFlag_MustBlink);
            _actor.removeFlag(Actor.eSpecialFlag.eSpecialFlag_InALine);
            m_playerComponent.Level.BlocManager.unregisterRemovableBloc(_actor);
        }
        /// <summary>
        /// Reapplies the pending look and labels for the current piece. Slots holding a bloc get
        /// white at half alpha and a positioned label, and the remaining slots get a null actor so
        /// their labels are hidden.
        /// </summary>
        protected void _updateCurrentPieceGroupTextAndColor()
        {
            int numBlocInPiece = m_currentPieceGroup.members.Count;
            Actor bloc = null;
            for(int i = 0; i < GameVars.BlocCountToFormPiece; ++i )
            {
                if( i < numBlocInPiece )
                {
                    bloc = (m_currentPieceGroup.members[i]) as Actor;
                    bloc.color = Color.White;
                    bloc.alpha = AlphaBlocNotMaterializedYet;
                }
                else
                {
                    bloc = null;
                }
                _positionateInfoText(i + 1, bloc);
            }
        }

        /// <summary>
        /// Moves the preview by (dx, dy) and keeps the cursor at preview plus offset. A real move
        /// first computes the target grid cell and is dropped if that cell leaves the visible
        /// overlay bounds. With checks on, it refreshes piece hints, overlap, linking, colour and
        /// kernel position, and CursorMoved fires when the cursor position or pose availability
        /// changed. With checks off, it is a plain shift, which _checkLinking uses to probe
        /// neighbours without recursing.
        /// </summary>
        protected void _move(float dx, float dy, bool _bCheckOverlapsAndLink, bool _bRealMove)
        {
            // Nothing moves while the cursor is hidden, and this includes the probe shifts from
            // _checkLinking.
            if (!m_cursor.visible)
            {
                return;
            }
            m_cursor.x = m_currentBloc.x + m_cursorOffsetx;
            m_cursor.y = m_currentBloc.y + m_cursorOffsety;

            if ((dx != 0.0f || dy != 0.0f) && _bRealMove)
            {
                m_playerComponent.Level.BlocManager.getPointGridLocationClamped(m_cursor.getCenterX(), m_cursor.getCenterY(), out m_currentBlocColId, out m_currentBlocLineId);
                // dy is subtracted because grid lines grow upward while screen y grows downward: a
                // dy of +TileStep lowers the line by one.
                m_currentBlocLineId -= (int)(dy / GameVars.TileStep);
                m_currentBlocColId += (int)(dx / GameVars.TileStep);
                if (m_currentBlocLineId < m_fullscreenGridLineIdMin
                    ||
                    m_currentBlocLineId > m_fullscreenGridLineIdMax
                    ||
                    m_currentBlocColId < m_fullscreenGridColIdMin
                    ||
                    m_currentBlocColId > m_fullscreenGridColIdMax)
                {
                    return;
                }
            }

            float savex = m_cursor.x;
            float savey = m_cursor.y;
            bool bWasAvailable = this.cursorPoseAvailable();

            m_currentBloc.x += dx;
            m_currentBloc.y += dy;
            m_cursor.x = m_currentBloc.x + m_cursorOffsetx;
            m_cursor.y = m_currentBloc.y + m_cursorOffsety;

            // For a piece in progress, the preview snaps under the cursor as adjusted by
            // _computeNextCursorPosition.
            if (_bCheckOverlapsAndLink)
            {
                if (m_blocCounter != 0)
                {
                    if (_updateCursorKernenGridVisibility_MultiBloc(dx, dy))
                    {
                        _positionnateBlocUnderCursor();
                    }
                }
            }

            if (_bCheckOverlapsAndLink)
            {
                _checkOverlaps();
                // Linking is only evaluated when there is no overlap, so m_bLinkedToExitingBloc
                // keeps its previous value while overlapping; cursorPoseAvailable still fails
                // through m_bOverlap.
                if (!m_bOverlap)
                {
                    _checkLinking();
                }
                _updateColor();
            }

            if (_bCheckOverlapsAndLink)
            {
                // Passing false for force means the kernel follows the cursor only while no bloc
                // of the piece is posed.
                _positionateCursorKernenGrid(m_cursor, false, false);
                if (m_blocCounter == 0)
                {
                    _updateCursorKernenGridVisibility_OneBloc();
                }
            }

            if (m_logicCursorMoved != null)
            {
                if ((savex != m_cursor.x) || (savey != m_cursor.y) || (bWasAvailable != cursorPoseAvailable()))
                {
                    m_logicCursorMoved(this, null);
                }
            }
        }

        /// <summary>
        /// Checks in order and stops at the first hit: existing blocs, then pending blocs and the
        /// current piece (for pieces larger than one), then the player, enemies at 0.9 scale, and
        /// finally the level bounds.
        /// </summary>
        protected void _checkOverlaps()
        {
            m_bOverlap = false;

            if (GameVars.BlocCountToFormPiece == 1)
            {
                m_bOverlap = m_playerComponent.Level.BlocManager.isOverlappingExistingBlocs(m_currentBloc);
            }
            else
            {
                if (m_playerComponent.Level.BlocManager.isOverlappingExistingBlocs(m_currentBloc))
                {
                    m_bOverlap = true;
                }
                if (!m_bOverlap && m_actorToMaterialize.members.Count > 0)
                {
                    m_bOverlap = m_actorToMaterialize.BelleroU_overlapSomething(m_currentBloc);
                }
                if (!m_bOverlap && m_currentPieceGroup.members.Count > 0)
                {
                    m_bOverlap = m_currentPieceGroup.BelleroU_overlapSomething(m_currentBloc);
                }
            }

            if (!m_bOverlap && m_playerComponent.Owner.overlaps(m_currentBloc))
            {
                m_bOverlap = true;
            }
            if (!m_bOverlap)
            {
                m_bOverlap = m_playerComponent.Owner.Level.Ennemies.BelleroU_overlapSomethingWithScale(m_currentBloc, 0.9f);
            }
            if (!m_bOverlap)
            {
                m_bOverlap = _outsideLevelBounds();
            }
        }

        /// <summary>
        /// The level's left-bottom corner carries the larger y and its right-top corner the
        /// smaller, since y grows downward; the preview is outside when any of its edges crosses
        /// them.
        /// </summary>
        protected bool _outsideLevelBounds()
        {
            Vector2 vectLeftBottom = m_playerComponent.Level.LeftBottom;
            Vector2 vectRightTop = m_playerComponent.Level.RightTop;

            float minX = m_currentBloc.x;
            float maxX = m_currentBloc.x + m_currentBloc.width;
            float minY = m_currentBloc.y;
            float maxY = m_currentBloc.y + m_currentBloc.height;

            if (minX < vectLeftBottom.X
                ||
                maxX > vectRightTop.X
                ||
                minY < vectRightTop.Y
                ||
                maxY > vectLeftBottom.Y
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// An empty stock hides the preview and shows a red cursor. Otherwise, an overlap or a
        /// missing link turns both red, hiding the preview only on overlap, and a valid spot shows
        /// a white preview with a green cursor.
        /// </summary>
        protected void _updateColor()
        {
            if (m_playerComponent.NumCollectableLeft == 0)
            {
                m_cursor.color = Color.Red;
                m_cursor.play("cursorKo");
                m_currentBloc.visible = false;
            }
            else
            {
                if (m_bOverlap || !m_bLinkedToExitingBloc)
                {
                    m_currentBloc.color = Color.Red;
                    m_currentBloc.visible = !m_bOverlap;
                    m_cursor.color = Color.Red;
                    m_cursor.play("cursorKo");
                }
                else
                {
                    m_currentBloc.color = Color.White;
                    m_cursor.color = Color.Green;
                    m_cursor.play("cursorOk");
                    m_currentBloc.visible = true;
                }
            }
        }

        /// <summary>
        /// Shifts the preview by each of the four link offsets, in tiles, and back again, stopping
        /// at the first hit. For a first bloc, a neighbour holding an existing or pending bloc
        /// counts. From the second bloc on, only blocs of the current piece count, so a piece grows
        /// as one connected shape.
        /// </summary>
        protected void _checkLinking()
        {
            m_bLinkedToExitingBloc = false;
            if (GameVars.BlocCountToFormPiece == 1)
            {
                m_bLinkedToExitingBloc = m_playerComponent.Level.BlocManager.isLinkedToExistingBlocs(m_currentBloc);
            }
            else
            {
                Point point = Point.Zero;
                for (uint i = 0; !m_bLinkedToExitingBloc && i < 4; i++)
                {
                    point = PieceDefVars.PieceLinkOffets[i];
                    point.X = point.X * GameVars.TileStep;
                    point.Y = point.Y * GameVars.TileStep;
                    _move(point.X, point.Y, false, false);

                    if (m_blocCounter == 0)
                    {
                        if (m_playerComponent.Level.BlocManager.isOverlappingExistingBlocs(m_currentBloc))
                        {
                            m_bLinkedToExitingBloc = true;
                        }
                        if (!m_bLinkedToExitingBloc && m_actorToMaterialize.members.Count > 0)
                        {
                            m_bLinkedToExitingBloc = m_actorToMaterialize.BelleroU_overlapSomething(m_currentBloc);
                        }
                    }
                    if (!m_bLinkedToExitingBloc && m_currentPieceGroup.members.Count > 0)
                    {
                        m_bLinkedToExitingBloc = m_currentPieceGroup.BelleroU_overlapSomething(m_currentBloc);
                    }

                    _move(-point.X, -point.Y, false, false);
                }
            }
        }

        /// <summary>
        /// Uses the same conditions that update checks before posing, apart from the preview
        /// existing.
        /// </summary>
        public bool cursorPoseAvailable()
        {
            return (!m_bOverlap && m_bLinkedToExitingBloc && m_playerComponent.NumCollectableLeft > 0);
        }

        /// <summary>
        /// Replaces the preview with a new actor for the currently selected collectable. An
        /// existing preview's position is kept by copying it into the spawn point before the kill;
        /// otherwise the snapped spawn point is used. The new preview starts at half scale with
        /// shake and AlwaysVisible set, and its colour reflects the current overlap and link state.
        /// </summary>
        public void syncMaterial()
        {
            if (m_currentBloc != null)
            {
                m_spawnx = m_currentBloc.x;
                m_spawny = m_currentBloc.y;
            }
            _killCurrentBloc();

            m_playerComponent.checkCollectableSelectedIndex();

            m_currentBloc = m_playerComponent.Level.instanciateActor(m_playerComponent.getBlocActorId(m_playerComponent.getCollectableSelectedIndex()));
            m_playerComponent.Level.addActorToLayer( m_blocLayer, m_currentBloc );
            m_currentBloc.scale = 0.5f;
            m_currentBloc.Shake = true;
            m_currentBloc.ShakeX = CurrentBlocOffsetx;
            m_currentBloc.ShakeY = CurrentBlocOffsety;
            m_currentBloc.AlwaysVisible = true;
            m_currentBloc.x = m_spawnx;
            m_currentBloc.y = m_spawny;
            _updateColor();
        }

    }

    }
