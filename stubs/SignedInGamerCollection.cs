// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.SignedInGamerCollection (not in MonoGame).
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The signed-in profiles by controller: one on controller one, none on the others.
    /// </summary>
    public sealed class SignedInGamerCollection
    {
        private readonly SignedInGamer m_playerOne = new SignedInGamer();

        internal SignedInGamerCollection()
        {
        }

        public SignedInGamer this[PlayerIndex _index]
        {
            get { return _index == PlayerIndex.One ? m_playerOne : null; }
        }
    }
}
