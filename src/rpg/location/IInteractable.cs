/*
 * Something an actor, given by its loid, can start and stop interacting with.
 */
namespace rpg.location
{
	public interface IInteractable
	{
		bool availableForInteraction { get; }
		void Interact(string actorLOID);
		void StopInteraction();
	}
}
