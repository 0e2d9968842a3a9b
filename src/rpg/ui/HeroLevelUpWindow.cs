using UnityEngine;
using rpg.gameitem;
using UnityEngine.UI;
using UnityEngine.Events;

namespace rpg.ui
{
	/// <summary>
	/// Hero level up window.
	/// </summary>
	public class HeroLevelUpWindow : MonoBehaviour
	{
		/// <summary>
		/// Hero level.
		/// </summary>
		[SerializeField]
		Text _HeroLevel;

		/// <summary>
		/// Hero parameter.
		/// </summary>
		[SerializeField]
		Text _Health;
		
		/// <summary>
		/// Hero parameter delta.
		/// </summary>
		[SerializeField]
		Text _HealthAdd;
		
		/// <summary>
		/// Hero parameter.
		/// </summary>
		[SerializeField]
		Text _Damage;
		
		/// <summary>
		/// Hero parameter delta.
		/// </summary>
		[SerializeField]
		Text _DamageAdd;

		/// <summary>
		/// Hero parameter.
		/// </summary>
		[SerializeField]
		Text _Armor;
		
		/// <summary>
		/// Hero parameter delta.
		/// </summary>
		[SerializeField]
		Text _ArmorAdd;

		/// <summary>
		/// Actions raised when window opened.
		/// </summary>
		[SerializeField]
		UnityEvent _OpenActions;
		
		/// <summary>
		/// Actions raised when window closed.
		/// </summary>
		[SerializeField]
		UnityEvent _CloseActions;

		/// <summary>
		/// Open window and apply values.
		/// </summary>
		/// <param name="hero">Hero.</param>
		public void Open(Hero hero)
		{
			// The shown values are the previous level's stats, and each gain is the current value
			// minus that. For example, previous health 100 and max health 120 show "100" and
			// "+20".
			Hero.Level previous = hero.GetHeroLevel(hero.level - 1);

			_HeroLevel.text = hero.level.ToString();

			_Health.text = previous.health.ToString();
			int nextValue = hero.maxHealth - previous.health;
			_HealthAdd.text = "+" + nextValue;
			// A zero or negative gain hides its label instead of showing "+0" or "+-5".
			_HealthAdd.enabled = nextValue > 0;
			
			_Damage.text = previous.damage.ToString();
			nextValue = hero.heroParams.damage - previous.damage;
			_DamageAdd.text = "+" + nextValue;
			_DamageAdd.enabled = nextValue > 0;

			_Armor.text = previous.armor.ToString();
			nextValue = hero.heroParams.armor - previous.armor;
			_ArmorAdd.text = "+" + nextValue;
			_ArmorAdd.enabled = nextValue > 0;
			
			// The window is activated before the open actions run, so listeners see it as active.
			gameObject.SetActive(true);
			_OpenActions.Invoke();
		}

		/// <summary>
		/// Close window.
		/// </summary>
		public void Close()
		{
			// Nothing here deactivates the object, so hiding it is left to the close actions.
			_CloseActions.Invoke();
		}
	}
}
