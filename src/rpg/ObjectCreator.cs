/*
 * A static factory that loads assets by their Resources path and returns a fresh instance of each,
 * or null when the asset cannot be loaded, so callers must check the result. Most methods go
 * through Create, which loads through ResourceHelper.Load. Create places the copy at a transform's
 * position and rotation when one is given, and otherwise keeps the template's own. The pit and the
 * shovel instead use Resources.Load directly. The pit picks its dungeon variant from the current
 * game location.
 */
using UnityEngine;
using UnityEngine.UI;
using pellavel.unity;
using rpg.gameitem;
using rpg.ui;

namespace rpg
{
	public static class ObjectCreator
	{
		// ----------------------------------------------------------------
		public static GameObject CreatePit(Vector3 pos)
		{
			// The path depends on whether the current location is a dungeon, so App.game must
			// already exist when this is called.
			GameObject template = Resources.Load<GameObject>(App.game.currentLocationDungeon ? "Objects/pit_dungeon" : "Objects/pit");
			if(!template)
			{
				// Returns null instead of throwing, and unlike Create it does not route through
				// ResourceHelper.
				return null;
			}
			
			// Spawned at pos with identity rotation and no parent.
			return GameObject.Instantiate<GameObject>(template, pos, Quaternion.identity);
		}
		
		// ----------------------------------------------------------------
		public static GameObject CreateShovel()
		{
			GameObject template = Resources.Load<GameObject>("Weapons/weapon_shovel");
			if(!template)
			{
				return null;
			}
			
			// Spawned at the world origin, and the caller is expected to place it.
			return GameObject.Instantiate<GameObject>(template, Vector3.zero, Quaternion.identity);
		}
		
		// ----------------------------------------------------------------
		public static ProgressBar CreateTreasureHealthBar()
		{
			return Create<ProgressBar>("Objects/GameUI/TreasureHealthBar");
		}
		
		// ----------------------------------------------------------------
		public static ProgressBar CreatePetHealthBar(Transform target, Vector3 shift, Gameplay gameplay)
		{
			// The bar is wired to its target only when creation succeeded. ProgressBar.Init then
			// makes it follow target plus shift.
			ProgressBar b = Create<ProgressBar>("Objects/GameUI/PetHealthBar");
			if(b)
			{
				b.Init(target, shift, gameplay);
			}
			return b;
		}

		// ----------------------------------------------------------------
		public static AutoEffect CreateEffect_HeroSaveResources(Transform t)
		{
			// The transform supplies only the spawn position and rotation. Create passes no
			// parent, so the effect does not follow t afterwards.
			return Create<AutoEffect>("Effects/HeroResSaveEffect", t);
		}
		
		// ----------------------------------------------------------------
		public static ExperienceEffect CreateEffect_HeroNewLevel(Transform t)
		{
			return Create<ExperienceEffect>("Effects/HeroNewLevelEffect", t);
		}
		
		// ----------------------------------------------------------------
		public static AutoEffect CreateEffect_HeroSkill(Hero.SkillType skillType, Transform t)
		{
			// The path is built from the enum value's name. A skill named X loads
			// "Effects/HeroSkill_X".
			return Create<AutoEffect>("Effects/HeroSkill_" + skillType, t);
		}
		
		// ----------------------------------------------------------------
		public static AutoEffect CreateEffect_HeroSkillCast(Hero.SkillType skillType, Transform t)
		{
			// This is the only call that passes silent as true to ResourceHelper.Load, and the
			// path adds "Cast" after the skill name.
			return Create<AutoEffect>("Effects/HeroSkill_" + skillType + "Cast", t, true);
		}
		
		// ----------------------------------------------------------------
		public static GameObject CreateEffect_Freeze(Transform t)
		{
			return Create<GameObject>("Effects/FreezeEffect", t);
		}
		
		// ----------------------------------------------------------------
		public static Gameplay CreateGameplay()
		{
			return Create<Gameplay>("Core/Game");
		}
		
		// ----------------------------------------------------------------
		public static rpg.ui.HUD CreateHUD()
		{
			return Create<rpg.ui.HUD>("UI/HUD");
		}
		
		// ----------------------------------------------------------------
		public static rpg.ui.Map CreateMap()
		{
			return Create<rpg.ui.Map>("UI/Map");
		}
		
		// ----------------------------------------------------------------
		public static Canvas CreateWorldCanvas()
		{
			return ObjectCreator.Create<Canvas>("UI/WorldCanvas");
		}
		
		// ----------------------------------------------------------------
		public static rpg.ui.Loading CreateLoading(string type)
		{
			// The type is appended with no separator, so "Dungeon" would load "UI/LoadingDungeon".
			return Create<rpg.ui.Loading>("UI/Loading" + type);
		}
		
		// ----------------------------------------------------------------
		public static Sprite CreateLocationImage(string type)
		{
			// The type is lowercased before it is appended. The loaded sprite is itself
			// instantiated, so each call returns a new Sprite object.
			return Create<Sprite>("UI/Textures/Loadings/loading_" + type.ToLower());
		}
		
		// ----------------------------------------------------------------
		public static GameTouchProvider CreateGameTouchProvider()
		{
			return Create<GameTouchProvider>("UI/GameTouchProvider");
		}
		
		// ----------------------------------------------------------------
		public static UISlot CreateSlot()
		{
			return Create<UISlot>("UI/Slot");
		}

		// ----------------------------------------------------------------
		public static UISkillSlot CreateSkillSlot()
		{
			return Create<UISkillSlot>("UI/SkillSlot");
		}
		
		// ----------------------------------------------------------------
		public static UISkillUpgradeSlot CreateSkillUpgradeSlot()
		{
			return Create<UISkillUpgradeSlot>("UI/SkillUpgradeSlot");
		}

		// ----------------------------------------------------------------
		public static ControlSlot CreateControlSlot()
		{
			return Create<ControlSlot>("UI/ControlSlot");
		}

		// ----------------------------------------------------------------
		public static UIItemPrice CreateItemPrice()
		{
			return Create<UIItemPrice>("UI/ItemPrice");
		}
		
		// ----------------------------------------------------------------
		public static UIItem CreateSlotItem()
		{
			return Create<UIItem>("UI/SlotItem");
		}
		
		// ----------------------------------------------------------------
		public static ShopSlot CreateShopSlot()
		{
			return Create<ShopSlot>("UI/ShopSlot");
		}
		
		// ----------------------------------------------------------------
		public static Image CreateHUDSpriteResource()
		{
			return Create<Image>("UI/HUDSpriteResource");
		}

		// ----------------------------------------------------------------
		public static ActionSign CreateActionSign()
		{
			return Create<ActionSign>("UI/Location/ActionSign");
		}
		
		// ----------------------------------------------------------------
		public static ActionSign CreateTalkSign()
		{
			return Create<ActionSign>("UI/Location/TalkSign");
		}

		// ----------------------------------------------------------------
		public static ActionSign CreateHealSign()
		{
			return Create<ActionSign>("UI/Location/HealSign");
		}
		
		// ----------------------------------------------------------------
		public static RectTransform CreateNewQuestSign()
		{
			return Create<RectTransform>("UI/Location/NewQuestSign");
		}

		// ----------------------------------------------------------------
		public static DebugTooltip CreateDebugTooltip()
		{
			return Create<DebugTooltip>("UI/DebugTooltip");
		}
		
		// ----------------------------------------------------------------
		private static T Create<T>(string path, Transform t = null, bool silent = false) where T : UnityEngine.Object
		{
			// T must be a UnityEngine.Object, so components, GameObjects and plain assets such as
			// Sprite all work.
			T template = ResourceHelper.Load<T>(path, silent);
			if(template == null)
			{
				return null;
			}
			
			// A null or destroyed transform tests false here and falls back to the overload that
			// takes no position.
			if(t)
			{
				return Object.Instantiate<T>(template, t.position, t.rotation);
			}
			else
			{
				// The copy keeps the template's stored position and rotation.
				return Object.Instantiate<T>(template);
			}
		}
	}
}
