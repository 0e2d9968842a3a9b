using System.Collections.Generic;
using UnityEngine;

///////////////////////////////////////////////////////////////////////////////

namespace rpg
{
    /// <summary>
    /// A spawned effect that localizes its UI children, hands them to InitWorldUI, and destroys
    /// itself after a delay.
    /// </summary>
    public class AutoEffectRPG : GameplayObject
    {
        public float _DestroyDelay;
        public bool _IgnoreRotation = true;

        List<GameObject> m_uiObjects = new List<GameObject>();

        ///////////////////////////////////////////////////////////////////////

        protected override void OnSetGameplay()
        {
            // A positive _DestroyDelay is used as is. Otherwise the delay is the longest of the
            // particle durations, autoplay animation clips and play-on-awake audio clips. For
            // example, 2 s particles and a 3.5 s sound give 3.5 s, and 1 s is used when none is
            // found.
            float delay = _DestroyDelay;

            if (delay <= 0)
            {
                ParticleSystem[] components = gameObject.GetComponentsInChildren<ParticleSystem>();

                foreach (ParticleSystem comp in components)
                    UpdateDelay(comp.main.duration, ref delay);

                Animation[] anims = gameObject.GetComponentsInChildren<Animation>();

                foreach (Animation anim in anims)
                {
                    if (anim.playAutomatically && anim.clip)
                        UpdateDelay(anim.clip.length, ref delay);
                }

                AudioSource[] sources = GetComponentsInChildren<AudioSource>();

                foreach(var s in sources)
                {
                    // Mixer routing happens only on this path, that is, when _DestroyDelay is not
                    // positive.
                    s.outputAudioMixerGroup = Sound.soundsGroup;
                    if(s.playOnAwake && s.clip)
                        UpdateDelay(s.clip.length, ref delay);
                }

                if (delay <= 0)
                    delay = 1;
            }

            // OnDestroy destroys every UI object collected here together with the effect.
            ProcessUI(transform);

            Destroy(gameObject, delay);
        }

        protected override void OnDestroy()
        {
            foreach (GameObject uiObject in m_uiObjects)
                Destroy(uiObject);

            base.OnDestroy();
        }

        ///////////////////////////////////////////////////////////////////////

        public static AutoEffectRPG Create(AutoEffectRPG autoEffect, Transform transform)
        {
            // A null prefab or transform returns null without spawning.
            if (!autoEffect || !transform) return null;
            return Create(autoEffect, transform.position, transform.rotation);
        }

        public static AutoEffectRPG Create(AutoEffectRPG autoEffect, Vector3 pos, Quaternion rot)
        {
            return autoEffect ? GameObject.Instantiate<AutoEffectRPG>(autoEffect, pos, autoEffect._IgnoreRotation ? Quaternion.identity : rot) : null;
        }

        ///////////////////////////////////////////////////////////////////////

        void ProcessUI(Transform t)
        {
            Localization.LocalizeUI(t.gameObject);

            var uiLayer = Layers.ui;

            // Counting down keeps the indexes of unvisited children valid even if a child leaves t
            // during the loop. Accepted UI objects are collected and their subtrees are not
            // searched. Everything else is searched further.
            for (int i = t.childCount - 1; i >= 0; --i)
            {
                Transform child = t.GetChild(i);
                var childGo = child.gameObject;

                if (childGo.layer != uiLayer)
                {
                    ProcessUI(child);
                    continue;
                }

                var rt = childGo.GetComponent<RectTransform>();

                if (!rt || !gameplay.InitWorldUI(rt))
                {
                    ProcessUI(child);
                    continue;
                }

                m_uiObjects.Add(childGo);
            }
        }

        void UpdateDelay(float newDelay, ref float delay)
        {
            if (delay < newDelay)
                delay = newDelay;
        }
	}

    ///////////////////////////////////////////////////////////////////////////
}
