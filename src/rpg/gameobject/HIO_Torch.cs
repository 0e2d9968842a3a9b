/*
 * Declares a hero interaction object that adds nothing to its base class.
 */
#define WRITELOG

using UnityEngine;
using pellavel;
using rpg.game;
using rpg.location;
using UnityEngine.Events;
using rpg.ui;

namespace rpg.gameobject
{
	public class HIO_Torch : HeroInteractionObject
	{
	}
}
