/*
 * Adds a BehaviorDesigner tree to the object at initialization when an external behavior asset is
 * assigned. Once the tree starts, a BehaviorDesignerParams component on the same object, if
 * present, receives the tree to set its parameters.
 */
#define WRITELOG

using UnityEngine;
using pellavel;
using rpg.game;
using rpg.location;
using UnityEngine.Events;
using rpg.ui;
using BehaviorDesigner.Runtime;

namespace rpg.gameobject
{
	public class HIO_BehaviorDesigner : HeroInteractionObject
	{
		[SerializeField]
		private ExternalBehavior	_Behavior;

		private BehaviorTree		m_behaviorTree;

		protected override void Init()
		{
			base.Init();

			// Without an asset no tree is added and m_behaviorTree stays null.
			if (!_Behavior)
			{
				return;
			}

			m_behaviorTree = gameObject.AddComponent<BehaviorTree>();
			m_behaviorTree.OnBehaviorStart += delegate (BehaviorDesigner.Runtime.Behavior behavior)
			{
				var bdp = GetComponent<BehaviorDesignerParams>();
				if (bdp)
				{
					bdp.SetParameters(m_behaviorTree);
				}
			};
			m_behaviorTree.ExternalBehavior	= _Behavior;
		}

	}
}
