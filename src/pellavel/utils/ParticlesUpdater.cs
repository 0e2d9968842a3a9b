/*
 * Drives child particle systems by hand with unscaled time, so their playback does not depend on
 * Time.timeScale. Awake gathers the systems and starts playing if any of them plays on awake.
 * Update simulates them each frame until the longest duration has passed, or without end if any of
 * them loops. Play restarts them all from time zero.
 */
using UnityEngine;

namespace pellavel.utils {

public class ParticlesUpdater : MonoBehaviour {
    ParticleSystem[] m_particles;

    bool m_looped;
    bool m_isPlaying;
    float m_duration;
    float m_time;

    void Awake() {
        m_particles = gameObject.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in m_particles) {
            m_isPlaying |= ps.main.playOnAwake;
            m_looped |= ps.main.loop;
            if (m_duration < ps.main.duration) {
                m_duration = ps.main.duration;
            }
        }
    }

    public void Play() {
        foreach (ParticleSystem ps in m_particles) {
            ps.Stop();
            ps.Play();
        }
        m_isPlaying = m_particles.Length > 0;
        m_time = 0;
    }

    void Update() {
        if (!m_isPlaying) {
            return;
        }
        float dt = UnityEngine.Time.unscaledDeltaTime;
        m_time += dt;
        foreach (ParticleSystem ps in m_particles) {
            ps.Simulate(dt, true, false);
        }
        if (!m_looped && m_time >= m_duration) {
            m_isPlaying = false;
        }
    }
}

} // namespace pellavel
