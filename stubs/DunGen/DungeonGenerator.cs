// Stand-in for DunGen's generator and flow asset: the flow's tiles laid out in a row along +z, picked by a random
// generator seeded with Seed, then the flow's keys handed to key spawn points and locks found in the tiles.
using System;
using System.Collections.Generic;
using UnityEngine;
using DunGen.Graph;

namespace DunGen.Graph
{
	public class DungeonFlow : ScriptableObject
	{
		/// <summary>Tile prefabs; one without a Tile gets one. With none, the tiles are blank.</summary>
		public List<GameObject> tiles = new List<GameObject>();
		/// <summary>Number of tiles, drawn from this range.</summary>
		public int minLength = 1, maxLength = 1;
		/// <summary>Key names, each given to one key spawn point and one lock.</summary>
		public List<string> keys = new List<string>();
	}
}

namespace DunGen
{
	public class DungeonGenerator
	{
		/// <summary>Size of a tile that has no collider.</summary>
		static readonly Vector3 c_tileSize = new Vector3(20f, 10f, 20f);

		/// <summary>Tolerance of door matching; a row of tiles has nothing to match.</summary>
		public static float DoorEpsilon = 0.1f;

		public DungeonFlow DungeonFlow;
		public int Seed;
		public bool ShouldRandomizeSeed = true;

		public Dungeon CurrentDungeon { get; private set; }

		/// <summary>The same flow and Seed give the same tiles, in the same order and places, and the same key choices.</summary>
		public void Generate()
		{
			if (ShouldRandomizeSeed) Seed = new System.Random().Next();
			var rnd = new System.Random(Seed);
			var flow = DungeonFlow ? DungeonFlow : ScriptableObject.CreateInstance<DungeonFlow>();
			var prefabs = flow.tiles.FindAll(p => p);
			var root = new GameObject("Dungeon");
			CurrentDungeon = root.AddComponent<Dungeon>();
			int count = rnd.Next(Math.Max(1, flow.minLength), Math.Max(1, Math.Max(flow.minLength, flow.maxLength)) + 1);
			float z = 0f;
			for (int i = 0; i < count; i++)
			{
				GameObject go;
				if (prefabs.Count > 0) go = UnityEngine.Object.Instantiate(prefabs[rnd.Next(prefabs.Count)], root.transform);
				else { go = new GameObject("Tile"); go.transform.SetParent(root.transform, false); }
				var tile = go.GetComponent<Tile>();
				if (!tile) tile = go.AddComponent<Tile>();
				Bounds b = TileBounds(go);
				var shift = new Vector3(0f, 0f, z - b.min.z);
				go.transform.position += shift;
				b.center += shift;
				z = b.max.z;
				tile.Placement.Bounds = b;
				CurrentDungeon.m_tiles.Add(tile);
			}
			var spawns = new List<IKeySpawnable>(root.GetComponentsInChildren<IKeySpawnable>(true));
			var locks = new List<IKeyLock>(root.GetComponentsInChildren<IKeyLock>(true));
			var manager = new KeyManager();
			foreach (var name in flow.keys)
			{
				var key = new Key(name);
				if (spawns.Count > 0) { int i = rnd.Next(spawns.Count); spawns[i].SpawnKey(key, manager); spawns.RemoveAt(i); }
				if (locks.Count > 0) { int i = rnd.Next(locks.Count); locks[i].OnKeyAssigned(key, manager); locks.RemoveAt(i); }
			}
		}

		/// <summary>World box around the tile's colliders, else a fixed box around its origin.</summary>
		static Bounds TileBounds(GameObject go)
		{
			var colliders = go.GetComponentsInChildren<Collider>(true);
			if (colliders.Length == 0) return new Bounds(go.transform.position, c_tileSize);
			Bounds b = colliders[0].bounds;
			foreach (var c in colliders) { b.Encapsulate(c.bounds.min); b.Encapsulate(c.bounds.max); }
			return b;
		}
	}
}
