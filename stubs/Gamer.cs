// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.Gamer (not in MonoGame).
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// A player profile; gives the profiles signed in on this machine.
    /// </summary>
    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection m_signedInGamers = new SignedInGamerCollection();

        public static SignedInGamerCollection SignedInGamers
        {
            get { return m_signedInGamers; }
        }
    }
}
