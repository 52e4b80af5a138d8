/*
 * Checks three rules that apply across all class items: a body holds one class at a time, class
 * items never come out of chest or shop rolls, and a body's name carries its class title. GiveItem
 * runs the module's handling. Writing the inventory's private items dictionary bypasses that
 * handling, which lets the title test hold several classes at once.
 */
using System.Collections.Generic;
using R2API.Utils;
using RoR2;
using UnityEngine;
using Xunit;
using Mod = CRClassModule.ChampionsRingClassModule;

namespace Tests
{
	// One class at a time, no class items from chests or shops, class titles.
	public class ClassRuleTests
	{
		[Fact]
		public void GainingAClassStripsEveryClassItemAndOtherItemsStripNone()
		{
			Inventory inventory = Game.Stage().inventory;
			inventory.GiveItem(Mod.daggerIndex, 3);
			inventory.GiveItem(ItemIndex.LunarTrinket, 1);
			inventory.GiveItem((ItemIndex)29, 2);
			Assert.Equal(3, inventory.GetItemCount(Mod.daggerIndex));

			// Gaining a class strips all three daggers but leaves LunarTrinket and item 29
			// untouched.
			inventory.GiveItem(Mod.bandIndex, 1);
			Assert.Equal(0, inventory.GetItemCount(Mod.daggerIndex));
			Assert.Equal(1, inventory.GetItemCount(Mod.bandIndex));
			Assert.Equal(1, inventory.GetItemCount(ItemIndex.LunarTrinket));
			Assert.Equal(2, inventory.GetItemCount((ItemIndex)29));

			// A second copy of the same class is removed too, so the count stays at 1.
			inventory.GiveItem(Mod.bandIndex, 1);
			Assert.Equal(1, inventory.GetItemCount(Mod.bandIndex));
		}

		[Fact]
		public void ChestRerollsUntilItLandsOffTheClassItems()
		{
			Game.Stage();
			ChestBehavior chest = new GameObject("Chest").AddComponent<ChestBehavior>();
			// The only non-class candidate is item 5. Twenty rolls that all land on it show that
			// class results are rolled again rather than kept.
			chest.candidates = new List<PickupIndex> { new PickupIndex(Mod.defenseIndex), new PickupIndex(Mod.buttonIndex), new PickupIndex((ItemIndex)5) };
			for (int i = 0; i < 20; i++)
			{
				chest.RollItem();
				Assert.Equal((ItemIndex)5, chest.GetFieldValue<PickupIndex>("dropPickup").itemIndex);
			}
		}

		[Fact]
		public void ShopGeneratesANewPickupInPlaceOfAClassItem()
		{
			Game.Stage();
			ShopTerminalBehavior shop = new GameObject("Terminal").AddComponent<ShopTerminalBehavior>();
			shop.candidates = new List<PickupIndex> { new PickupIndex(Mod.heraticIndex), new PickupIndex((ItemIndex)7) };
			// A class pickup on the terminal is replaced by item 7, and the Heretic candidate is
			// never chosen. The non-class LunarSun is kept as given.
			shop.SetPickupIndex(new PickupIndex(Mod.catalystIndex));
			Assert.Equal((ItemIndex)7, shop.pickupIndex.itemIndex);
			shop.SetPickupIndex(new PickupIndex(ItemIndex.LunarSun));
			Assert.Equal(ItemIndex.LunarSun, shop.pickupIndex.itemIndex);
		}

		[Fact]
		public void TitlesFollowTheFirstClassFoundAndTheInquisitorBuff()
		{
			CharacterBody player = Game.Stage();
			Assert.Equal("Commando", Util.GetBestBodyName(player.gameObject));
			player.inventory.GiveItem(Mod.buttonIndex, 1);
			Assert.Equal("Commando, the Pusher of Buttons", Util.GetBestBodyName(player.gameObject));

			// Each further class item held (as an inventory copied from elsewhere can hold them) comes earlier in
			// the order, so its title takes over.
			Dictionary<ItemIndex, int> items = player.inventory.GetFieldValue<Dictionary<ItemIndex, int>>("items");
			foreach ((ItemIndex item, string title) in new[] { (Mod.daggerIndex, "Warped"), (Mod.catalystIndex, "Shattered"), (Mod.bandIndex, "Primordial"), (Mod.defenseIndex, "Delicate"), (Mod.senselessIndex, "Senseless"), (Mod.heraticIndex, "Heretic") })
			{
				items[item] = 1;
				Assert.Equal(title + " Commando", Util.GetBestBodyName(player.gameObject));
			}

			// The Inquisitor buff adds an "Inquisitor" prefix in front of the class title.
			player.AddBuff(Mod.inquisitorBuffIndex);
			Assert.Equal("Inquisitor Heretic Commando", Util.GetBestBodyName(player.gameObject));
		}
	}
}
