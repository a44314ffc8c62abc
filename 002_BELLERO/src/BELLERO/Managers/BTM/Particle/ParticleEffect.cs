/*
 * Contract for a particle effect exposing only a parameterless update method.
 */
namespace BELLERO.Managers.BTM.Particle
{
    public interface ParticleEffect
    {
        void update();
    }
}
