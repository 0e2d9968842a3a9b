// Stand-in for DunGen's generated dungeon: the dungeon root, its tiles with their world bounds, global props and the
// key and lock callbacks the generator calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace DunGen
{
	public class Dungeon : MonoBehaviour
	{
		internal List<Tile> m_tiles = new List<Tile>();

		/// <summary>In generation order.</summary>
		public ReadOnlyCollection<Tile> AllTiles { get { return m_tiles.AsReadOnly(); } }

		/// <summary>The tiles make one path, so the main path is all of them.</summary>
		public ReadOnlyCollection<Tile> MainPathTiles { get { return AllTiles; } }

		public Bounds Bounds
		{
			get
			{
				Bounds b = m_tiles.Count > 0 ? m_tiles[0].Placement.Bounds : new Bounds(transform.position, Vector3.zero);
				foreach (var t in m_tiles) { b.Encapsulate(t.Placement.Bounds.min); b.Encapsulate(t.Placement.Bounds.max); }
				return b;
			}
		}
	}

	public class Tile : MonoBehaviour
	{
		public TilePlacementData Placement { get; } = new TilePlacementData();
	}

	public class TilePlacementData
	{
		/// <summary>World bounds, set when the tile is placed.</summary>
		public Bounds Bounds { get; internal set; }
	}

	/// <summary>A prop the generator places over the whole dungeon.</summary>
	public class GlobalProp : MonoBehaviour
	{
	}

	public class Key
	{
		public string Name { get; private set; }

		internal Key(string name) { Name = name; }
	}

	/// <summary>The keys of a generation.</summary>
	public class KeyManager
	{
	}

	/// <summary>A component in a tile that can hold a key.</summary>
	public interface IKeySpawnable
	{
		void SpawnKey(Key key, KeyManager manager);
	}

	/// <summary>A component in a tile that a key opens.</summary>
	public interface IKeyLock
	{
		void OnKeyAssigned(Key key, KeyManager manager);
	}
}
