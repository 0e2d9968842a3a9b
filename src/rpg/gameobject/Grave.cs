/*
 * On death, the master may spawn a configured game item at this object's transform, after the base
 * death handling runs.
 */
namespace rpg.gameobject
{
    using UnityEngine;
    using rpg.gameitem;
    using rpg.game;
	using pellavel;

    public class Grave : HPObject
    {
		[SerializeField] string _GameItemID;
		[SerializeField] float _Probability = 1;

		protected override void OnGameEvent(IEvent e)
		{
			base.OnGameEvent(e);

			if (e.eventType != QHEventType.S2S_Dead)
				return;

			if (!this.isMaster || string.IsNullOrEmpty(_GameItemID))
				return;

			// no drop on tutorial level
            if (App.game.currentLocationID == "level_tutorial_v2" && App.game.currentHero.level <= 2) return;
			
			// Drops only when the roll does not exceed the probability; for example, a probability
			// of 0.25 against a roll of 0.6 gives no drop.
			if (pellavel.math.Random.Default.nextFloat > _Probability)
				return;

			var gameItem = GameItemManager.CreateGameItem(_GameItemID);
			if (!gameItem)
				return;

			App.game.AddToLocation(gameItem, new Transformation(this.transform));
		}
    }
}
