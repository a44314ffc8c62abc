// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.GamerServicesComponent (not in MonoGame).

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Pumps the guide once a frame, as XNA's component does: an open dialog is confirmed here.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game _game)
            : base(_game)
        {
        }

        public override void Update(GameTime _gameTime)
        {
            Guide.Update();
        }
    }
}
