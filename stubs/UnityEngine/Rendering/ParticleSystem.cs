// Stand-in for UnityEngine.ParticleSystem: particle size and the emission switch, as state.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool emitting = true;

        public float startSize = 1f;

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emitting; }
                set { system.emitting = value; }
            }
        }
    }
}
