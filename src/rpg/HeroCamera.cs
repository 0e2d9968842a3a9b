/*
 * Positions a camera at a fixed offset above and behind a moving target and smooths both its
 * position and its look-at point. The owner calls Reset to snap it to a target, then ManualUpdate
 * each step with the target position and elapsed time. SetMode shifts the followed point for
 * dialog scenes and rebuilds the offset. Frustum planes are cached and cleared on every
 * ManualUpdate. When an explosion event arrives, a shake clip is played through the attached
 * animation.
 */
using UnityEngine;
using rpg.game;

using UnityEngine.PostProcessing;

namespace rpg
{
    public class HeroCamera : MonoBehaviour
    {
        public enum Effect
        {
            Bomb,
        }

        public enum Mode
        {
            Default,
            Dialog,
        }

        [SerializeField]
        private Camera _Camera = null;

        [SerializeField]
        private float _Distance = 10.0f;

        [SerializeField]
        private float _Angle = 20.0f;

        [SerializeField]
        private float _DialogShift = 1.0f;

        [SerializeField]
        private float _CameraDamping = 1.0f;

        [SerializeField]
        private float _TargetDamping = 1.0f;

        [SerializeField]
        private float _LightsPointZShift = 0;

        [SerializeField]
        private Animation _Animator = null;

        [SerializeField]
        private AnimationClip _BombAnim = null;

        private Transform m_transform;
        /// <summary>
        /// Camera position relative to the followed point, rebuilt by SetMode from _Angle and
        /// _Distance.
        /// </summary>
        private Vector3 m_offset;

        /// <summary>
        /// Extra shift added to every target position: zero in Default mode, _DialogShift along z
        /// in Dialog mode.
        /// </summary>
        private Vector3 m_targetOffset = Vector3.zero;
        /// <summary>
        /// Smoothed look-at point; it trails the real target by _TargetDamping and is also the base
        /// of lightsPoint.
        /// </summary>
        private Vector3 m_targetPos = Vector3.zero;

        /// <summary>
        /// Cached frustum planes for the current camera pose, or null after ManualUpdate moves the
        /// camera.
        /// </summary>
        private Plane[] m_frustrumPlanes;

        private void Awake()
        {
            m_transform = transform;
            // Transparent objects are sorted by their z coordinate rather than by distance from
            // the camera.
            _Camera.transparencySortMode = TransparencySortMode.CustomAxis;
            _Camera.transparencySortAxis = new Vector3(0f, 0f, 1f);

            // The clip is registered under the enum name, so PlayEffect can cross-fade to it by
            // name.
            _Animator.AddClip(_BombAnim, Effect.Bomb.ToString());

            GameEvents.SubscribeForEvent(QHEventType.M2A_Exploded, this, (me, e) => me.OnExploded(e));

            var postFX = GetComponentInChildren<PostProcessingBehaviour>();
            if (postFX)
            {
                postFX.enabled = App.settings.graphics.effects;
            }
            var fxaa = GetComponentInChildren<FXAA>();
            if (fxaa)
            {
                fxaa.enabled = App.settings.graphics.antiAliasing;
            }
            SetMode(Mode.Default);
        }

        public Vector3 position
        {
			get { return m_transform.position; }
        }

        public Camera camera
        {
            get { return _Camera; }
        }

        /// <summary>
        /// The smoothed look-at point pushed along z by _LightsPointZShift.
        /// </summary>
        public Vector3 lightsPoint
        {
            get
            {
                var p = m_targetPos;
                p.z += _LightsPointZShift;
                return p;
            }
        }

        /// <summary>
        /// Planes are computed at most once per camera move; IsVisible reuses them until the next
        /// ManualUpdate clears them.
        /// </summary>
        public Plane[] GetFrustrumPlanes()
        {
            if (m_frustrumPlanes != null)
            {
                return m_frustrumPlanes;
            }
            m_frustrumPlanes = GeometryUtility.CalculateFrustumPlanes(_Camera);
            return m_frustrumPlanes;
        }

        public bool IsVisible(ref Bounds bounds)
        {
            return GeometryUtility.TestPlanesAABB(GetFrustrumPlanes(), bounds);
        }

        public void Reset(Vector3 targetPos)
        {
            m_targetPos = targetPos;
            // A huge dt makes both Lerp factors exceed 1, and Vector3.Lerp clamps its factor, so
            // the camera and the look point jump straight to their goals.
            ManualUpdate(targetPos, 10000.0f);
        }

        public void PlayEffect(Effect effect)
        {
            switch (effect)
            {
                case Effect.Bomb:
                    _Animator.CrossFade(effect.ToString(), 0.1f);
                    break;
            }
        }

        public void SetMode(Mode mode)
        {
            switch (mode)
            {
                case Mode.Default:
                    m_targetOffset = Vector3.zero;
                    break;
                case Mode.Dialog:
                    m_targetOffset = new Vector3(0f, 0f, _DialogShift);
                    break;
            }
            // With _Angle 20 and _Distance 10, rotating up about the left axis gives roughly (0,
            // 0.94, -0.34), scaled to about (0, 9.4, -3.4): above the target and behind it on z.
            m_offset = Quaternion.AngleAxis(_Angle, Vector3.left) * Vector3.up;
            m_offset *= _Distance;
        }

        public void ManualUpdate(Vector3 targetPos, float dt)
        {
            targetPos += m_targetOffset;
            // The camera is about to move, so the old planes must not be returned to IsVisible.
            m_frustrumPlanes = null;
            var pos = targetPos + m_offset;
            // The factor is _CameraDamping * dt, clamped to 1, so larger damping or longer frames
            // close more of the gap in one step.
            var cameraPos = Vector3.Lerp(m_transform.position, pos, _CameraDamping * dt);
            m_transform.position = cameraPos;

            m_targetPos = Vector3.Lerp(m_targetPos, targetPos, _TargetDamping * dt);
            m_transform.LookAt(m_targetPos);
        }

        private void OnExploded(IEvent e)
        {
            PlayEffect(Effect.Bomb);
        }
    }
}
