// Stand-in for the engine's ParticleSystem: its main settings are read; particles are only drawn, so playing changes nothing.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		[SerializeField] float _Duration = 5f;
		[SerializeField] bool _Loop = true, _PlayOnAwake = true;

		public struct MainModule
		{
			internal ParticleSystem m_system;

			public float duration { get { return m_system._Duration; } }
			public bool loop { get { return m_system._Loop; } }
			public bool playOnAwake { get { return m_system._PlayOnAwake; } }
		}

		public MainModule main { get { return new MainModule { m_system = this }; } }

		public void Play() { }
		public void Stop() { }
		public void Simulate(float t, bool withChildren, bool restart) { }
	}
}
