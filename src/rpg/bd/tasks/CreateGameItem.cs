/*
 * Behavior tree action that creates a game item from the ID in _GameItemID and stores it in the
 * shared _GameItem variable. It finishes in a single update.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesignerAction = BehaviorDesigner.Runtime.Tasks.Action;
using SharedString = BehaviorDesigner.Runtime.SharedString;

namespace rpg.bd.tasks {

	/// <summary>
	/// Создание предмета.
	/// </summary>
	[TaskCategory("Quest Hunter")]
	public class CreateGameItem: BehaviorDesignerAction {

		[SerializeField] private SharedString _GameItemID;			// ID создаваемого предмета.
		[SharedRequired, SerializeField] private SharedGameItem _GameItem;	// Созданный предмет.

		public override TaskStatus OnUpdate() {
			var itemID = _GameItemID.Value;
			// The task reports Success whatever the manager returns, so the outcome is visible
			// only in _GameItem.
			_GameItem.Value = gameitem.GameItemManager.CreateGameItem(itemID);
			return TaskStatus.Success;
		}

		public override void OnReset() {
			_GameItemID = null;
			_GameItem = null;
		}
	}
}
