/*
 * Shows an experience amount in a UI effect. Create spawns the effect through the base Create and
 * stores the amount. OnSetGameplay writes the amount into the text and collects every Graphic
 * under _UI, and Update then marks those graphics dirty each frame so they redraw.
 */
using UnityEngine;
using UnityEngine.UI;
using pellavel.unity;

namespace rpg
{
	public class ExperienceEffect : AutoEffectRPG
	{
		public ExperienceEffect() : base()
		{
		}

		[SerializeField]
		private RectTransform _UI;

		[SerializeField]
		private Text _ExperienceText;

		private Graphic[] m_ui;
		private int m_experience;

		protected override void OnSetGameplay()
		{
			base.OnSetGameplay();
			m_ui = ObjectHelper.GetComponentsInChildren<Graphic>(_UI);
			// An amount of zero or less leaves the text as it was authored.
			if(_ExperienceText && m_experience > 0)
			{
				_ExperienceText.text = m_experience.ToString();
			}
		}

		private void Update()
		{
			if(m_ui != null)
			{
				foreach (var ui in m_ui)
					ui.SetAllDirty();
			}
		}

		public static ExperienceEffect Create(int experience, ExperienceEffect expEffect, Transform transform)
		{
			var exp = Create(expEffect, transform) as ExperienceEffect;
			if(!exp)
				return null;
			exp.m_experience = experience;

			return exp;
		}
	}
}
