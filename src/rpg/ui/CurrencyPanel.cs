/*
 * Shows four currency counters, for item_sc, item_hc, item_wood and item_stone, each backed by a
 * LerpFloat. UpdateCurrency passes a new amount and duration to the matching LerpFloat and plays
 * that counter's animation and particles. Update advances all four values with real delta time and
 * writes each floored value into its text. ForceUpdatePanel_Backpack sets the values straight from
 * the current hero's backpack, and GetCurrencyPos gives the fly-to point for an ID.
 */
using UnityEngine;
using UnityEngine.UI;
using pellavel.utils;


namespace rpg.ui {
public class CurrencyPanel : MonoBehaviour {
	[SerializeField] Currency _SC;
	[SerializeField] Currency _HC;
	[SerializeField] Currency _R1;
	[SerializeField] Currency _R2;

	pellavel.LerpFloat m_sc = new pellavel.LerpFloat();
	pellavel.LerpFloat m_hc = new pellavel.LerpFloat();
	pellavel.LerpFloat m_r1 = new pellavel.LerpFloat();
	pellavel.LerpFloat m_r2 = new pellavel.LerpFloat();

	void Update() {
		UpdateValues(pellavel.GameTime.realDeltaTime);
	}

	public void UpdateCurrency(string currencyID, int amount, float duration) {
		Currency c = null;
		switch (currencyID) {
	    case "item_sc":      
	    	m_sc.AdvanceTo(amount, duration);
	    	c = _SC;
	    	break;
	    case "item_hc":      
	    	m_hc.AdvanceTo(amount, duration);
	    	c = _HC;
	    	break;
	    case "item_wood":          
	    	m_r1.AdvanceTo(amount, duration);
	    	c = _R1;
	    	break;
	    case "item_stone":        
	    	m_r2.AdvanceTo(amount, duration);
	    	c = _R2;
	    	break;
	    // Unknown IDs return here, so no animation or particles play for them.
	    default: return;
	    }

	    if (c != null) {
	    	c._Animator.SetTrigger("play");
	    	if (c._Particles) {
            	c._Particles.Play();
        	} else if (c._ParticlesUpdater) {
        		c._ParticlesUpdater.Play();
        	}
	    }
	}

	public void ForceUpdatePanel_Backpack() {
        var backpack = App.game.currentHero.backpack;
        m_sc.SetValue(backpack.GetAmount(Shop.GetStoreGameItem("item_sc")));
        m_hc.SetValue(backpack.GetAmount(Shop.GetStoreGameItem("item_hc")));
        m_r1.SetValue(backpack.GetAmount(Shop.GetStoreGameItem("item_wood")));
        m_r2.SetValue(backpack.GetAmount(Shop.GetStoreGameItem("item_stone")));
    }

	void UpdateValues(float dt) {
		UpdateCurrency(m_sc, _SC, dt);
		UpdateCurrency(m_hc, _HC, dt);
		UpdateCurrency(m_r1, _R1, dt);
		UpdateCurrency(m_r2, _R2, dt);
	}

	public Vector3 GetCurrencyPos(string currencyID) {
		switch (currencyID) {
	    case "item_sc":             return _SC._FlyPoint.position;
	    case "item_hc":             return _HC._FlyPoint.position;
	    case "item_wood":           return _R1._FlyPoint.position;
	    case "item_stone":          return _R2._FlyPoint.position;
	    default: break;
	    }
	    // Unknown IDs get the world origin.
	    return Vector3.zero;
	}

	void UpdateCurrency(pellavel.LerpFloat lf, Currency c, float dt) {
		lf.Update(dt);
		if (c._Counter) {
			// The counter floors the current value, so 12.7 shows as "12".
			c._Counter.text = Mathf.FloorToInt(lf.value).ToString();
		}
	}

	/// <summary>
	/// Serializable so that each currency's widgets can be assigned in the inspector.
	/// </summary>
	[System.Serializable]
	class Currency {
		public Text _Counter;
		public Animator _Animator;
		public ParticleSystem _Particles;
		public ParticlesUpdater _ParticlesUpdater;
		public Transform _FlyPoint;
	}
} // class CurrencyPanel
} // namespace rpg.ui
