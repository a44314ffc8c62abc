// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.SignedInGamer (not in MonoGame).
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The one local profile, signed in on controller one.
    /// </summary>
    public sealed class SignedInGamer : Gamer
    {
        private readonly GamerPrivileges m_privileges = new GamerPrivileges();

        internal SignedInGamer()
        {
        }

        public GamerPrivileges Privileges
        {
            get { return m_privileges; }
        }
    }
}
