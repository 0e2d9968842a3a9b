/*
 * Lists one slot per loadable save, then a new-hero slot, and reports the choice through
 * onHeroSelected. It passes the save index, or -1 for a new hero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using rpg.gameitem;

namespace rpg.ui
{
	public class SelectHeroWindow : Window
	{
		[SerializeField]
		private RectTransform _HeroList;

		public Action<int> onHeroSelected;


		public void Init(GameSlot slotPrefab)
		{
			var i = 0;
			// Scanning stops at the first index without a save. Saves that fail to load are
			// skipped but still advance the index.
			while(App.HasSave(i))
			{
				int saveIndex;
				var hero = App.LoadHeroFromSave(i);
				if(!hero)
				{
					i++;
					continue;
				}
				var heroLevel = string.Format("{0}{1}", Localization.GetUIText("Lv."), hero.level);
				var slot = UnityEngine.Object.Instantiate(slotPrefab, _HeroList);
				// Declared inside the loop, so each callback captures its own index.
				saveIndex = i;
				slot.Init(heroLevel, () => 
				{
					if(onHeroSelected != null)
					{
						onHeroSelected(saveIndex);
					}
				});
				i++;
			}
			var newGameSlot = UnityEngine.Object.Instantiate(slotPrefab, _HeroList);
			newGameSlot.Init(Localization.GetUIText("new_hero"), () => 
			{
				if(onHeroSelected != null)
				{
					onHeroSelected(-1);
				}
			});

			MainMenu.BuildNavigationForGameSlots(_HeroList, null, false);
		}


		protected override void OnOpenWindow()
		{
			if(_HeroList.childCount > 0)
			{
				NavigationBuilder.Select(_HeroList.GetChild(0));
			}
		}
	}
}
