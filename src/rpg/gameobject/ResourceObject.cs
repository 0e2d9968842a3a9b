/*
 * Declares a game item object type that adds nothing to its base class.
 */
using UnityEngine;
using pellavel;
using rpg.game;
using rpg.location;
using UnityEngine.Events;
using rpg.ui;

namespace rpg.gameobject
{
	public class ResourceObject : GameItemObject
	{
	}

    
}
