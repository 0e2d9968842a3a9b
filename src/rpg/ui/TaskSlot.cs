/*
 * Shows one task line with its text, a progress slider, and a check mark that appears once
 * progress reaches 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class TaskSlot : MonoBehaviour
    {
        [SerializeField] private Text _Test;
        [SerializeField] private Slider _Progress;
        [SerializeField] private Image _Check;

        public void Clear()
        {
            _Test.text = string.Empty;
            _Progress.value = 0f;
            _Check.enabled = false;
        }

        public void SetText(string text)
        {
            // Null becomes an empty string.
            _Test.text = string.IsNullOrEmpty(text) ? string.Empty : text;
        }

        public void SetProgress(float progress)
        {
            _Progress.value = progress;
            // 0.99 leaves the check hidden, while 1 or more shows it.
            _Check.enabled = progress >= 1f;
        }
    }
}
