// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.GamerPrivileges (not in MonoGame).
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// What the local profile may do: it may open the marketplace.
    /// </summary>
    public sealed class GamerPrivileges
    {
        internal GamerPrivileges()
        {
        }

        public bool AllowPurchaseContent
        {
            get { return true; }
        }
    }
}
