/*
 * A level type that also runs in edit mode and exposes inspector-assigned torches and a generator
 * placement transform; the torches getter passes _Tourches through GetNonNull.
 */
namespace rpg
{
	using UnityEngine;
	using pellavel;
	using pellavel.unity;
	using rpg.game;
	using rpg.gameitem;
	using rpg.gameobject;
					
	[ExecuteInEditMode]
	public class Level_ResourceGenerator : Level
	{
		public HIO_Torch[] torches
		{
			get { return pellavel.utils.Array.GetNonNull(_Tourches); }
		}

		public Transform generatorPlace
		{
			get { return _GeneratorPlace; }
		}

		public override void Init()
		{
			base.Init();
		}

		//----------------------------------
		//
		//----------------------------------
		
		[SerializeField] HIO_Torch[] _Tourches;
		[SerializeField] Transform _GeneratorPlace;
	}
}
