/*
 * Shows a pickable item drop in the world, with an icon texture from the dropped game item. Stacks
 * above one also get an amount label, placed as world UI that follows an anchor transform each
 * frame. Init reads the drop from the behavior and subscribes to two item-picked events. A
 * matching event plays the pick effect and destroys the object, and OnDestroy removes the
 * subscriptions and the label.
 */
namespace rpg.gameobject
{
	using UnityEngine;
	using pellavel;
	using pellavel.unity;
	using rpg.game;
	using rpg.gameitem;
	using rpg.location;
	using UnityEngine.UI;

	[RequireComponent(typeof(SceneUID))]
	public class DropObject : GameItemObject
	{
		[SerializeField] string _DropItemID;
		[SerializeField] Renderer _IconRenderer;
		[SerializeField] AutoEffectRPG _PickEffect;
		[SerializeField] SphereCollider _PickTrigger;
		[SerializeField] Text _AmountText;
		[SerializeField] Transform _UIPoint;

		RectTransform m_ui;

		public string dropItemID { get { return _DropItemID; } }

		public SphereCollider pickTrigger { get { return _PickTrigger; } }

		public bool pickable { get; private set; }

		public void SetPickable(bool pickable)
		{
            this.pickable = pickable;
            // The pick trigger collider is switched along with the flag, so a drop that is not
            // pickable gets no trigger contacts from it.
            _PickTrigger.enabled = pickable;
		}

		public void SetDrop(GameItem gi, int amount)
		{
			if (!gi) return;

			_IconRenderer.material.mainTexture = gi.LoadIconTexture();

			if (!_AmountText || !_UIPoint)
				return;

			_AmountText.gameObject.SetActive(amount > 1);
			_AmountText.text = amount.ToString();
			// The label is moved into the world UI only on the first call; later calls update just
			// its text and visibility.
			if (m_ui)
				return;

			m_ui = _AmountText.rectTransform;
			m_ui.position = _UIPoint.position;
			m_ui.rotation = _UIPoint.rotation;
			m_ui.localScale = Vector3.one;

            Gameplay.PerformGameAction(gameplay =>
                {
                    // Re-checks the label in case it was destroyed before the action runs.
                    if (!m_ui) return;
                    gameplay.InitWorldUI(m_ui);
                    var canvas = m_ui.GetComponentInChildren<Canvas>();
                    if (canvas)
                        canvas.overrideSorting = true;
                });
		}

		#region MonoBehaviour's

		protected override void Init()
		{
			base.Init();

            this.pickable = true;

			var drop = this.behavior.asDrop;
			if (drop)			
				SetDrop(drop.dropItem, drop.dropAmount);

            GameEvents.SubscribeForEvent<DropObject>(QHEventType.M2P_ItemPicked, this, (me, e) => me.OnItemPicked(e));
            GameEvents.SubscribeForEvent<DropObject>(QHEventType.S2S_ItemPicked, this, (me, e) => me.OnItemPicked(e));
		}

		void OnItemPicked(IEvent e)
		{
			// Each event carries a loid as a string, and only the drop with that loid reacts.
			if (e.asString != this.loid) return;

			AutoEffectRPG.Create(_PickEffect, this.transform);
			ObjectHelper.DestroyImmediate(this);
		}

		private void Update()
		{
			if (!m_ui)
				return;
			
			m_ui.position = _UIPoint.position;
			m_ui.rotation = _UIPoint.rotation;
			m_ui.localScale = Vector3.one;
		}

		protected override void OnDestroy()
		{
            GameEvents.UnsubscribeEvent(QHEventType.M2P_ItemPicked, this);
            GameEvents.UnsubscribeEvent(QHEventType.S2S_ItemPicked, this);

            m_ui.Destroy();

			base.OnDestroy();
		}

		#endregion
	}
}
