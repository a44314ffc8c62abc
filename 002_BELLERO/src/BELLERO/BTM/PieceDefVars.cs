using Microsoft.Xna.Framework;

namespace BELLERO.BTM
{
    /// <summary>
    /// The seven tetrominoes: bloc counts, bloc offsets from the pivot for each quarter turn, and
    /// the four neighbour offsets used for link tests. Offsets are in tiles, y pointing down.
    /// </summary>
    public static class PieceDefVars
    {
        public enum ePiece_Type
        {
            ePiece_Type_I,
            ePiece_Type_O,
            ePiece_Type_T,
            ePiece_Type_S,
            ePiece_Type_Z,
            ePiece_Type_J,
            ePiece_Type_L,
        };

        /// <summary>
        /// Indexed by ePiece_Type.
        /// </summary>
        public static uint[] PieceNumBloc = { 4, 4, 4, 4, 4, 4, 4 };

        /// <summary>
        /// Left, right, up, down.
        /// </summary>
        public static Point[] PieceLinkOffets = { new Point(-1, 0), new Point(1, 0), new Point(0, -1), new Point(0, 1) };

        /// <summary>
        /// [ePiece_Type][rotation 0..3, bloc]. Rotation 0 is the shape below; each next index is a
        /// quarter turn clockwise on screen, the way Piece._rotate steps it.
        /// </summary>
        public static Vector2[][,] PiecesRotOffsets = _buildRotations(new Vector2[][]
        {
            new Vector2[] { new Vector2(-1, 0), new Vector2(0, 0), new Vector2(1, 0), new Vector2(2, 0) },
            new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) },
            new Vector2[] { new Vector2(-1, 0), new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, -1) },
            new Vector2[] { new Vector2(-1, 0), new Vector2(0, 0), new Vector2(0, -1), new Vector2(1, -1) },
            new Vector2[] { new Vector2(-1, -1), new Vector2(0, -1), new Vector2(0, 0), new Vector2(1, 0) },
            new Vector2[] { new Vector2(-1, -1), new Vector2(-1, 0), new Vector2(0, 0), new Vector2(1, 0) },
            new Vector2[] { new Vector2(1, -1), new Vector2(-1, 0), new Vector2(0, 0), new Vector2(1, 0) },
        });

        /// <summary>
        /// Turns each shape about its centre of rotation: the pivot tile's centre, or for I and O
        /// (even widths) the corner between tiles, so O keeps its place and I stays centred.
        /// </summary>
        private static Vector2[][,] _buildRotations(Vector2[][] _shapes)
        {
            Vector2[][,] tables = new Vector2[_shapes.Length][,];
            for (int p = 0; p < _shapes.Length; ++p)
            {
                float c = (p == (int)ePiece_Type.ePiece_Type_I || p == (int)ePiece_Type.ePiece_Type_O) ? 0.5f : 0.0f;
                tables[p] = new Vector2[4, _shapes[p].Length];
                for (int b = 0; b < _shapes[p].Length; ++b)
                {
                    Vector2 offset = _shapes[p][b];
                    for (int r = 0; r < 4; ++r)
                    {
                        tables[p][r, b] = offset;
                        // Quarter turn clockwise about (c, c): right goes down, down goes left.
                        offset = new Vector2(2.0f * c - offset.Y, offset.X);
                    }
                }
            }
            return tables;
        }
    }
}
