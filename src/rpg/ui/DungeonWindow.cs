/*
 * Shows the enter control outside dungeon levels and the exit control inside them, chosen once on
 * Awake, before the base window initializes.
 */
using rpg.game;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class DungeonWindow : Window
    {
        [SerializeField] private GameObject _Enter;
        [SerializeField] private GameObject _Exit;


        protected override void Awake()
        {
            var isDungeon = Game.IsDungeonLevel(App.game.currentLocationID);
            _Enter.SetActive(!isDungeon);
            _Exit.SetActive(isDungeon);

            base.Awake();
        }
    }
}
