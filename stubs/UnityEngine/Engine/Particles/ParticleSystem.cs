// Stand-in for UnityEngine.ParticleSystem (Unity engine): nothing is simulated or drawn. Play, Stop and Emit
// are taken. The main module keeps its start speed (5, the engine's default) on the system, as the
// engine's module does; a start colour is taken, but MinMaxGradient keeps no colour.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private MinMaxCurve startSpeed = new MinMaxCurve(5f);
        private MinMaxGradient startColor = new MinMaxGradient(Color.white);

        public MainModule main => new MainModule(this);

        public void Play(bool withChildren = true)
        {
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
        }

        public void Emit(int count)
        {
        }

        public void Emit(EmitParams emitParams, int count)
        {
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxCurve startSpeed
            {
                get { return system.startSpeed; }
                set { system.startSpeed = value; }
            }

            public MinMaxGradient startColor
            {
                get { return system.startColor; }
                set { system.startColor = value; }
            }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public float constant { get; set; }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
            }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
        }
    }
}
