/*
 * Covers Heretic's Emblem summoning an enemy Lunar Wisp Inquisitor, the rewards for killing one,
 * and the class picker cubes placed in the bazaar by a Newt spawn or a chat command. Helpers kill
 * bodies with oversized hits credited to a killer, and they find the summoned wisp by its master's
 * name. Time is advanced with Loop.Step, and the durations tested here work out at 60 frames per
 * second.
 */
using System.Linq;
using CRClassModule;
using EntityStates.NewtMonster;
using R2API.Utils;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Mod = CRClassModule.ChampionsRingClassModule;

namespace Tests
{
	// Heretic's Emblem and the Inquisitor, the class picker cubes.
	public class EmblemTests
	{
		/// <summary>
		/// The attacker is set so the kill is credited to the killer, and the damage is far beyond
		/// any body's health.
		/// </summary>
		static void Kill(CharacterBody killer, CharacterBody victim) => victim.healthComponent.TakeDamage(new DamageInfo { attacker = killer.gameObject, damage = 100000f });

		static CharacterBody KillMonster(CharacterBody killer)
		{
			CharacterBody monster = GameHost.SpawnBody("Lemurian", TeamIndex.Monster, new Vector3(3f, 0f, 0f));
			Kill(killer, monster);
			return monster;
		}

		/// <summary>
		/// Reads raw index 0 of the overlay array without checking activeOverlayCount.
		/// </summary>
		static Material FirstOverlay(CharacterBody body) => body.GetComponentInChildren<CharacterModel>().GetFieldValue<Material[]>("currentOverlays")[0];

		/// <summary>
		/// Returns null when no wisp exists, and throws if there is more than one.
		/// </summary>
		static CharacterMaster Wisp() => Object.FindObjectsOfType<CharacterMaster>().SingleOrDefault(m => m.name == "LunarWispMaster");

		[Fact]
		public void EmblemSummonsAnInquisitorAfterTheTimerAndAMultikill()
		{
			CharacterBody player = Game.Stage();
			player.inventory.GiveItem(Mod.heraticIndex, 1);
			KillMonster(player);
			KillMonster(player);
			Loop.Step();
			Assert.Null(Wisp());

			// The timer has passed, but the multikill has run out.
			Loop.Step((int)Mod.spawnTimer.Value);
			Assert.Null(Wisp());
			// A single kill after the timer is not enough.
			KillMonster(player);
			Loop.Step();
			Assert.Null(Wisp());

			// A second kill close behind it counts as a multikill, and the wisp appears on the
			// next frame.
			KillMonster(player);
			Loop.Step();
			CharacterBody inquisitor = Wisp().GetBody();
			Assert.Equal(TeamIndex.Monster, inquisitor.teamComponent.teamIndex);
			Assert.Equal(Mod.inquisitorEquipIndex, inquisitor.inventory.currentEquipmentIndex);
			Assert.True(inquisitor.HasBuff(Mod.inquisitorBuffIndex));
			// The wisp's base damage of 12 is multiplied by inquisitorPower.
			Assert.Equal(12f * Mod.inquisitorPower.Value, inquisitor.damage);
			Assert.Equal("Inquisitor LunarWisp", Util.GetBestBodyName(inquisitor.gameObject));

			// The shaders are set one frame after spawning, on both the Inquisitor and the emblem
			// holder.
			Loop.Step();
			Assert.Equal("InquisitorEliteShader", FirstOverlay(inquisitor).name);
			Assert.Equal("HeraticShader", FirstOverlay(player).name);
		}

		[Fact]
		public void KillingAnInquisitorRewardsTheKiller()
		{
			CharacterBody player = Game.Stage();
			CharacterBody other = GameHost.AddPlayer("Huntress");
			player.inventory.GiveItem(Mod.heraticIndex, 1);
			// Two of item 69 and three of item 70 go on the emblem holder only. The Huntress holds
			// neither item nor an emblem.
			player.inventory.GiveItem((ItemIndex)69, 2);
			player.inventory.GiveItem((ItemIndex)70, 3);
			// Giving a wisp the Inquisitor equipment is enough to make it count as an Inquisitor,
			// and each player kills one.
			foreach (CharacterBody killer in new[] { player, other })
			{
				CharacterBody inquisitor = GameHost.SpawnBody("LunarWisp", TeamIndex.Monster, Vector3.zero);
				inquisitor.inventory.SetEquipmentIndex(Mod.inquisitorEquipIndex);
				Kill(killer, inquisitor);
			}
			// The Huntress gets none of the buffs.
			Assert.False(other.HasBuff(Mod.rewardBuffIndex) || other.HasBuff(Mod.inquisitorBuffIndex) || other.HasBuff((BuffIndex)29));

			Loop.Step();
			Assert.Equal(1, player.GetBuffCount(Mod.rewardBuffIndex));
			// The holder has one reward stack, from its own kill, and the Inquisitor buff, so
			// damage is 12 × inquisitorPower + rewardPower.
			Assert.Equal(12f * Mod.inquisitorPower.Value + Mod.rewardPower.Value, player.damage);

			// Item 70 gives buff 29 for 3 x 4 s; item 69 the Inquisitor buff for 3 + 2 x 5 s.
			Loop.Step(12 * 60);
			// After 720 frames (12 s) buff 29, lasting 12 s, is gone, while the Inquisitor buff,
			// lasting 13 s, remains.
			Assert.False(player.HasBuff((BuffIndex)29));
			Assert.True(player.HasBuff(Mod.inquisitorBuffIndex));
			Loop.Step(60);
			Assert.False(player.HasBuff(Mod.inquisitorBuffIndex));
			// One more second ends the Inquisitor buff, and the stacking reward alone stays on
			// damage.
			Assert.Equal(12f + Mod.rewardPower.Value, player.damage);
		}

		[Fact]
		public void NewtSpawnPlacesTwoCubesOfferingTheClasses()
		{
			Game.Stage("bazaar", "MAP_BAZAAR_TITLE");
			EntityStateMachine newt = GameHost.SpawnBody("Newt", TeamIndex.Monster, Vector3.zero).GetComponent<EntityStateMachine>();
			// Entering the Newt's spawn state is what places the cubes in the bazaar.
			newt.SetNextState(new SpawnState());
			Loop.Step();
			PickupPickerController[] cubes = Object.FindObjectsOfType<PickupPickerController>();
			Assert.Equal(2, cubes.Length);
			Assert.Equal(new Vector3(-90.5f, -21.2f, -53.3f), cubes[0].transform.position);
			Assert.All(cubes, cube =>
			{
				// Each cube offers the class items in Mod.classes order, all available, carries
				// pickup index 98, and is spawned on the network server.
				Assert.Equal(Mod.classes, cube.options.Select(o => o.pickupIndex.itemIndex));
				Assert.All(cube.options, o => Assert.True(o.available));
				Assert.Equal((ItemIndex)98, cube.GetComponent<PickupIndexNetworker>().NetworkpickupIndex.itemIndex);
				Assert.Contains(cube.gameObject, NetworkServer.spawned);
			});
		}

		[Fact]
		public void OtherCubesKeepTheirOwnOptionsAndTheClassListIsUsedOnce()
		{
			Game.Stage();
			PickupPickerController cube = Object.Instantiate(Resources.Load<GameObject>("Prefabs/NetworkedObjects/CommandCube"), Vector3.zero, Quaternion.identity).GetComponent<PickupPickerController>();
			// A normal item keeps the stock behaviour: options of the same tier, Tier1 here.
			cube.SetOptionsFromPickupForCommandArtifact(new PickupIndex((ItemIndex)5));
			Assert.Contains((ItemIndex)5, cube.options.Select(o => o.pickupIndex.itemIndex));
			Assert.All(cube.options, o => Assert.Equal(ItemTier.Tier1, ItemCatalog.GetItemDef(o.pickupIndex.itemIndex).tier));

			// Item 98, the index the class cubes carry, switches the cube to the class list.
			cube.SetOptionsFromPickupForCommandArtifact(new PickupIndex((ItemIndex)98));
			Assert.Equal(Mod.classes, cube.options.Select(o => o.pickupIndex.itemIndex));
			PickupPickerController.Option[] own = { new PickupPickerController.Option { available = true, pickupIndex = new PickupIndex((ItemIndex)3) } };
			// A later explicit SetOptionsServer keeps the exact array passed, so the class list
			// does not override it again.
			cube.SetOptionsServer(own);
			Assert.Same(own, cube.options);
		}

		[Fact]
		public void CrClassInTheBazaarPlacesACubeAtThePlayer()
		{
			CharacterBody player = Game.Stage("bazaar", "MAP_BAZAAR_TITLE");
			player.transform.position = new Vector3(3f, 4f, 5f);
			GameObject user = Object.FindObjectsOfType<NetworkUser>().Single().gameObject;
			// Ordinary chat places nothing and is logged as usual.
			Chat.SendBroadcastChat(new Chat.UserChatMessage { sender = user, text = "hello" });
			Assert.Empty(Object.FindObjectsOfType<PickupPickerController>());
			Assert.Equal("Commando: hello", Chat.log.Last());

			// The command still matches with spaces and mixed case. The cube is placed at the
			// speaker's core position.
			Chat.SendBroadcastChat(new Chat.UserChatMessage { sender = user, text = " CR_Class " });
			PickupPickerController cube = Assert.Single(Object.FindObjectsOfType<PickupPickerController>());
			Assert.Equal(player.corePosition, cube.transform.position);
			Assert.Equal(Mod.classes, cube.options.Select(o => o.pickupIndex.itemIndex));
		}

		[Fact]
		public void CrClassOutsideTheBazaarApologisesAndPlacesNothing()
		{
			Game.Stage();
			GameObject user = Object.FindObjectsOfType<NetworkUser>().Single().gameObject;
			Chat.SendBroadcastChat(new Chat.UserChatMessage { sender = user, text = "cr_class" });
			Assert.Empty(Object.FindObjectsOfType<PickupPickerController>());
			// The apology is logged before the echoed chat line.
			Assert.Equal(new[] { "Sorry, you can only do that in the Bazaar!", "Commando: cr_class" }, Chat.log.Skip(Chat.log.Count - 2));
		}
	}
}
