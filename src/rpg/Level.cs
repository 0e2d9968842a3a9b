/*
 * A concrete level that, after Init, spends its next Update instantiating location items and
 * requesting a navmesh bake. It then waits while the bake runs, initializes the item objects and
 * reports ready.
 */
using UnityEngine;
using pellavel.unity;
using pellavel.utils;
using rpg;
using rpg.location;
using rpg.gameitem;
using rpg.gameobject;

#pragma warning disable 0414


namespace rpg
{
	public class Level : LevelBase
	{
		private enum State
		{
			Initial,
			BuildNavmesh,
			WaitForNavMesh,
			Game,
		}

		
		[SerializeField]
		private BoxCollider		_MapRenderBound;

		[SerializeField]
		private bool 			_Dungeon;


		
		private State			m_state;


		
		public Level() {}

		public override bool ready { get { return m_state == State.Game; } }

		public override Bounds mapRenderBounds { get { return _MapRenderBound.bounds; } }

		public override bool dungeon { get { return _Dungeon; } }

		

		public override void Init()
		{
			base.Init();

			Shaders.SetShaderParams(_Dungeon);

			m_state							= State.BuildNavmesh;
		}

		protected override void Update()
		{
			base.Update();
			switch (m_state)
			{
				case State.BuildNavmesh:
					InstantiateLocationGameItems();
					CollectNavMeshSources();
					UpdateNavMeshAsync();
					m_state						= State.WaitForNavMesh;
					break;

				case State.WaitForNavMesh:
					// The bake requested in the previous state starts in base.Update at the top of
					// the next frame, which sets onRebakeNavmesh before this check, so the level
					// waits until the coroutine has finished.
					if (onRebakeNavmesh) break; 
					InitializeLocationGameItemObjects();
					m_state						= State.Game;
					break;
			}
		}
	}
}
