/*
 * Upgrades old save data in steps. PatchSave walks the fixed patch list in order and asks each
 * patch whether the working version needs it. When a patch reports success, the working version
 * advances to that patch's version, which later patches then test against, and onPatchApplied is
 * told each new version. Patches edit stored data through the three providers, either as parsed
 * objects or as raw JSON-like text.
 */
using rpg.game;
using rpg.location;
using rpg.questsystem;
using System;
using System.Linq;

namespace rpg
{
	public static class SavePatcher
	{
		public class Params
		{
			public GameVersion gameVersion;
			public IDataProvider saveProvider;
			public IDataProvider locationStateProvider;
			public IDataProvider questStateProvider;
			public Action<GameVersion> onPatchApplied;
		}

		public static void PatchSave(Params param)
		{
			GameVersion gv = param.gameVersion;
			foreach (IPatch patch in m_patches)
			{
				if (!patch.NeedPatch(gv))
					continue;
				// A patch that finds nothing to change returns false, so the version does not
				// advance and the callback is skipped for that patch.
				if (!patch.PatchSave(param))
					continue;
				gv = patch.gameVersion;
				param.onPatchApplied(gv);
			}
		}

		private interface IPatch
		{
			GameVersion gameVersion { get; }
			bool NeedPatch(GameVersion gv);
			bool PatchSave(Params param);
		}

		private class Patch_0_9_11 : IPatch
		{
			private static readonly GameVersion lowerThan = new GameVersion("0.9.11");

			public GameVersion gameVersion
			{
				get { return lowerThan; }
			}

			public bool NeedPatch(GameVersion gv)
			{
				// Example: a save at 0.9.10 needs this patch; a save at 0.9.11 does not.
				return gv < lowerThan;
			}

			public bool PatchSave(Params param)
			{
				var locationState = param.locationStateProvider.Load<String>("level_camp");
				if (String.IsNullOrEmpty(locationState))
					return false;
				var questState = param.questStateProvider.Load<QuestSystemState>("level_camp");
				if (questState == null)
					return false;
				// Only subquest node states are examined, and those whose current nodes include
				// nid#aae123:605 are skipped. The first other subquest leads to a single text
				// edit, a save and a true result.
				foreach (var kv in questState.nodeStates)
				{
					var nodeState = kv.Value;
					var subquestState = nodeState as SubquestNode.SubquestNodeState;
					if (subquestState == null)
						continue;
					if (subquestState.questState.currentNodes.Any(nodeID => nodeID == "nid#aae123:605"))
						continue;
					if (locationState.Contains("\"graveyard_column2\":{\"ia\":true}"))
					{
						locationState = locationState.Replace("\"graveyard_column2\":{\"ia\":true}", "\"graveyard_column2\":{\"ia\":false}");
					}
					else if (!locationState.Contains(@"graveyard_column2"))
					{
						// Inserts the new entry two characters before the end of the text.
						locationState = locationState.Insert(locationState.Length - 2, ",\"graveyard_column2\":{\"ia\":false}");
					}
					else
						continue;
					param.locationStateProvider.Save("level_camp", locationState);
					return true;
				}

				return false;
			}
		}

		private class Patch_0_9_12 : IPatch
		{
			private static readonly GameVersion minVersion = new GameVersion("0.9.10");
			private static readonly GameVersion maxVersion = new GameVersion("0.9.12");

			public GameVersion gameVersion
			{
				get { return maxVersion; }
			}

			public bool NeedPatch(GameVersion gv)
			{
				// Applies only from 0.9.10 up to, but not including, 0.9.12. For example, 0.9.11
				// qualifies and 0.9.9 does not.
				return minVersion <= gv && gv < maxVersion;
			}

			public bool PatchSave(Params param)
			{
				var gameState = param.saveProvider.Load<String>("game");
				if (String.IsNullOrEmpty(gameState))
					return false;
				if (gameState.Contains("item_quest_smithhammer"))
					return false;
				var forgeState = param.locationStateProvider.Load<LocationState>("level_smith_dungeon");
				if (forgeState == null)
					return false;
				if (!forgeState.deletedObjects.Contains("soldier_red_enemy"))
					return false;
				var forgeQuestState = param.questStateProvider.Load<QuestSystemState>("level_smith");
				if (forgeQuestState == null)
					return false;
				NodeState nodeState;
				if (!forgeQuestState.nodeStates.TryGetValue("questNode33", out nodeState))
					return false;
				if (nodeState.passed)
					return false;
				int i = gameState.IndexOf(@"""questItems"":[");
				if (i == -1)
					return false;
				string insertString = @"""item_quest_smithhammer""";
				// A comma is added only when the array is not empty. For example, "questItems":[]
				// becomes ["item_quest_smithhammer"], while ["a"] becomes
				// ["item_quest_smithhammer","a"].
				if (gameState[i+"\"questItems\":[".Length] != ']')
					insertString += ',';
				gameState = gameState.Insert(i+"\"questItems\":[".Length, insertString);
				param.saveProvider.Save("game", gameState);
				return true;
			}
		}

		/// <summary>
		/// Order matters: patches run in this sequence, and each one sees the version left by the
		/// patches before it.
		/// </summary>
		private static IPatch[] m_patches = new IPatch[] { new Patch_0_9_11(), new Patch_0_9_12() };
	}
}
