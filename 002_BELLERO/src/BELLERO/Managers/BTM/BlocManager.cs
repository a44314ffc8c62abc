/*
 * Keeps two bloc-sized grids over a level, one for removable blocs and one for fixed ground.
 * Columns come from x and lines count upward from the bottom of the level, using the negated
 * bottom y. Actors register and unregister themselves, and queries read neighbours, support and
 * occupancy from both grids, usually preferring the removable one. Registering a removable bloc,
 * or checking a hologram area, scans a run of BlocManagerTick columns in one line; a full run
 * becomes a Line that update() either blinks and then passes to the level's removeActorsToPhysic,
 * or pulses in alpha as a highlight. collideFast and overlapFastWithScale test only the cells
 * around an actor and reuse one collision event, while ground auto-animation picks an animation
 * name from a bitmask of filled neighbouring cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELLERO.BTM;
using org.flixel;
using Microsoft.Xna.Framework;
using BELLERO.Util;

namespace BELLERO.Managers.BTM
{
    public class BlocManager
    {
        #region inner
        /// <summary>
        /// A run of BlocManagerTick removable blocs found full in one line. It either blinks and
        /// then removes its members, or only has its alpha driven; the owner decides which by the
        /// list it keeps it in.
        /// </summary>
        protected class Line
        {
            public Line()
            {
                // Countdown in the same units as FlxG.elapsed; update() keeps blinking while it is
                // zero or more.
                m_timeBlinkLeft = GameVars.LineBlinkingTime;
                m_members = new List<Actor>(GameVars.BlocManagerTick);
                m_bDone = false;
            }

            public void addActorToLine(Actor _actor)
            {
                m_members.Add(_actor);
            }

            public bool Done
            {
                get { return m_bDone; }
            }

            /// <summary>
            /// Restores full opacity when the highlight set is cleared, so members don't stay
            /// faded.
            /// </summary>
            public void unhilight()
            {
                foreach (Actor a in m_members)
                {
                    a.alpha = 1.0f;
                }
            }

            /// <summary>
            /// Applies to every member the single alpha value that BlocManager.update() computes
            /// once per frame.
            /// </summary>
            public void updateHilight(float _alpha)
            {
                foreach (Actor a in m_members)
                {
                    a.alpha = _alpha;
                }
            }

            /// <summary>
            /// Each call while time remains flips every member's visibility, so the blink rate
            /// follows the frame rate rather than a fixed period. Once the countdown drops below
            /// zero, the members are passed to their level's removeActorsToPhysic exactly once,
            /// guarded by m_bDone, and Done then tells the owner to drop the line.
            /// </summary>
            public void update()
            {
                if (m_timeBlinkLeft >= 0)
                {
                    foreach (Actor a in m_members)
                    {
                        a.visible = !a.visible;
                    }

                    m_timeBlinkLeft -= FlxG.elapsed;
                }
                else if (!m_bDone)
                {
                    foreach (Actor a in m_members)
                    {
                        a.Level.removeActorsToPhysic(a);
                    }

                    m_bDone = true;
                }
            }

            protected float m_timeBlinkLeft;
            protected List<Actor> m_members;
            protected bool m_bDone;
        }
        #endregion

        #region const

        /// <summary>
        /// Angular speed fed to Math.Cos in update(); at 10 the alpha pulse repeats about every
        /// 0.63 seconds (2π/10).
        /// </summary>
        private const float HilightSpeed = 10.0f;
        /// <summary>
        /// Lowest alpha of the pulse; highlighted blocs swing between this and 1.
        /// </summary>
        private const float MinAlphaHilight = 0.2f;
        #endregion
        #region public property
        /// <summary>
        /// Last column index, taken from the width after it was padded up to a multiple of
        /// BlocManagerTick.
        /// </summary>
        public int MaxValidColId
        {
            get { return m_gridWidthInBloc - 1; }
        }

        public int MinValidColId
        {
            get { return 0; }
        }

        public int MaxValidLineId
        {
            get { return m_gridHeightInBloc - 1; }
        }

        public int MinValidLineId
        {
            get { return 0; }
        }

        #endregion

        #region public
        /// <summary>
        /// Sizes both grids from the level's dimensions. Width and height are rounded to the
        /// nearest whole bloc, then the width is padded up to a multiple of BlocManagerTick so
        /// every zone of tick columns is complete. For example, a 736-wide level with TileStep 32
        /// gives 23 columns, and with a tick of 10 the remainder 3 pads it to 30.
        /// </summary>
        public BlocManager(Level _ownerLevel)
        {
            m_level = _ownerLevel;

            float levelWidth = m_level.getWidth();
            float levelHeight = m_level.getHeight();

            // World width of one zone, used by _getActorZoneId.
            m_gridTick = ((float)GameVars.BlocManagerTick * GameVars.TileStep);

            m_gridWidthInBloc = (int)((levelWidth/GameVars.TileStep) + 0.5f);
            m_gridHeightInBloc = (int)((levelHeight/GameVars.TileStep) + 0.5f);

            int remainder = m_gridWidthInBloc % GameVars.BlocManagerTick;
            if (remainder > 0)
            {
                m_gridWidthInBloc = m_gridWidthInBloc - remainder + GameVars.BlocManagerTick;
            }

            m_2dGridRemovable = new Actor[m_gridHeightInBloc, m_gridWidthInBloc];
            m_2dGridUnremovable = new Actor[m_gridHeightInBloc, m_gridWidthInBloc];
        }

        public Actor isCollidingWithBlocBelow(Actor _actor, float _bottomMarginOffset)
        {
            Actor res = null;

            int ibloc = 0, jbloc = 0;

            _getPointGridLocationNoCheck(_actor.x, _actor.y, out ibloc, out jbloc);

            int neighbourHoodToCheck = 2;
            int countTest = 0;
            // Start one line below the actor's cell.
            --jbloc;
            Actor foundActor;
            float playerBot = _actor.getBottom() + _bottomMarginOffset;

            while (res == null && jbloc >= 0 && countTest < neighbourHoodToCheck)
            {
                foundActor = m_2dGridRemovable[jbloc, ibloc];
                if (foundActor != null && foundActor.getTop() <= playerBot)
                {
                    res = foundActor;
                }
                else
                {
                    foundActor = m_2dGridUnremovable[jbloc, ibloc];
                    if (foundActor != null && foundActor.getTop() <= playerBot)
                    {
                        res = foundActor;
                    }
                }
                ++countTest;
                --jbloc;
            }

            return res;
        }

        /// <summary>
        /// A slot is occupied when either grid holds an actor other than the one given, so an actor
        /// can test its own slot while ignoring itself. Indices outside the grid report free.
        /// </summary>
        public bool isBlocSlotOccupied(int _idLine, int _idCol, Actor _dontConsiderThisActor)
        {
            bool bRes = false;

            if (_idLine >= 0 && _idCol >= 0 
                && _idLine < m_gridHeightInBloc && _idCol < m_gridWidthInBloc)
            {
                Actor removable = m_2dGridRemovable[_idLine, _idCol];
                if (removable != null && !removable.Equals(_dontConsiderThisActor))
                {
                    bRes = true;
                }

                if (!bRes)
                {
                    removable = m_2dGridUnremovable[_idLine, _idCol];
                    if (removable != null && !removable.Equals(_dontConsiderThisActor))
                    {
                        bRes = true;
                    }
                }
            }

            return bRes;
        }
        /// <summary>
        /// Same test without exclusion; out-of-range indices are free, not blocked.
        /// </summary>
        public bool isBlocSlotOccupied(int _idLine, int _idCol)
        {
            bool bRes = false;

            if (_idLine >= 0 && _idCol >= 0
                && _idLine < m_gridHeightInBloc && _idCol < m_gridWidthInBloc)
            {
                bRes = m_2dGridRemovable[_idLine, _idCol] != null || m_2dGridUnremovable[_idLine, _idCol] != null;
            }

            return bRes;
        }

        public void positionateActorOnGrid(Actor _actor, int _idLine, int _idCol)
        {
            _actor.x = _idCol * GameVars.TileStep;
            _actor.y = -(_idLine + 1) * GameVars.TileStep;
        }

        /// <summary>
        /// The removable bloc wins when both grids hold an actor. Fixed ground is returned only if
        /// the slot has no removable bloc and the flag allows it, and out-of-range slots give null.
        /// </summary>
        public Actor getActorInBlocSlot(int _idLine, int _idCol, bool _onlyRemovableActor)
        {
            Actor res = null;

            if (_idLine >= 0 && _idCol >= 0
                && _idLine < m_gridHeightInBloc && _idCol < m_gridWidthInBloc)
            {
                res = m_2dGridRemovable[_idLine, _idCol];

                if (res == null && !_onlyRemovableActor)
                {
                    res = m_2dGridUnremovable[_idLine, _idCol];
                }
            }

            return res;
        }

        public Actor getGroundActorInBlocSlot(int _idLine, int _idCol)
        {
            Actor res = null;

            if (_idLine >= 0 && _idCol >= 0
                && _idLine < m_gridHeightInBloc && _idCol < m_gridWidthInBloc)
            {
                res = m_2dGridUnremovable[_idLine, _idCol];
            }

            return res;
        }

        /// <summary>
        /// Asks the level to recompute the animation of fixed auto-animated ground in the 3×3 block
        /// around the actor, clamped to the grid, skipping pieces that are dying or flagged for
        /// removal. Only the unremovable grid is scanned, so the centre cell is included.
        /// </summary>
        public void diffuseRecomputeAutoAnimFlag(Actor _actor)
        {
            int ili, co;

            getActorGridLocation(_actor, out co, out ili);

            int mincol = Math.Max( co - 1, MinValidColId);
            int maxcol = Math.Min(co + 1, MaxValidColId);

            int minli = Math.Max(ili - 1, MinValidLineId);
            int maxli = Math.Min(ili + 1, MaxValidLineId);

            Actor tmpA = null;
            for (int li = minli; li <= maxli; ++li)
            {
                for (int co2 = mincol; co2 <= maxcol; ++co2)
                {
                    tmpA = m_2dGridUnremovable[li, co2];
                    if (tmpA != null && tmpA.Material == Actor.eActorMaterial.eActorMaterial_UnbreakableAutoAnim)
                    {
                        if (!tmpA.Dying && !tmpA.hasFlag(Actor.eSpecialFlag.eSpecialFlag_GroundToBeRemoved))
                        {
                            tmpA.Level.addToRecomputeGroundAnimActor(tmpA);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Only a live removable bloc receives the message; fixed ground and out-of-range slots are
        /// ignored silently.
        /// </summary>
        public void sendMessageToBlocId(int _idLine, int _idCol, Actor.eGenericMessage _message, Actor _sender)
        {
            if (_idLine >= 0 && _idCol >= 0
                && _idLine < m_gridHeightInBloc && _idCol < m_gridWidthInBloc)
            {
                Actor removable = m_2dGridRemovable[_idLine, _idCol];
                if (removable != null && !removable.Dying)
                {
                    removable.handleGenericMessage(_message, _sender);
                }
            }
        }

        public bool isBlocSlotBelowOccupied(Actor _actor)
        {
            int idCol, idLine;

            _getActorGridLocation(_actor, out idCol, out idLine);

            bool res = false;
            if (idLine > 0)
            {
                res = (m_2dGridRemovable[idLine - 1, idCol] != null || m_2dGridUnremovable[idLine - 1, idCol] != null);
            }
            else
            {
                res = true;
            }

            return res;
        }

        public bool isBlocSlotBelowOccupied(Actor _actor, bool _bExcludingActor)
        {
            if (_bExcludingActor)
            {
                int idCol, idLine;

                _getActorGridLocation(_actor, out idCol, out idLine);

                bool res = false;
                if (idLine > 0)
                {
                    Actor removable = m_2dGridRemovable[idLine - 1, idCol];
                    Actor unremovable = m_2dGridUnremovable[idLine - 1, idCol];

                    if (removable != null && _actor.Equals(removable))
                    {
                        removable = null;
                    }
                    if (unremovable != null && _actor.Equals(unremovable))
                    {
                        unremovable = null;
                    }

                    res = (removable != null || unremovable != null);
                }
                else
                {
                    res = true;
                }

                return res;
            }
            else
            {
                return isBlocSlotBelowOccupied(_actor);
            }
        }

        public bool isBottomGridBloc(Actor _actor)
        {
            int idCol, idLine;

            _getActorGridLocation(_actor, out idCol, out idLine);

            return idLine == 0;
        }

        /// <summary>
        /// Each direction returns the removable bloc if present, else the fixed one, and null
        /// beyond the grid edge. Up is line + 1 because lines count upward.
        /// </summary>
        public void getNeighbourActors(Actor _centralActor, out Actor _upActor, out Actor _downActor, out Actor _leftActor, out Actor _rightActor)
        {
            int idCol, idLine;

            _getActorGridLocation(_centralActor, out idCol, out idLine);

            if (idLine < m_gridHeightInBloc - 1)
            {
                _upActor = m_2dGridRemovable[idLine + 1, idCol];
                if (_upActor == null)
                {
                    _upActor = m_2dGridUnremovable[idLine + 1, idCol];
                }
            }
            else
            {
                _upActor = null;
            }

            if (idLine > 0)
            {
                _downActor = m_2dGridRemovable[idLine - 1, idCol];
                if (_downActor == null)
                {
                    _downActor = m_2dGridUnremovable[idLine - 1, idCol];
                }
            }
            else
            {
                _downActor = null;
            }

            if (idCol > 0)
            {
                _leftActor = m_2dGridRemovable[idLine, idCol - 1];
                if (_leftActor == null)
                {
                    _leftActor = m_2dGridUnremovable[idLine, idCol - 1];
                }
            }
            else
            {
                _leftActor = null;
            }

            if (idCol < m_gridWidthInBloc - 1)
            {
                _rightActor = m_2dGridRemovable[idLine, idCol + 1];
                if (_rightActor == null)
                {
                    _rightActor = m_2dGridUnremovable[idLine, idCol + 1];
                }
            }
            else
            {
                _rightActor = null;
            }
        }

        /// <summary>
        /// Compares only the four orthogonal neighbours returned by getNeighbourActors and returns
        /// true on the first with the same Material. The neighbours are written into the
        /// m_*ActorRef fields, which keep the last ones found after the call.
        /// </summary>
        public bool isAnyNeighbourActorsDiagonalsSameMaterial(Actor _centralActor)
        {
            m_upActorRef = null; m_downActorRef = null; m_leftActorRef = null; m_rightActorRef = null;
            getNeighbourActors(_centralActor, out m_upActorRef, out m_downActorRef, out m_leftActorRef, out m_rightActorRef);

            Actor tmp = m_upActorRef;
            if (tmp != null && tmp.Material == _centralActor.Material)
            {
                return true;
            }

            tmp = m_downActorRef;
            if (tmp != null && tmp.Material == _centralActor.Material)
            {
                return true;
            }

            tmp = m_leftActorRef;
            if (tmp != null && tmp.Material == _centralActor.Material)
            {
                return true;
            }

            tmp = m_rightActorRef;
            if (tmp != null && tmp.Material == _centralActor.Material)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same lookup for the four corner cells. A corner is null if either its line step or its
        /// column step leaves the grid.
        /// </summary>
        public void getNeighbourActorsDiagonals(Actor _centralActor, out Actor _leftTopActor, out Actor _leftDownActor, out Actor _rightTopActor, out Actor _rightDownActor)
        {
            int idCol, idLine;

            _getActorGridLocation(_centralActor, out idCol, out idLine);

            if (idLine < m_gridHeightInBloc - 1 && idCol > 0)
            {
                _leftTopActor = m_2dGridRemovable[idLine + 1, idCol - 1];
                if (_leftTopActor == null)
                {
                    _leftTopActor = m_2dGridUnremovable[idLine + 1, idCol - 1];
                }
            }
            else
            {
                _leftTopActor = null;
            }

            if (idLine > 0 && idCol > 0)
            {
                _leftDownActor = m_2dGridRemovable[idLine - 1, idCol - 1];
                if (_leftDownActor == null)
                {
                    _leftDownActor = m_2dGridUnremovable[idLine - 1, idCol - 1];
                }
            }
            else
            {
                _leftDownActor = null;
            }

            if (idCol < m_gridWidthInBloc - 1 && idLine < m_gridHeightInBloc - 1)
            {
                _rightTopActor = m_2dGridRemovable[idLine + 1, idCol + 1];
                if (_rightTopActor == null)
                {
                    _rightTopActor = m_2dGridUnremovable[idLine + 1, idCol + 1];
                }
            }
            else
            {
                _rightTopActor = null;
            }

            if (idLine > 0 && idCol < m_gridWidthInBloc - 1)
            {
                _rightDownActor = m_2dGridRemovable[idLine - 1, idCol + 1];
                if (_rightDownActor == null)
                {
                    _rightDownActor = m_2dGridUnremovable[idLine - 1, idCol + 1];
                }
            }
            else
            {
                _rightDownActor = null;
            }
        }

        public Actor getActorInBlocSlotBelow(Actor _actor)
        {
            Actor res = null;

            int idCol, idLine;

            _getActorGridLocation(_actor, out idCol, out idLine);

            if (idLine > 0)
            {
                res = m_2dGridRemovable[idLine - 1, idCol];
                if (res == null)
                {
                    res = m_2dGridUnremovable[idLine - 1, idCol];
                }
            }

            return res;
        }

        /// <summary>
        /// Float remainder test on both coordinates: an x of 64 with TileStep 32 passes, but 65
        /// does not.
        /// </summary>
        public bool isAlignedWithGrid(Actor _actor)
        {
            bool bRes = true;

            if (_actor.x % GameVars.TileStep != 0 || _actor.y % GameVars.TileStep != 0)
            {
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// Also reports the slot used, computed from the actor's bottom-left before it is stored.
        /// </summary>
        public void registerRemovableBloc(Actor _actor, out int _idCol, out int _idLine, bool _bSafe)
        {
            _getActorGridLocation(_actor, out _idCol, out _idLine);
            registerRemovableBloc(_actor, _bSafe);
        }

        /// <summary>
        /// Overwrites whatever removable bloc held the slot. When hologram zones are off, placing a
        /// bloc immediately tests the zone run in its line, and a full run is queued to blink and
        /// be removed.
        /// </summary>
        public void registerRemovableBloc(Actor _actor, bool _bSafe)
        {
            int idCol, idLine;

            _getActorGridLocation(_actor, out idCol, out idLine);

            m_2dGridRemovable[idLine, idCol] = _actor;

            if (!GameVars.UseHologramZone)
            {
                _checkLine(idCol, idLine);
            }
        }

        public void registerRemovableBloc(Actor _actor)
        {
            registerRemovableBloc(_actor, false);
        }

        public void hilightLineHologramArea(int _leftTopLineId, int _leftTopColId)
        {
            unhilightLines();

            int maxI = (GameVars.HologramBlocHeight > 0 ? _leftTopLineId - 1 : m_gridHeightInBloc - 1);
            int minI = (GameVars.HologramBlocHeight > 0 ? _leftTopLineId - GameVars.HologramBlocHeight : 0);

            for (int i = maxI; i >= minI; --i)
            {
                if (i < 0 || i >= m_gridHeightInBloc)
                {
                    continue;
                }
                _checkLineGeneric(_leftTopColId, i, true);
            }

        }

        /// <summary>
        /// Clearing after unhilighting stops update() from driving alpha on these blocs.
        /// </summary>
        public void unhilightLines()
        {
            if (m_linesHilight.Count > 0)
            {
                foreach (var line in m_linesHilight)
                {
                   line.unhilight();
                }

                m_linesHilight.Clear();
            }
        }

        /// <summary>
        /// Uses the same line range as hilightLineHologramArea, but full runs go to m_lines, so
        /// they blink and get removed. Existing highlights are left as they are.
        /// </summary>
        public void checkHologramArea(int _leftTopLineId, int _leftTopColId)
        {
            int maxI = (GameVars.HologramBlocHeight > 0 ? _leftTopLineId - 1 : m_gridHeightInBloc - 1);
            int minI = (GameVars.HologramBlocHeight > 0 ? _leftTopLineId - GameVars.HologramBlocHeight : 0);

            for (int i = maxI; i >= minI; --i)
            {
                if (i < 0 || i >= m_gridHeightInBloc)
                {
                    continue;
                }
                _checkLineGeneric(_leftTopColId, i, false);
            }
        }

        /// <summary>
        /// Fixed ground is stored without any line check, so it never takes part in a Line.
        /// </summary>
        public void registerUnremovableBloc(Actor _actor)
        {
            int idCol, idLine;

            _getActorGridLocation(_actor, out idCol, out idLine);

            m_2dGridUnremovable[idLine, idCol] = _actor;
        }

        /// <summary>
        /// Snaps the column down to its zone start so the whole zone's run is checked; for example,
        /// column 17 with a tick of 10 checks columns 10 to 19.
        /// </summary>
        protected void _checkLine(int _idCol, int _idLine)
        {
            int idColBegin = _idCol - (_idCol % GameVars.BlocManagerTick);
            _checkLineGeneric(idColBegin, _idLine, false);
        }

        /// <summary>
        /// A run is full only if each of its BlocManagerTick slots holds a removable bloc that is
        /// not dying; fixed ground does not fill a run. The start plus the tick must stay within
        /// the grid width, or the array access throws. A full run becomes a new Line in either the
        /// highlight list or the blink-and-remove list.
        /// </summary>
        protected void _checkLineGeneric(int _idColBegin, int _idLine, bool _bCheckHilightLine)
        {
            int idColEndEx = _idColBegin + GameVars.BlocManagerTick;

            bool isLineFull = true;
            Actor actorInBlocSlot = null;

            for (int col = _idColBegin; col < idColEndEx; ++col)
            {
                actorInBlocSlot = m_2dGridRemovable[_idLine, col];
                if (actorInBlocSlot == null || actorInBlocSlot.Dying)
                {
                    isLineFull = false;
                    break;
                }
            }

            if (isLineFull)
            {
                Line l = new Line();

                for (int col = _idColBegin; col < idColEndEx; ++col)
                {
                    l.addActorToLine(m_2dGridRemovable[_idLine, col]);
                }

                if (_bCheckHilightLine)
                {
                    m_linesHilight.Add(l);
                }
                else
                {
                    m_lines.Add(l);
                }
            }
        }

        /// <summary>
        /// Clears the given slot whatever it holds; the actor argument is not read.
        /// </summary>
        public void unregisterRemovableBlocAt(Actor _actor, int _idCol, int _idLine)
        {
            m_2dGridRemovable[_idLine, _idCol] = null;
        }

        /// <summary>
        /// Clears only if the slot still holds this actor, so a bloc that has since replaced it
        /// there is left alone.
        /// </summary>
        public void unregisterRemovableBlocAtSafe(Actor _actor, int _idCol, int _idLine)
        {
            Actor actorInBlocSlot = m_2dGridRemovable[_idLine, _idCol];
            if (actorInBlocSlot != null && _actor.Equals(actorInBlocSlot))
            {
                m_2dGridRemovable[_idLine, _idCol] = null;
            }
        }

        /// <summary>
        /// Uses the actor's current position, so it clears the slot it registered in only if the
        /// actor has not moved since.
        /// </summary>
        public void unregisterRemovableBloc(Actor _actor)
        {
            int idCol, idLine;

            _getActorGridLocation(_actor, out idCol, out idLine);

            m_2dGridRemovable[idLine, idCol] = null;
        }

        public void unregisterUnremovableBloc(Actor _actor)
        {
            int idCol, idLine;

            _getActorGridLocation(_actor, out idCol, out idLine);

            m_2dGridUnremovable[idLine, idCol] = null;
        }

        /// <summary>
        /// Position-based like unregisterRemovableBloc, but clears only when the slot holds this
        /// same actor.
        /// </summary>
        public void unregisterRemovableBlocSafe(Actor _actor)
        {
            int idCol, idLine;

            _getActorGridLocation(_actor, out idCol, out idLine);

            Actor actorInBlocSlot = m_2dGridRemovable[idLine, idCol];
            if (actorInBlocSlot != null && _actor.Equals(actorInBlocSlot))
            {
                m_2dGridRemovable[idLine, idCol] = null;
            }
        }

        public void init()
        {

        }

        public void deinit()
        {
        }

        /// <summary>
        /// Reports the span of whole zones covering all the actors: the zone count plus the left
        /// and right world x of the span. The array must hold at least one actor. With tick 10 and
        /// TileStep 32 a zone is 320 wide, so actors at x 100 and 700 fall in zones 0 and 2, giving
        /// 3 zones from 0 to 960.
        /// </summary>
        public void getZoneDelimiter(Actor[] _actors, out float _leftx, out float _rigthx, out int _numZone)
        {
            int idZone = _getActorZoneId(_actors[0]);
            int minZoneid = idZone;
            int maxZoneId = idZone;

            int tmpIzone = 0;

            for (uint i = 1; i < _actors.Length; ++i)
            {
                tmpIzone = _getActorZoneId(_actors[i]);

                if (tmpIzone < minZoneid)
                {
                    minZoneid = tmpIzone;
                }
                else if (tmpIzone > maxZoneId)
                {
                    maxZoneId = tmpIzone;
                }
            }

            _numZone = (maxZoneId - minZoneid) + 1;
            _leftx = minZoneid * GameVars.BlocManagerTick * GameVars.TileStep;
            _rigthx = (maxZoneId + 1) * GameVars.BlocManagerTick * GameVars.TileStep;
        }

        /// <summary>
        /// Single-actor form: always one zone, from its left edge to its right edge in world x.
        /// </summary>
        public void getZoneDelimiter(Actor _actor, out float _leftx, out float _rigthx, out int _numZone)
        {
            int idZone = _getActorZoneId(_actor);

            _numZone = 1;
            _leftx = idZone * GameVars.BlocManagerTick * GameVars.TileStep;
            _rigthx = (idZone + 1) * GameVars.BlocManagerTick * GameVars.TileStep;
        }

        /// <summary>
        /// Truncates x over the zone width, so x 639 with a zone width of 320 is zone 1.
        /// </summary>
        protected int _getActorZoneId(Actor _actor)
        {
            int idZone = (int)((float)(_actor.x / m_gridTick));
            return idZone;
        }

        /// <summary>
        /// The grid slot of an actor comes from its left x and its bottom y.
        /// </summary>
        protected void _getActorGridLocation(Actor _actor, out int _idCol, out int _idLine)
        {
            getPointGridLocation(_actor.x, _actor.y + _actor.height, out _idCol, out _idLine);
        }

        public void getLeftRightPointGridLocationHologramZone(float _camerax, float _cameray, out int _idCol, out int _idLine)
        {
            _getPointGridLocationNoCheck(_camerax, _cameray, out _idCol, out _idLine);

            _idCol = _idCol - GameVars.HologramBlocWidth / 2;
            _idLine = _idLine + GameVars.HologramBlocHeight / 2;

            if (GameVars.HologramBlocHeight % 2 == 0)
            {
                ++_idLine;
            }

            if (_idCol < 0)
            {
                _idCol = 0;
            }
            else if ((_idCol + GameVars.HologramBlocWidth) >= m_gridWidthInBloc)
            {
                _idCol = m_gridWidthInBloc - GameVars.HologramBlocWidth - 1;
            }

            if (_idLine - GameVars.HologramBlocHeight < 0)
            {
                _idLine = GameVars.HologramBlocHeight;
            }
            else if (_idLine > m_gridHeightInBloc)
            {
                _idLine = m_gridHeightInBloc;
            }
        }

        /// <summary>
        /// A slot outside the grid counts as overlapping; inside the grid, a filled slot in either
        /// grid does.
        /// </summary>
        public bool isOverlappingExistingBlocs(Actor _actor)
        {
            bool bRes = true;

            int idCol, idLine;

            _getPointGridLocationNoCheck(_actor.x, _actor.y + _actor.height, out idCol, out idLine);

            if (idCol < 0 || idCol >= m_gridWidthInBloc 
                || idLine < 0 || idLine >= m_gridHeightInBloc)
            {
                bRes = true;
            }
            else
            {
                bRes = (m_2dGridRemovable[idLine, idCol] != null || m_2dGridUnremovable[idLine, idCol] != null);
            }

            return bRes;
        }

        /// <summary>
        /// True when any of the four orthogonal neighbours of the actor's slot is occupied in
        /// either grid. A slot outside the grid is never linked, and neighbours beyond the edge
        /// count as empty through isBlocSlotOccupied.
        /// </summary>
        public bool isLinkedToExistingBlocs(Actor _actor)
        {
            bool bRes = false;

            int idCol, idLine;

            _getPointGridLocationNoCheck(_actor.x, _actor.y + _actor.height, out idCol, out idLine);

            if (idCol < 0 || idCol >= m_gridWidthInBloc
                || idLine < 0 || idLine >= m_gridHeightInBloc)
            {
                bRes = false;
            }
            else
            {
                for (int i = 0;
                    (bRes == false) && (i < LinkedOffsets.Length);
                    ++i)
                {
                    Point offLinked = LinkedOffsets[i];
                    bRes = isBlocSlotOccupied(idLine + offLinked.Y, idCol + offLinked.X);
                }
            }

            return bRes;
        }

        /// <summary>
        /// Performs no clamping or range check; it gives the same result as
        /// getPointGridLocationNoCheck.
        /// </summary>
        public void getPointGridLocation(float _x, float _boty, out int _idCol, out int _idLine)
        {
            _getPointGridLocationNoCheck(_x, _boty, out _idCol, out _idLine);
        }

        public void getPointGridLocationNoCheck(float _x, float _boty, out int _idCol, out int _idLine)
        {
            _getPointGridLocationNoCheck(_x, _boty, out _idCol, out _idLine);
        }

        /// <summary>
        /// The offsets are subtracted from the actor's x and bottom y before the lookup, and the
        /// result is then clamped.
        /// </summary>
        public void getActorOffsetedGridLocationClamped(Actor _actor, float _offsetx, float _offsety, out int _idCol, out int _idLine)
        {
            getPointGridLocationClamped(_actor.x - _offsetx, _actor.y + _actor.height - _offsety, out _idCol, out _idLine);
        }

        public void getActorGridLocationClamped(Actor _actor, out int _idCol, out int _idLine)
        {
            getPointGridLocationClamped(_actor.x, _actor.y + _actor.height, out _idCol, out _idLine);
        }

        public void getActorGridLocation(Actor _actor, out int _idCol, out int _idLine)
        {
            _getPointGridLocationNoCheck(_actor.x, _actor.y + _actor.height, out _idCol, out _idLine);
        }

        /// <summary>
        /// Negative indices clamp to 0, but values past the end clamp to the grid size itself, one
        /// beyond MaxValidColId or MaxValidLineId. Results therefore still need a range check
        /// before they index the arrays.
        /// </summary>
        public void getPointGridLocationClamped(float _x, float _boty, out int _idCol, out int _idLine)
        {
            _getPointGridLocationNoCheck(_x, _boty, out _idCol, out _idLine);

            if (_idCol < 0)
            {
                _idCol = 0;
            }
            else if (_idCol >= m_gridWidthInBloc)
            {
                _idCol = m_gridWidthInBloc;
            }

            if (_idLine < 0)
            {
                _idLine = 0;
            }
            else if (_idLine >= m_gridHeightInBloc)
            {
                _idLine = m_gridHeightInBloc;
            }
        }

        protected void _getPointGridLocationNoCheck(float _x, float _boty, out int _idCol, out int _idLine)
        {
            _idCol = (int)((_x) / GameVars.TileStep);
            _idLine = (int)((-_boty) / GameVars.TileStep);
        }

        /// <summary>
        /// Blinking lines advance first. Those that report Done are collected and removed after the
        /// loop, because removing from m_lines inside its own foreach would throw. Then, while any
        /// highlight exists, the shared timer drives one alpha value for all highlighted lines.
        /// </summary>
        public void update()
        {
            if (m_lines.Count > 0)
            {
                foreach (var line in m_lines)
                {
                    line.update();
                    if (line.Done)
                    {
                        m_linesDone.Add(line);
                    }
                }

                if (m_linesDone.Count > 0)
                {
                    foreach (var lineDone in m_linesDone)
                    {
                        m_lines.Remove(lineDone);
                    }
                    m_linesDone.Clear();
                }
            }

            // hilight
            if (m_linesHilight.Count > 0)
            {
                m_hilightTimer += FlxG.elapsed;
                // The cosine is mapped to 0..1 and then lerped: at timer 0 the alpha is 1, and at
                // timer π/10 (about 0.31 s) the cosine is -1 and the alpha is 0.2.
                m_hilightValue = MathHelper.Lerp(MinAlphaHilight, 1.0f, ((float)Math.Cos(m_hilightTimer * HilightSpeed) * 0.5f + 0.5f));

                foreach (var line in m_linesHilight)
                {
                    line.updateHilight(m_hilightValue);
                }
            }
        }

        /// <summary>
        /// Resolves an actor's collisions only against blocs registered near it. The search
        /// half-size in cells is the actor's size in tiles plus one, so 32 wide and 48 high with
        /// TileStep 32 gives 2 and 2, a 5 by 5 window around its bottom-left slot. The actor itself
        /// and blocs flagged NoCollidePhysic are skipped, and each overlap is solved on X and then
        /// Y through FlxU, with the bloc as Object1.
        /// </summary>
        public void collideFast(Actor _actorToCollide)
        {
            if (_actorToCollide == null)
            {
                return;
            }

            int iblock, jblock;
            Actor otherActorInBloc;

            int withBlocLook = (int)((float)_actorToCollide.width * GameVars.OneOverTileStep) + 1;// on gauche et a droite
            int heightBlocLook = (int)((float)_actorToCollide.height * GameVars.OneOverTileStep) + 1;// en haut et en bas
            // These multipliers don't change which cells are visited, only the order: each axis is
            // walked in reverse when its velocity is zero or positive. Because overlaps are solved
            // one at a time, the order can change the final outcome.
            int heightBlocMultiplier = _actorToCollide.velocity.Y < 0 ? 1 : -1;
            int widthBlocMultiplier = _actorToCollide.velocity.X < 0 ? 1 : -1;

            getActorGridLocation(_actorToCollide, out iblock, out jblock);

            for (int col = -withBlocLook; col <= withBlocLook; ++col)
            {
                for (int li = -heightBlocLook; li <= heightBlocLook; ++li)
                {
                    otherActorInBloc = getActorInBlocSlot(jblock + li * heightBlocMultiplier, iblock + col * widthBlocMultiplier, false);

                    if (otherActorInBloc != null
                        && !otherActorInBloc.Equals(_actorToCollide)
                        && !otherActorInBloc.hasFlag(Actor.eSpecialFlag.eSpecialFlag_NoCollidePhysic))
                    {
                        if (Utility.IsActorsPhysicsOverlappingFast(_actorToCollide, otherActorInBloc))
                        {
                            // m_collisionEvent is one shared instance that is refilled for each
                            // hit.
                            m_collisionEvent.Object1 = otherActorInBloc;
                            m_collisionEvent.Object2 = _actorToCollide;

                            if (FlxU.solveXCollision(this, m_collisionEvent))
                            {
                                FlxG.log("Player pos: " + _actorToCollide.x + "/" + _actorToCollide.y);
                            }

                            FlxU.solveYCollision(this, m_collisionEvent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks at the actor's line and the one below, one column either side (six cells), and
        /// takes the Material of the bloc whose centre x is nearest the actor's. Ties keep the
        /// first bloc found, scanning the actor's own line first, left to right. If no bloc is
        /// found, the ref value is left unchanged.
        /// </summary>
        public void computeLandingMaterial(Actor _actor, ref Actor.eActorMaterial _landingMaterial)
        {
            int iblock, jblock, i, j;

            getActorGridLocation(_actor, out iblock, out jblock);

            float minDist2 = float.MaxValue;
            float dist2 = float.MaxValue;
            Actor otherActorInBloc = null;
            for (j = jblock; j >= jblock - 1; --j)
            {
                for (i = iblock - 1; i <= iblock + 1; ++i)
                {
                    otherActorInBloc = getActorInBlocSlot(j, i, false);

                    if (otherActorInBloc != null)
                    {
                        // Only horizontal distance counts; it is squared so the comparison needs
                        // no absolute value.
                        dist2 = otherActorInBloc.getCenterX() - _actor.getCenterX();
                        dist2 *= dist2;
                        if (dist2 < minDist2)
                        {
                            minDist2 = dist2;
                            _landingMaterial = otherActorInBloc.Material;
                        }
                    }
                }
            }
        }

        public void overlapFast(Actor _actorToOverlap, Behaviour _callbackBehaviour, int _callbackId)
        {
            overlapFastWithScale(_actorToOverlap, _callbackBehaviour, 1.0f, _callbackId);
        }

        /// <summary>
        /// Uses the same cell window as collideFast, but always scans in one order and includes
        /// NoCollidePhysic blocs. Each overlap found with the scaled test is reported through the
        /// behaviour's onOverlapsCallback with the given id. The event passed is the shared
        /// m_collisionEvent, so its contents change on the next report.
        /// </summary>
        public void overlapFastWithScale(Actor _actorToOverlap, Behaviour _callbackBehaviour, float _scale, int _callbackId)
        {
            int iblock, jblock;
            Actor otherActorInBloc;

            int withBlocLook = (int)((float)_actorToOverlap.width * GameVars.OneOverTileStep) + 1;// on gauche et a droite
            int heightBlocLook = (int)((float)_actorToOverlap.height * GameVars.OneOverTileStep) + 1;// en haut et en bas

            getActorGridLocation(_actorToOverlap, out iblock, out jblock);

            for (int col = -withBlocLook; col <= withBlocLook; ++col)
            {
                for (int li = -heightBlocLook; li <= heightBlocLook; ++li)
                {
                    otherActorInBloc = getActorInBlocSlot(jblock + li, iblock + col, false);

                    if (otherActorInBloc != null
                        && !otherActorInBloc.Equals(_actorToOverlap))
                    {
                        if (Utility.IsActorsOverlappingFastWithScale(_actorToOverlap, otherActorInBloc, _scale))
                        {
                            m_collisionEvent.Object1 = otherActorInBloc;
                            m_collisionEvent.Object2 = _actorToOverlap;

                            _callbackBehaviour.onOverlapsCallback(m_collisionEvent, _callbackId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes ground auto-animation from a layer's members rather than from the grids.
        /// Every auto-animated actor except _actorToAvoid is placed in a local grid spanning their
        /// bounding box, then each one gets an animation chosen from its neighbour mask. Cell
        /// indices come from each actor's x and negated top y, so they are only meaningful relative
        /// to each other.
        /// </summary>
        public static void RecomputeGround(FlxGroup _layer, Actor _actorToAvoid)
        {
            int minXInBloc = Int32.MaxValue;
            int minYInBloc = Int32.MaxValue;
            int maxXInBloc = Int32.MinValue;
            int maxYInBloc = Int32.MinValue;


            int tmpXInBloc = 0, tmpYInBloc = 0;
            Actor actorTested = _actorToAvoid;
            foreach (Actor a in _layer.members)
            {
                if (a != null && !a.Equals(actorTested))
                {
                    if( a.Material == Actor.eActorMaterial.eActorMaterial_UnbreakableAutoAnim)
                    {
                        tmpXInBloc = (int)((float)a.x * GameVars.OneOverTileStep);
                        tmpYInBloc = -(int)((float)a.y * GameVars.OneOverTileStep);

                        minXInBloc = Math.Min(tmpXInBloc, minXInBloc);
                        minYInBloc = Math.Min(tmpYInBloc, minYInBloc);

                        maxXInBloc = Math.Max(tmpXInBloc, maxXInBloc);
                        maxYInBloc = Math.Max(tmpYInBloc, maxYInBloc);
                    }
                }
            }

            // Shifts indices so the lowest column and line of the box become 0.
            int offsetFromGrid_X = -minXInBloc;
            int offsetFromGrid_Y = -minYInBloc;

            int numCol = maxXInBloc - minXInBloc + 1;
            int numLine = maxYInBloc - minYInBloc + 1;

            if (numCol <= 0 || numLine <= 0)
            {
                return;
            }

            Actor[,] grid = new Actor[numLine, numCol];

            foreach (Actor a in _layer.members)
            {
                if (a != null && !a.Equals(actorTested))
                {
                    if (a.Material == Actor.eActorMaterial.eActorMaterial_UnbreakableAutoAnim)
                    {
                        tmpXInBloc = ((int)((float)a.x * GameVars.OneOverTileStep)) + offsetFromGrid_X;
                        tmpYInBloc = (-(int)((float)a.y * GameVars.OneOverTileStep)) + offsetFromGrid_Y;

                        grid[tmpYInBloc, tmpXInBloc] = a;
                    }
                }
            }

            int mask = 0;

            Actor a2 = null;
            int tmpXInBloc2 = 0, tmpYInBloc2 = 0;
            for (int li = 0; li < numLine; ++li)
            {
                for (int co = 0; co < numCol; ++co)
                {
                    a2 = grid[li, co];
                    mask = 0;

                    if (a2 != null)
                    {
                        for (int i = 0; i < Offsets.Length; ++i)
                        {
                            // Offsets store the line step in X and the column step in Y, the
                            // reverse of LinkedOffsets.
                            tmpYInBloc2 = li + Offsets[i].X;
                            tmpXInBloc2 = co + Offsets[i].Y;
                            if (tmpYInBloc2 >= 0 && tmpYInBloc2 < numLine && tmpXInBloc2 >= 0 && tmpXInBloc2 < numCol)
                            {
                                if (grid[tmpYInBloc2, tmpXInBloc2] != null)
                                {
                                    mask |= OffsetsMasks[i];
                                }
                            }
                            else
                            {
                                // A neighbour past the highest line of the box counts as filled,
                                // so the topmost blocs are treated as covered from above; misses
                                // on the other sides count as empty.
                                if (tmpYInBloc2 >= numLine)
                                {
                                    mask |= OffsetsMasks[i];
                                }
                            }
                        }

                        // The order matters: lone corners are dropped first, then corners next to
                        // a filled top or left side. For example, raw TM|TR|MR = 22 keeps TR
                        // through the corner rule because MR is set, then the top rule clears it,
                        // leaving 18, which plays "13".
                        mask = _removeSingleCornersFromMask(mask);
                        mask = _removeTopNeighbourFromMask(mask);
                        mask = _removeLeftNeighbourFromMask(mask);

                        // The chosen name is both played and stored as the animId parameter of the
                        // physicsAuto behaviour.
                        if (MasksAnim.ContainsKey(mask))
                        {
                            a2.play(MasksAnim[mask]);
                            a2.getBehaviour("physicsAuto").setStringParameter("animId", MasksAnim[mask]);
                        }
                        else
                        {
                            a2.play(MasksAnim[0]);
                            a2.getBehaviour("physicsAuto").setStringParameter("animId", MasksAnim[0]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Instance form that reads only the fixed-ground grid at the actor's own slot. Unlike
        /// RecomputeGround, neighbours outside the grid count as empty here.
        /// </summary>
        public void computeAutoAnimForActor(Actor a)
        {
            int idOfLinesTest, idOfColsTest;
            getActorGridLocation(a, out idOfColsTest, out idOfLinesTest);

            _computeAutoAnimForActor(a, idOfLinesTest, idOfColsTest, m_2dGridUnremovable, m_gridHeightInBloc, m_gridWidthInBloc);
        }

        /// <summary>
        /// Builds the same six-direction mask from the given grid, applies the same three
        /// reductions and plays the matching animation; a null actor does nothing.
        /// </summary>
        protected static void _computeAutoAnimForActor(Actor a, int li, int co, Actor[,] grid, int numLine, int numCol)
        {
            int mask = 0;

            if (a != null)
            {
                int tmpXInBloc2 = 0, tmpYInBloc2 = 0;
                for (int i = 0; i < Offsets.Length; ++i)
                {
                    tmpYInBloc2 = li + Offsets[i].X;
                    tmpXInBloc2 = co + Offsets[i].Y;

                    if (tmpYInBloc2 >= 0 && tmpYInBloc2 < numLine && tmpXInBloc2 >= 0 && tmpXInBloc2 < numCol)
                    {
                        if (grid[tmpYInBloc2, tmpXInBloc2] != null)
                        {
                            mask |= OffsetsMasks[i];
                        }
                    }
                }

                mask = _removeSingleCornersFromMask(mask);
                mask = _removeTopNeighbourFromMask(mask);
                mask = _removeLeftNeighbourFromMask(mask);

                if (MasksAnim.ContainsKey(mask))
                {
                    a.play(MasksAnim[mask]);
                    a.getBehaviour("physicsAuto").setStringParameter("animId", MasksAnim[mask]);
                }
                else
                {
                    a.play(MasksAnim[0]);
                    a.getBehaviour("physicsAuto").setStringParameter("animId", MasksAnim[0]);
                }

            }
        }

        #endregion

        #region privates

        /// <summary>
        /// If the middle-left side is filled, both left corners are cleared.
        /// </summary>
        private static int _removeLeftNeighbourFromMask(int _mask)
        {
            if ((_mask & (int)mML) > 0)
            {
                _mask &= (~(int)mTL);
                _mask &= (~(int)mBL);
            }

            return _mask;
        }

        /// <summary>
        /// If the top side is filled, both top corners are cleared.
        /// </summary>
        private static int _removeTopNeighbourFromMask(int _mask)
        {
            if ((_mask & (int)mTM) > 0)
            {
                _mask &= (~(int)mTL);
                _mask &= (~(int)mTR);
            }

            return _mask;
        }

        /// <summary>
        /// A corner bit survives only if at least one of the two sides touching it is filled; for
        /// example, TR with neither MR nor TM is cleared.
        /// </summary>
        private static int _removeSingleCornersFromMask(int _mask)
        {
            if ((_mask & (int)mTL) > 0 && (_mask & (int)mML) == 0 && (_mask & (int)mTM) == 0)
            {
                _mask &= (~(int)mTL);
            }
            if ((_mask & (int)mTR) > 0 && (_mask & (int)mMR) == 0 && (_mask & (int)mTM) == 0)
            {
                _mask &= (~(int)mTR);
            }
            if ((_mask & (int)mBL) > 0 && (_mask & (int)mML) == 0 && (_mask & (int)mBM) == 0)
            {
                _mask &= (~(int)mBL);
            }
            if ((_mask & (int)mBR) > 0 && (_mask & (int)mMR) == 0 && (_mask & (int)mBM) == 0)
            {
                _mask &= (~(int)mBR);
            }
            return _mask;
        }
        #endregion

        #region attributes


        private Level m_level;
        /// <summary>
        /// Width of one zone in world units: BlocManagerTick × TileStep.
        /// </summary>
        private float m_gridTick;
        private int m_gridWidthInBloc;
        private int m_gridHeightInBloc;
        private Actor[,] m_2dGridRemovable;
        /// <summary>
        /// Same indexing, for fixed ground; lookups consult it after the removable grid.
        /// </summary>
        private Actor[,] m_2dGridUnremovable;
        /// <summary>
        /// Reused for every collision and overlap report, so each report overwrites the previous
        /// one.
        /// </summary>
        private FlxSpriteCollisionEvent m_collisionEvent = new FlxSpriteCollisionEvent(null, null);
        /// <summary>
        /// X is the column step and Y the line step: right, left, up, down.
        /// </summary>
        protected static Point[] LinkedOffsets = 
        {
            new Point(1, 0) 
            ,new Point(-1, 0)
            ,new Point(0, 1)
            ,new Point(0, -1)
        };

        /// <summary>
        /// X is the line step and Y the column step, read as up, up-right, left, right, down-left
        /// and down; each entry matches OffsetsMasks at the same index. The TL and BR cells are
        /// never sampled.
        /// </summary>
        private static Point[] Offsets = {  new Point(1, 0)
                                            ,new Point(1,1)
                                            ,new Point(0, -1)
                                            ,new Point(0,1)
                                            ,new Point(-1, -1)
                                            ,new Point(-1, 0)
        };

        /// <summary>
        /// The bit set for each entry of Offsets, in the same order.
        /// </summary>
        private static int[] OffsetsMasks = 
        {
             (int)mTM
             ,(int)mTR
             ,(int)mML
             ,(int)mMR
             ,(int)mBL
             ,(int)mBM
        };

        private const int mNone = 0;

        /// <summary>
        /// Neighbour bits: T, M and B name the top, middle and bottom line, and L, M and R name the
        /// column.
        /// </summary>
        private const int mTL = (1 << 0);//  = 1
        private const int mTM = (1 << 1);//  = 2
        private const int mTR = (1 << 2);//  = 4
        private const int mML = (1 << 3);//  = 8
        private const int mMR = (1 << 4);//  = 16
        private const int mBL = (1 << 5);//  = 32
        private const int mBM = (1 << 6);//  = 64
        private const int mBR = (1 << 7);//  = 128

        private const int m0 = 0; // mNone
        private const int m1 = 96; // mBL | mBM
        private const int m2 = 64; //mBM
        private const int m3 = 8; // mML
        private const int m4 = 16; // mMR
        private const int m5 = 20; // mMR | mTR
        private const int m6 = 2; // mTM
        private const int m7 = 80; // mBM | mMR
        private const int m8 = 112; // mBM | mBL | mMR
        private const int m9 = 116; // mBM mBL mMR mTR
        private const int m10 = 84; // mBM mMR mTR
        private const int m11 = 72; // mBM mML
        private const int m12 = 10; // mTM mML
        private const int m13 = 18; // mTM mMR
        private const int m14 = 24; // mML mMR
        private const int m15 = 28; // mML mMR mTR
        private const int m16 = 66; // mBM mTM
        private const int m17 = 98; // mBM mBL mTM
        private const int m18 = 82; // mBM mMR mTM
        private const int m19 = 114; // mBM mBL mMR mTM
        private const int m20 = 88; // mBM mML mMR
        private const int m21 = 92; // mBM mML mMR mTR
        private const int m22 = 74; // mBM mML mTM
        private const int m23 = 26; // mMR mML mTM
        private const int m24 = 90; // mBM mML mMR mTM

        /// <summary>
        /// Maps each reduced neighbour mask to an animation name; it covers all 25 masks the six
        /// sampled directions and three reductions can produce.
        /// </summary>
        private static Dictionary<int, string> MasksAnim = new Dictionary<int, string>()
        {
            {m0 , "0"}
            , {m1 , "1"}
            , {m2 , "2"}
            , {m3 , "3"}
            , {m4 , "4"}
            , {m5 , "5"}
            , {m6 , "6"}
            , {m7 , "7"}
            , {m8 , "8"}
            , {m9 , "9"}
            , {m10 , "10"}
            , {m11 , "11"}
            , {m12 , "12"}
            , {m13 , "13"}
            , {m14 , "14"}
            , {m15 , "15"}
            , {m16 , "16"}
            , {m17 , "17"}
            , {m18 , "18"}
            , {m19 , "19"}
            , {m20 , "20"}
            , {m21 , "21"}
            , {m22 , "22"}
            , {m23 , "23"}
            , {m24 , "24"}
        };

        /// <summary>
        /// Grows for as long as any highlight exists and is never reset here, so a new highlight
        /// joins the pulse mid-phase.
        /// </summary>
        private float m_hilightTimer = 0;
        private float m_hilightValue;
        #endregion

        /// <summary>
        /// Lines blinking toward removal; update() drops each one once it reports Done.
        /// </summary>
        private List<Line> m_lines = new List<Line>(20);
        /// <summary>
        /// Scratch list so finished lines can be removed after iterating m_lines.
        /// </summary>
        private List<Line> m_linesDone = new List<Line>(20);
        /// <summary>
        /// Lines whose alpha is pulsed; unhilightLines empties it.
        /// </summary>
        private List<Line> m_linesHilight = new List<Line>(20);

        /// <summary>
        /// Out targets for isAnyNeighbourActorsDiagonalsSameMaterial; they keep the last neighbours
        /// found.
        /// </summary>
        private Actor m_upActorRef = null;
        private Actor m_downActorRef = null;
        private Actor m_leftActorRef = null;
        private Actor m_rightActorRef = null;

    }
}
