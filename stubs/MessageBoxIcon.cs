// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.MessageBoxIcon (not in MonoGame).
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The icon of a guide message box; the game only asks for Warning.
    /// </summary>
    public enum MessageBoxIcon
    {
        Warning = 2,
    }
}
