/*
 * Adds a behavior tree component at runtime and runs the assigned external behavior on it. The
 * tree stays enabled only while the object is active, the component is enabled and the object is
 * visible; visibility is ignored in coop or when no visibility source is set. CreateBehaviorTree
 * must run before SetBehavior, and Awake calls both in that order when _RunOnAwake is set. When
 * the tree starts, the BehaviorDesignerParams on the same object write their values into it. A
 * subscriber to isExecutionEnabled replaces the built-in enable rule.
 */
using UnityEngine;
using Behavior = BehaviorDesigner.Runtime.Behavior;
using BehaviorTree = BehaviorDesigner.Runtime.BehaviorTree;
using BehaviorManager = BehaviorDesigner.Runtime.BehaviorManager;
using ExternalBehavior = BehaviorDesigner.Runtime.ExternalBehavior;
using System;

namespace rpg.gameobject {

	public class AutoBehaviorTree: MonoBehaviour {

		[SerializeField] private ExternalBehavior _Behavior;
		[SerializeField] private bool _RunOnAwake = false;
		[SerializeField] private pellavel.unity.VisibleActions _EnableByRenderer;

		public event Func<bool> isExecutionEnabled;

		private BehaviorTree m_behaviorTree;
		private bool m_behaviorEnabled;
		private bool m_visible;

		public BehaviorTree behaviorTree { get { return m_behaviorTree; } }
		public bool behaviorEnabled { get { return m_behaviorEnabled; } }

		void Awake() {
			// Without a behavior nothing is set up, and m_visible stays false.
			if (!_Behavior)
				return;
			if (!_EnableByRenderer || App.isCoop)
				m_visible = true;
			else
				_EnableByRenderer.onVisibleChanged += (visible) => { m_visible = visible; UpdateBehaviorExecution(); };
			if (_RunOnAwake) {
				CreateBehaviorTree();
				SetBehavior();
			}
		}

		public void CreateBehaviorTree() {
			// Repeated calls keep the first tree.
			if (m_behaviorTree)
				return;
			m_behaviorTree = gameObject.AddComponent<BehaviorTree>();
			// The tree does not start on enable; SetBehavior starts it explicitly.
			m_behaviorTree.StartWhenEnabled = false;
			m_behaviorTree.OnBehaviorStart += (behavior) => {
				var bparams = GetComponent<BehaviorDesignerParams>();
				if (bparams)
					bparams.SetParameters(m_behaviorTree);
			};
		}

		public void SetBehavior() {
			m_behaviorTree.ExternalBehavior = _Behavior;
			m_behaviorTree.EnableBehavior();
			// The tree is ticked once right away. The following update may then disable it if the
			// object is hidden or inactive.
			BehaviorManager.instance.Tick(m_behaviorTree);
			m_behaviorEnabled = true;
			UpdateBehaviorExecution();
		}

		public void SendEvent(string eventName) {
			if (m_behaviorTree)
				m_behaviorTree.SendEvent(eventName);
		}

		public void UpdateBehaviorExecution() {
			// With several subscribers, only the last handler's result is used.
			var isEnabled = isExecutionEnabled != null ? isExecutionEnabled() : gameObject.activeInHierarchy && enabled && m_visible;
			// Nothing happens without a tree or when the state is unchanged.
			if (m_behaviorEnabled == isEnabled || !m_behaviorTree)
				return;
			if (isEnabled)
				m_behaviorTree.EnableBehavior();
			else
				m_behaviorTree.DisableBehavior(true);
			m_behaviorEnabled = isEnabled;
		}

		void OnEnable() {
			UpdateBehaviorExecution();
		}

		void OnDisable() {
			UpdateBehaviorExecution();
		}
	}
}
