/*
 * Registers the mod's lunar class items. Each ItemInit method loads a display prefab, keeps it in
 * a field of the partial class and hands it, with an item name, an asset folder, a title and two
 * texts, to AddClassItem. AddClassItem builds the item's tokens and asset paths from those
 * arguments. It registers the def through ItemAPI with one display rule, appends the new index to
 * the shared classes list and adds the three language tokens; the init then stores that index in
 * its own field. The order of the init calls sets the order of classes.
 */
using R2API;
using R2API.AssetPlus;
using RoR2;
using UnityEngine;

namespace CRClassModule
{
	public partial class ChampionsRingClassModule
	{
		//
		//  ITEMS
		//

		/// <summary>
		/// Initialization for the senseless shield item
		/// </summary>
		public void ItemInitShield()
		{
			// The part of the path before the colon names an R2API asset bundle provider. The load
			// finds the prefab only after a provider with that prefix has been added; otherwise it
			// yields null and the item gets a null follower prefab.
			itemDisplayShield = Resources.Load<GameObject>("@ChampionsRingClassModule:Assets/Import/Shield/ShieldModel.prefab");
			senselessIndex = AddClassItem("SenselessShield", "Shield", itemDisplayShield, "Senseless Shield", "Every hit deals 1 damage, but your health is tiny.", "Your health pool shrinks to a few points, healing items count for little. Every hit deals exactly 1 damage and every heal restores half a point.");
		}

		/// <summary>
		/// Initialization for the delicate defense item
		/// </summary>
		public void ItemInitDefense()
		{
			itemDisplayDefense = Resources.Load<GameObject>("@ChampionsRingClassModule:Assets/Import/Defense/DefenseModel.prefab");
			// The host finds an item by stripping spaces and apostrophes from its argument and
			// comparing the result with this name case-insensitively, so "delicate defense"
			// matches DelicateDefense.
			defenseIndex = AddClassItem("DelicateDefense", "Defense", itemDisplayDefense, "Delicate Defense", "Heal and protect nearby allies, at the cost of your armor.", "Your armor is set to a fixed low value. A ward around you heals every nearby ally and grants them a buff.");
		}

		/// <summary>
		/// Initialization for the distorted dagger item
		/// </summary>
		public void ItemInitDagger()
		{
			itemDisplayDagger = Resources.Load<GameObject>("@ChampionsRingClassModule:Assets/Import/Dagger/DaggerModel.prefab");
			daggerIndex = AddClassItem("DistortedDagger", "Dagger", itemDisplayDagger, "Distorted Dagger", "Sometimes dodge a hit. Sometimes a hit shatters you.", "Chance to block incoming damage. A hit that is not blocked has a small chance to shatter you.");
		}

		/// <summary>
		/// Initialization for the forgotten band item
		/// </summary>
		public void ItemInitBand()
		{
			bandPickupDisplay = Resources.Load<GameObject>("@ChampionsRingClassModule:Assets/Import/Band/BandModel.prefab");
			bandDisplay = Resources.Load<Material>("@ChampionsRingClassModule:Assets/Import/Band/BandIridescent.mat");
			itemDisplayBand = Resources.Load<GameObject>("@ChampionsRingClassModule:Assets/Import/Band/BandDisplay.prefab");
			// The ring display shows its available part while the band is charged.
			itemDisplayBand.AddComponent<ForgottenRingController>().elementalRingAvailableObject = itemDisplayBand.transform.Find("Available").gameObject;
			bandIndex = AddClassItem("ForgottenBand", "Band", itemDisplayBand, "Forgotten Band", "Powerful hits call down lightning, at the cost of your health.", "A hit dealing at least 400% damage calls down a lightning strike and consumes part of your current health. Recharges over 10 seconds, faster as you keep hitting.");
		}

		/// <summary>
		/// Initialization for the aimless automation item
		/// </summary>
		public void ItemInitMachine()
		{
			itemDisplayMachine = Resources.Load<GameObject>("@ChampionsRingClassModule:Assets/Import/Machine/MachineModel.prefab");
			buttonIndex = AddClassItem("AimlessAutomation", "Machine", itemDisplayMachine, "Aimless Automation", "Your special becomes Push the Lever.", "Replaces your special skill, and optionally your utility skill, with Push the Lever: launch fireworks and summon a squid turret.");
		}

		/// <summary>
		/// Initialization for the heratic's emblem item
		/// </summary>
		public void ItemInitHeratic()
		{
			itemDisplayEmblem = Resources.Load<GameObject>("@ChampionsRingClassModule:Assets/Import/Emblem/EmblemModel.prefab");
			heraticIndex = AddClassItem("HereticsEmblem", "Emblem", itemDisplayEmblem, "Heretic's Emblem", "Multikills summon Inquisitors. Slaying them grants a bounty.", "While you keep up multikills, Inquisitors come to hunt you. Killing an Inquisitor grants Heretic's Bounty, increasing your damage for a while.");
		}

		/// <summary>
		/// Initialization for the catalyst of the crushed item
		/// </summary>
		public void ItemInitCatalyst()
		{
			itemDisplayCatalyst = Resources.Load<GameObject>("@ChampionsRingClassModule:Assets/Import/Catalyst/CatalystModel.prefab");
			catalystIndex = AddClassItem("CatalystOfTheCrushed", "Catalyst", itemDisplayCatalyst, "Catalyst of the Crushed", "Equipment recharges faster, but marks you for death.", "Reduces equipment cooldowns. Every equipment use marks you for death for a while.");
		}

		/// <summary>
		/// Registers a class item as a lunar item with its display and tokens, and adds it to the class list.
		/// </summary>
		private ItemIndex AddClassItem(string name, string folder, GameObject display, string title, string pickup, string description)
		{
			// ToUpperInvariant gives the same stem under every culture: "CatalystOfTheCrushed"
			// gives ITEM_CATALYSTOFTHECRUSHED, and the three keys add _NAME, _PICKUP and _DESC to
			// it.
			string token = "ITEM_" + name.ToUpperInvariant();
			ItemDef itemDef = new ItemDef
			{
				name = name,
				tier = ItemTier.Lunar,
				pickupModelPath = "@ChampionsRingClassModule:Assets/Import/" + folder + "/" + folder + "Model.prefab",
				pickupIconPath = "@ChampionsRingClassModule:Assets/Import/" + folder + "/" + folder + "Icon.png",
				nameToken = token + "_NAME",
				pickupToken = token + "_PICKUP",
				descriptionToken = token + "_DESC"
			};

			// Every body gets this same rule: the display follows the body's child named Chest,
			// with no offset and at unit scale.
			ItemDisplayRule[] displayRules = new ItemDisplayRule[]
			{
				new ItemDisplayRule
				{
					followerPrefab = display,
					childName = "Chest",
					localPos = new Vector3(0f, 0f, 0f),
					localScale = new Vector3(1f, 1f, 1f)
				}
			};

			ItemIndex index = ItemAPI.Add(new CustomItem(itemDef, displayRules));
			// Nothing checks for repeats, so running an init twice registers a second item with
			// the same name and lists both indices.
			classes.Add(index);

			Debug.Log("ChampionsRingClassModule - Added " + title + " at index: " + index.ToString());

			// The def stores only the token keys, so adding the texts after registration still
			// gives the item its title, pickup line and description.
			Languages.AddToken(token + "_NAME", title);
			Languages.AddToken(token + "_PICKUP", pickup);
			Languages.AddToken(token + "_DESC", description);
			return index;
		}
	}
}
