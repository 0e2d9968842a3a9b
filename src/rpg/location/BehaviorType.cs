namespace rpg.location
{
	/// <summary>
	/// Kind of a location object's behaviour, one per Behavior class (the i prefix marks an
	/// Interactable).
	/// </summary>
	public enum BehaviorType
	{
		None,
		Drop,
		Dummy,
		Enemy,
		HP,
		Hero,
		Interactable,
		Spawn,
		iBomb,
		iDoor,
		iExit,
		iGate,
		iHeal,
		iHealingPoint,
		iMovable,
		iNPC,
		iOneTime,
		iShop,
		iStateMachine,
		iSwitch,
		iTorch,
		iTransportable,
		iTreasure,
		iTrigger,
	}
}
