/*
 * Lets the player place a piece made of bloc actors on a tile grid and then fix it into the
 * level's bloc manager. show() snaps a pivot next to the player and builds a random piece of one
 * of seven types; update() then reads new gamepad presses each frame to move, rotate, cycle or
 * materialize it. Every checked move recomputes the overlap and linking flags, tints the blocs red
 * or white, and repositions up to three red delimiter sprites from the bloc manager's zone. The
 * pivot, rotation index, type and bloc array are shared by all steps, and update() needs a piece
 * built by show() first.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using org.flixel;
using BELLERO.Util;
using BELLERO.BTM;

namespace BELLERO.BTM
{
    public class Piece
    {
        // --- ptrs
        private Actor m_player;
        private BELLERO.Behaviours.BTM.PlayerBehaviour m_playerController;

        // --- composite
        private BelleroGroup    m_primaryLayer;
        private BelleroGroup    m_delimitationLayer;
        
        // --- internals
        private float           m_pivotx;
        private float           m_pivoty;
        /// <summary>
        /// Index into the seven piece definitions; it is kept across rebuilds so shoulder buttons
        /// can step from it.
        /// </summary>
        private PieceDefVars.ePiece_Type m_type;
        /// <summary>
        /// Rotation index, kept in 0..3 by _rotate and used as the row of the piece's offset table.
        /// </summary>
        private int             m_rotId;
        private Random          m_random = new Random();
        /// <summary>
        /// Blocs of the current piece; null means no piece is built.
        /// </summary>
        private Actor[]         m_blocs;

        // ---- Level Zone delimiter
        private org.flixel.FlxSprite[]  m_zoneDelimiter;
        /// <summary>
        /// Index of the last delimiter in use, so a value of n shows n+1 sprites.
        /// </summary>
        private int                     m_zoneDelimiterUsed;

        // --- validity check stuff
        private bool    m_bOverlap;
        private bool    m_bLinkedToExitingBloc; // must be true to materialize

        // --- CTOR
        public Piece(Actor _player, BELLERO.Behaviours.BTM.PlayerBehaviour _playerComponent, BelleroGroup _primaryLayer, BelleroGroup _delimiterLayer)
        {
            m_player = _player;
            m_playerController = _playerComponent;
            
            m_primaryLayer = _primaryLayer;

            m_delimitationLayer = _delimiterLayer;
            // The delimiter layer stays hidden until show() makes the piece active.
            m_delimitationLayer.visible = false;
            _buildDelimiterSprites();

        }


        /** Zone delimiter **/

        protected void _buildDelimiterSprites ()
        {
            m_zoneDelimiter = new FlxSprite[3] {
                new FlxSprite (),
                new FlxSprite (),
                new FlxSprite ()
                };

            foreach (FlxSprite d in m_zoneDelimiter)
            {
                // Each delimiter is a red bar two pixels wide and six tiles tall.
                d.createGraphic((int)(2), (int)(GameVars.TileStep * 6), Color.Red);
            }

            m_zoneDelimiterUsed = 0; // default

            _hideDelimiters();
            _registerDelimiterInLayer();

        }

        protected void _registerDelimiterInLayer()
        {
            for (uint i = 0; i < m_zoneDelimiter.Length; ++i )
            {
                m_delimitationLayer.add(m_zoneDelimiter[i]);
            }
        }

        protected void _hideDelimiters()
        {
            for (uint i = 0; i < m_zoneDelimiter.Length; ++i)
            {
                m_zoneDelimiter[i].visible = false;
            }
        }

        protected void _showDelimiters()
        {
            for (uint i=0; i<m_zoneDelimiter.Length; ++i)
            {
                // With m_zoneDelimiterUsed 0 only the first sprite shows; with 2 all three show.
                m_zoneDelimiter[i].visible = (i <= m_zoneDelimiterUsed);
            }
        }

        protected void _updateDelimiterZone()
        {
            // attention on calcule les bornes sur base de l'etat effectif des blocs courants
            float    zoneBeg;
            float    zoneEnd;
            // The bloc manager derives the zone bounds and delimiter count from the blocs' current
            // positions, so this must run after they move.
            m_player.Level.BlocManager.getZoneDelimiter(m_blocs, out zoneBeg, out zoneEnd, out m_zoneDelimiterUsed);

            _showDelimiters();

            _positionnateDelimiter(zoneBeg, zoneEnd);
        }

        protected void _positionnateDelimiter(float _beg, float _end)
        {
            float   pos = _beg;
            // All delimiters share the first bloc's row.
            float   y   = m_blocs[0].y;

            // Each bar is centred horizontally on pos, and successive bars are BlocManagerTick
            // tiles apart.
            for (uint i = 0; i <= m_zoneDelimiterUsed; ++i)
            {
                // compute sprite bounding
                m_zoneDelimiter[i].x    = pos - m_zoneDelimiter[i].width*0.5f;
                // The top edge is pushed down by half the bar's height.
                m_zoneDelimiter[i].y    = y + m_zoneDelimiter[i].height*0.5f;

                pos += GameVars.BlocManagerTick * GameVars.TileStep;
            }
        }

        /** Private Primitives **/

        protected void _destroyPiece(bool _bKillBloc)
        {
            if (m_blocs != null)
            {
                foreach (Actor b in m_blocs)
                {
                    // Each bloc leaves the layer before it is optionally killed.
                    m_player.Level.removeActorFromLayer(m_primaryLayer, b, false);
                    if (_bKillBloc)
                    {
                        b.kill();
                    }
                }
                m_blocs = null;
            }
        }

        /** _nextPieceShiftOrZeroForRandom : 
         *      - +/- 1 indicates the sens of switching to the next piece 
         *      - 0     indicates that a new piece type should be generated randomly
         */
        protected void _randomConstruct(int _nextPieceShiftOrZeroForRandom)
        {
            // The old blocs are removed and killed before the new set is created.
            _destroyPiece(true);

            int iVal = (int)m_type;
            
            if (_nextPieceShiftOrZeroForRandom==0)
            {
                // Next(0, 7) yields 0..6, one value per piece type.
                iVal = m_random.Next(0, 7);
            }
            else
            {
                int np = 7;
                iVal += _nextPieceShiftOrZeroForRandom;
                
                // Wraps the stepped index into 0..6: type 6 plus 1 gives 7 % 7 = 0, and type 0
                // minus 1 gives -1, which the loop turns into 6.
                if (iVal > 0)
                {
                    iVal %= np;
                }
                else if (iVal < 0)
                {
                    while (iVal < 0)
                    {
                        iVal = np + iVal;
                    }
                }
            }

            m_type = (PieceDefVars.ePiece_Type)(iVal);


            // The bloc count depends on the piece type.
            uint    nBlocs = PieceDefVars.PieceNumBloc[iVal];
            m_blocs = new Actor[nBlocs];
            for (uint bId = 0; bId<nBlocs; ++bId)
            {
                // New blocs are not yet in the layer; callers follow with _addBlocsToLayer.
                m_blocs[bId] = m_player.Level.instanciateActor("dirtBloc");
            }

            // The rotation index is kept from the previous piece.
            _positionateBlocs();
        }


        protected void _positionateBlocs()
        {
            int pieceId = (int)m_type;

            for (uint bId = 0; bId < m_blocs.Length; ++bId)
            {
                Actor d = m_blocs[bId];

                // dimensionnement via definition de l'offset en paxels
                Vector2 pkOffset = PieceDefVars.PiecesRotOffsets[pieceId][m_rotId, bId];

                // Offsets are stored in tiles. With a tile step of 16, an offset of (1, 2) puts
                // the bloc at pivot + (16, 32).
                pkOffset.X *= GameVars.TileStep;
                pkOffset.Y *= GameVars.TileStep;

                d.x = m_pivotx + pkOffset.X;
                d.y = m_pivoty + pkOffset.Y;
            }

            // A zero move only runs the overlap and link checks, the tint and the delimiter update
            // for the new layout.
            _move(0f, 0f, true);
        }

        protected void _computeSpawnPointPivotNear (float _x, float _y)
        {
            // Truncating division snaps to the grid. With a tile step of 16, x = 37 gives xp = 2
            // and pivot x = 32.
            int xp = (int)(_x / GameVars.TileStep);
            int yp = (int)(_y / GameVars.TileStep);

            m_pivotx = xp * GameVars.TileStep;
            m_pivoty = yp * GameVars.TileStep;
        }

        protected void _rotate(bool _bCCW)
        {
            // Counter-clockwise lowers the index and clockwise raises it.
            int sensSign = _bCCW ? -1 : 1;

            m_rotId +=  sensSign;

            // Wraps around, so -1 becomes 3 and 4 becomes 0.
            if (m_rotId < 0)
            {
                m_rotId = 3;
            }
            else if (m_rotId > 3)
            {
                m_rotId = 0;
            }

            _positionateBlocs();
        }

        protected void _materialize()
        {
            _updateColor();

            // The blocs are handed to the bloc manager and become part of the level.
            m_player.Level.materializeActorsInBlocManager(m_blocs, true);
        
            // Dropping the references before _randomConstruct makes its _destroyPiece do nothing,
            // so the materialized blocs are not removed or killed.
            _clearPiece();      // drop all refs on blocs
            // The next piece appears at the same pivot and rotation.
            _randomConstruct(0);

            _addBlocsToLayer();
        }

        protected void _clearPiece()
        {
            m_blocs = null;
        }

        protected void _addBlocsToLayer()
        {
            for (int i=0; i<m_blocs.Length; ++i)
            {
                m_player.Level.addActorToLayer(m_primaryLayer, m_blocs[i]);
            }
        }

        /** API : Ctrl **/

        // --- toggle piece
        public void show()
        {
            // The spawn pivot sits just right of the player, at the player's top.
            _computeSpawnPointPivotNear(m_player.x + m_player.width, m_player.y);
            
            m_delimitationLayer.visible = true;
            
            _randomConstruct(0);
            _addBlocsToLayer();
        }

        public void hide()
        {
            m_delimitationLayer.visible = false;
            _destroyPiece(true);
        }

        // --- Create the physical piece
        public void update()
        {
            // Only one direction is taken per frame, and each press moves exactly one tile.
            if (InputManager.IsNewButtonPress(Buttons.LeftThumbstickLeft))
            {
                _move(-GameVars.TileStep, 0f, true);
            }
            else if (InputManager.IsNewButtonPress(Buttons.LeftThumbstickRight))
            {
                _move(GameVars.TileStep, 0f, true);
            }
            else if (InputManager.IsNewButtonPress(Buttons.LeftThumbstickUp))
            {
                _move(0f, -GameVars.TileStep, true);
            }
            else if (InputManager.IsNewButtonPress(Buttons.LeftThumbstickDown))
            {
                _move(0f, GameVars.TileStep, true);
            }

            // X rotates counter-clockwise.
            if (InputManager.IsNewButtonPress(Buttons.X))
            {
                _rotate(true);
            }

            if (InputManager.IsNewButtonPress(Buttons.RightShoulder))
            {
                // Cycles to the next type. The new blocs replace the killed ones and must be added
                // to the layer again.
                _randomConstruct(1);
                _addBlocsToLayer();
            }
            else if (InputManager.IsNewButtonPress(Buttons.LeftShoulder))
            {
                _randomConstruct(-1);
                _addBlocsToLayer();
            }

            // The flags come from the last checked move, so only a non-overlapping piece touching
            // existing blocs can be materialized.
            if ((!m_bOverlap) && m_bLinkedToExitingBloc && InputManager.IsNewButtonPress(Buttons.A))
            {
                _materialize();
            }
        }

        /** collision handling **/

        // --- for z-collision detection
        public bool pieceBlocOverlapsExisting(object _object, FlxSpriteCollisionEvent _sce)
        {
            // The flag is only ever set here; _checkOverlaps is what clears it.
            m_bOverlap = true;              // --- at least one bloc is overlappping existing bloc

            return true;                    // --- pursue checking 
        }

        public bool pieceBlocLinkedToExisting(object _object, FlxSpriteCollisionEvent _sce)
        {
            // The flag is only ever set here; _checkLinking is what clears it.
            m_bLinkedToExitingBloc = true;  // --- at least one bloc is in adjacent to existing bloc

            return true;                    // --- pursue checking 
        }

        protected void _move (float dx, float dy, bool _bCheckOverlapsAndLink)
        {
            // The pivot moves with the blocs, so a later _positionateBlocs rebuilds at the moved
            // location.
            m_pivotx += dx;
            m_pivoty += dy;

            for (uint i = 0; i < m_blocs.Length; ++i)
            {
                m_blocs[i].x += dx;
                m_blocs[i].y += dy;
            }

            if (_bCheckOverlapsAndLink)
            {
                _checkOverlaps();

                // When overlapping, the link flag keeps its previous value; the piece is red and
                // cannot materialize either way.
                if (!m_bOverlap)
                {
                    _checkLinking();
                }

                _updateColor();
            }

            // This also runs for the probe moves in _checkLinking, which pass false, so the
            // delimiters follow each temporary shift.
            _updateDelimiterZone();

        }

        protected void _checkOverlaps()
        {
            m_bOverlap = false;
            
            // The loop stops at the first bloc that overlaps.
            for (uint i=0; (!m_bOverlap) && (i < m_blocs.Length); ++i)
            {
                if (m_player.Level.BlocManager.isOverlappingExistingBlocs(m_blocs[i]))
                {
                    m_bOverlap = true;
                }
            }

            if (! m_bOverlap)
            {
                // Lying outside the level is treated the same as overlapping.
                m_bOverlap = _outsideLevelBounds();
            }
        }

        protected bool _outsideLevelBounds()
        {
            Vector2 lb = m_player.Level.LeftBottom;
            Vector2 rt = m_player.Level.RightTop;
            foreach (Actor b in m_blocs)
            {
                // Y grows downward here: rt.Y is the top limit and lb.Y the bottom. Any bloc edge
                // beyond a limit fails the test.
                if (
                        (b.x < lb.X) ||
                        (b.x + b.width > rt.X) ||
                        (b.y < rt.Y) ||
                        (b.y + b.height > lb.Y)
                    )
                {
                    return true;
                }
            }
            return false;
        }

        protected void _updateColor()
        {
            if (m_bOverlap || (!m_bLinkedToExitingBloc))
            {
                _setColor(Color.Red);
            }
            else
            {
                _setColor(Color.White);
            }
        }

        protected void _checkLinking()
        {
            // Adjacency is tested by shifting the piece by each of four offsets and checking
            // whether any bloc then overlaps an existing bloc.
            m_bLinkedToExitingBloc = false;

            Point  Offset = Microsoft.Xna.Framework.Point.Zero;


            for (uint linkID = 0; (!m_bLinkedToExitingBloc) && (linkID < 4); ++linkID)
            {
                Offset = PieceDefVars.PieceLinkOffets[linkID];

                _move(Offset.X, Offset.Y, false);

                // Only blocs 0 to 3 are probed, so every piece type needs at least four blocs.
                for (uint bId = 0; (!m_bLinkedToExitingBloc) && (bId < 4); ++bId)
                {
                    if (m_player.Level.BlocManager.isOverlappingExistingBlocs(m_blocs[bId]))
                    {
                        m_bLinkedToExitingBloc = true;
                    }
                }

                // Shifting back restores the pivot and bloc positions exactly.
                _move(-Offset.X, -Offset.Y, false);
            }
        }

        protected void _setColor(Color _color)
        {
            // The tint is applied to every bloc of the piece.
            for (uint i = 0; i < m_blocs.Length; i++)
            {
                m_blocs[i].color = _color;
            }
        }
    }
}
