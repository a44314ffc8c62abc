/*
 * Empty class with only a parameterless constructor; it holds no state and does nothing.
 */
namespace BELLERO.Managers.BTM.Particle
{	
	public class BelleroParticleEmitter
	{
		public BelleroParticleEmitter()
		{
		}
	}
}
