using UnityEngine;
using rpg.game;
using rpg.gameobject;
using rpg.ui;
using rpg.questsystem;
using pellavel.unity;

namespace rpg
{
    public static class GameHelpers
    {
        public static SceneTarget GetSceneTarget(this Collider c)
        {
            // Searches the collider's object and its parents, and returns null when no
            // GameItemObject is found.
            var gio = c.GetComponentInParent<GameItemObject>();
            return gio ? gio.sceneTarget : null;
        }

        public static RectTransform LoadUIIcon(string path, RectTransform parent)
        {
            if (string.IsNullOrEmpty(path) || !parent) return null;
            var rt = ResourceHelper.Create<RectTransform>(path);

            if (!rt) return null;
            // The prefab's own position is read before reparenting and reapplied as the anchored
            // position, so its authored offset is kept under the new parent.
            var pos = rt.position;
            rt.SetParent(parent);

            // SetParent keeps world scale by default, so the scale is reset to one.
            rt.localScale = Vector3.one;
            rt.anchoredPosition3D = pos;
            return rt;
        }

        public static string GetHeroName(string heroID)
        {
            // Outside coop the heroID is ignored and the single localized hero name is returned.
            return App.isCoop ? App.coop.GetPlayerName(heroID) : Localization.heroName;
        }

        public static string GetHeroDialogIconPath(string heroID)
        {
            // Outside coop index 0 is used, giving hero1. In coop the icon number is coopID plus
            // one, so coopID 2 gives hero3.
            var cid = 0;

            if (App.isCoop)
            {
                var player = App.coop.GetPlayer(heroID);
                // An unknown player yields the text "no such player" in place of an icon path.
                if (player == null) return "no such player";
                cid = player.coopID;
            }

            return string.Format(HERO_DIALOG_ICON_PATH_FORMAT, cid + 1);
        }

        public static Sprite LoadHeroFullIcon(int coopIndex)
        {
            // coopIndex is zero-based, so 0 loads ui_dialog_hero1_full.
            return ResourceHelper.Create<Sprite>(string.Format(HERO_FULL_ICON_PATH_FORMAT, coopIndex + 1));
        }

        public static string GetLocationImage(string locationID)
        {
            // Camp is checked first. Any ID that is not camp, dungeon or road maps to Forest.
            if (locationID == "level_camp") return "Camp";
            if (Game.IsDungeonLevel(locationID)) return "Dungeon";
            if (Game.IsRoadLevel(locationID)) return "Road";
            return "Forest";
        }

        public static void GetSecrets(out int secretCount, out int secretsFound)
        {
            secretCount = 0;
            secretsFound = 0;

            // Both counts stay 0 on a non-master client and when no location is active.
            if (!App.isMaster || App.game == null || !App.game.onLocation) return;

            int sc = 0, sf = 0;

            App.game.questSystem.ForeachNode<SecretFoundNode>((SecretFoundNode sfn) =>
            {
                ++sc;
                if (sfn.found) ++sf;
            });

            secretCount = sc;
            secretsFound = sf;
        }

        ///////////////////////////////////////////////////////////////////////

        const string HERO_DIALOG_ICON_PATH_FORMAT = "UI/Icons/hero{0}";
        const string HERO_FULL_ICON_PATH_FORMAT = "UI/Icons/ui_dialog_hero{0}_full";
    }
}
