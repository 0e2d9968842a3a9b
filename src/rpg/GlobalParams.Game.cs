/*
 * Holds the nested parameter groups of GlobalParams: map rendering, world-map travel, material
 * tweaks, lights, shop stock, audio mixer and general gameplay tuning. Each group is a
 * serializable class whose values are set in the GlobalParams asset. Most groups keep private
 * serialized fields behind read-only properties, while XRayMaterials, OutlineMaterials and Lights
 * expose public fields directly. The instances live in fields declared in GlobalParams.cs and are
 * reached through its static accessors.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace rpg
{
	public partial class GlobalParams : MonoBehaviour 
	{
		/// <summary>
		/// Rendering settings for the map view. The sepia matrix defaults to identity, so it leaves
		/// colors unchanged until it is set in the asset.
		/// </summary>
		[System.Serializable]
		public class Map
		{
			[SerializeField]
			private Shader _Shader;
			[SerializeField]
			private Color _BackColor = Color.black;
			[SerializeField]
			private Matrix4x4 _SepiaColorMatrix = Matrix4x4.identity;

			public Color backColor { get { return _BackColor; } }

			public Matrix4x4 sepiaColorMatrix { get { return _SepiaColorMatrix; } }

			public Shader shader { get { return _Shader; } }
		}

		/// <summary>
		/// Tuning for world-map travel. The field initializers give 0.7, 0.3 and 0.3 for the three
		/// probabilities and 0 for hero speed, unless the asset sets other values.
		/// </summary>
		[System.Serializable]
		public class WorldMap
		{
			[SerializeField]
			private float _HeroSpeed;
			[SerializeField]
			private float _RoadEventProb = 0.7f;
			[SerializeField]
			private float _EncounterProb = 0.3f;
			[SerializeField]
			private float _TreasureProb = 0.3f;

			public float heroSpeed { get { return _HeroSpeed; } }
			public float roadEventProb { get { return _RoadEventProb; } }
			public float encounterProb { get { return _EncounterProb; } }
			public float treasureProb { get { return _TreasureProb; } }
		}

		/// <summary>
		/// These three groups use public fields with no wrapping properties, so code changes them
		/// through the GlobalParams instance fields.
		/// </summary>
		[System.Serializable]
		public class XRayMaterials
		{
			public Color _Color = Color.gray;
			public float _MinDist = 1.0f, _MaxDist = 5.0f;
		}
		[System.Serializable]
		public class OutlineMaterials
		{
			public float _Width = 0.0015f;
		}
		[System.Serializable]
		public class Lights
		{
			public float _MaxIntensity = 1.0f;
			public Color _Ambient = Color.black;
		}

		/// <summary>
		/// Per-merchant string lists. The properties return the serialized arrays themselves, so a
		/// caller that modifies one changes the loaded asset's data.
		/// </summary>
		[System.Serializable]
		public class Shop
		{
			[SerializeField]
			string[] _SmithItems;
			[SerializeField]
			string[] _HucksterItems;
			[SerializeField]
			string[] _WorkerItems;
			[SerializeField]
			string[] _BoilerItems;

			public string[] smithItems { get { return _SmithItems; } }
			public string[] hucksterItems { get { return _HucksterItems; } }
			public string[] workerItems { get { return _WorkerItems; } }
			public string[] boilerItems { get { return _BoilerItems; } }
		}

		[System.Serializable]
		public class Sound
		{
			[SerializeField]
			private AudioMixer _Mixer;

			public AudioMixer mixer { get { return _Mixer; } }
		}
			
		/// <summary>
		/// General gameplay tuning: highlight colors and durations, dungeon wall fading, skill
		/// effects, per-player-count scaling, navmesh sizes and shared audio.
		/// </summary>
		[System.Serializable]
		public class Game
		{
			[SerializeField]
			private Color _UIDisabledColor;
			[SerializeField]
			private Color _ObjectClickHighlightColor = Color.white;
			[SerializeField]
			private float _ObjectClickHighlightDuration = 0.2f;
			[SerializeField]
			private Color _DamageHighlightColor = Color.white;
			[SerializeField]
			private float _DamageHighlightDuration = 0.2f;
			[SerializeField]
			private AnimationCurve _DefaultSpawnCurve;
			[SerializeField]
			private float _DungeonWallMinAlpha;
			[SerializeField]
			private float _DungeonWallAlphaDist;
			[SerializeField]
			private float _DungeonWallAlphaZShift;
			[SerializeField]
			private float _DungeonWallAlphaSwitchDuration;
			[SerializeField]
			private float _SkillAuraDuration = 20;
			[SerializeField]
			private float _SkillSpeedMultiplier = 2.0f;
			[SerializeField]
			private float _SkillLightingMaxDistance = 5;
			/// <summary>
			/// These start as arrays of MAX_PLAYERS entries, all zero, but the asset's serialized
			/// data replaces them, so their length follows whatever the asset stores.
			/// </summary>
			[SerializeField]
			private float[] _EnemyHealthMultiplier = new float[MAX_PLAYERS];
			[SerializeField]
			private float[] _EnemyDamageMultiplier = new float[MAX_PLAYERS];
			[SerializeField]
			private float[] _SpawnMultiplier = new float[MAX_PLAYERS];
			[SerializeField]
			private int _NavMeshTileSize = 32;
			[SerializeField]
			private float _NavMeshVoxelSize = 0.5f;
			[SerializeField]
			private AutoSound _Default3DAudioSource;
			[SerializeField]
			private AudioClip _DropSound;

			public Color objectClickHighlightColor { get { return _ObjectClickHighlightColor; } }
			public float objectClickHighlightDuration { get { return _ObjectClickHighlightDuration; } }
			public Color damageHighlightColor { get { return _DamageHighlightColor; } }
			public float damageHighlightDuration { get { return _DamageHighlightDuration; } }
			public Color uiDisabledColor { get { return _UIDisabledColor; } }

			/// <summary>
			/// This property reads the field serialized as _DungeonWallMinAlpha, and the next one
			/// reads _DungeonWallAlphaDist. Renaming either serialized field would drop the values
			/// already stored in the asset.
			/// </summary>
			public float dungeonWallMaxAlpha { get { return _DungeonWallMinAlpha; } }
			public float dungeonWallMaxAlphaDist { get { return _DungeonWallAlphaDist; } }
			public float dungeonWallAlphaZShift { get { return _DungeonWallAlphaZShift; } }
			public float dungeonWallAlphaSwitchDuration { get { return _DungeonWallAlphaSwitchDuration; } }
			public float skillAuraDuration { get { return _SkillAuraDuration; } }
			public float skillSpeedMultiplier { get { return _SkillSpeedMultiplier; } }
			public float skillLightingMaxDistance { get { return _SkillLightingMaxDistance; } }

			public float[] enemyHealthMultiplier { get { return _EnemyHealthMultiplier; } }
			public float[] enemyDamageMultiplier { get { return _EnemyDamageMultiplier; } }
			public float[] spawnMultiplier { get { return _SpawnMultiplier; } }

			public AnimationCurve defaultSpawnCurve { get { return _DefaultSpawnCurve; } }

			public int navMeshTileSize { get { return _NavMeshTileSize; } }
			public float navMeshVoxelSize { get { return _NavMeshVoxelSize; } }

			public AutoSound default3DAudioSource { get { return _Default3DAudioSource; } }
			public AudioClip dropSound { get { return _DropSound; } }
		}
	}
}
