/*
 * Tests Forgotten Band, the Push the Lever skill that Aimless Automation gives, and Catalyst of
 * the Crushed. Hit calls OnHitEnemy directly, with no damage dealt. It can mark the hit with an
 * item colour or proc 12, and those hits do not count toward the band. Buff 61 acts as the band
 * being ready and buff 62 as its cooldown stacks. Some tests turn off NetworkServer.active to run
 * the client path.
 */
using System.Linq;
using CRClassModule;
using R2API.Utils;
using RoR2;
using RoR2.Orbs;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Mod = CRClassModule.ChampionsRingClassModule;

namespace Tests
{
	// Forgotten Band, Aimless Automation and Catalyst of the Crushed.
	public class SkillTests
	{
		static void Hit(CharacterBody attacker, CharacterBody victim, float damage, DamageColorIndex color = DamageColorIndex.Default, bool bandProc = false)
		{
			DamageInfo hit = new DamageInfo { attacker = attacker.gameObject, damage = damage, damageColorIndex = color };
			// Proc 12 is the same proc the band's own orb carries.
			if (bandProc) hit.procChainMask.AddProc((ProcType)12);
			GlobalEventManager.instance.OnHitEnemy(hit, victim.gameObject);
		}

		[Fact]
		public void ForgottenBandStrikesOnAHeavyHitAndCostsHealth()
		{
			CharacterBody player = Game.Stage();
			CharacterBody enemy = GameHost.SpawnBody("Lemurian", TeamIndex.Monster, new Vector3(10f, 0f, 0f));
			player.inventory.GiveItem(Mod.bandIndex, 1);
			// The first hit arms the band with buff 61.
			Hit(player, enemy, 12f);
			Assert.True(player.HasBuff((BuffIndex)61));

			// A hit of 47 stays below the trigger, and 48 reaches it.
			Hit(player, enemy, 47f);
			Assert.Empty(OrbManager.instance.orbs);
			Assert.True(player.HasBuff((BuffIndex)61));

			Hit(player, enemy, 48f);
			LightningStrikeOrb orb = Assert.IsType<LightningStrikeOrb>(Assert.Single(OrbManager.instance.orbs));
			// Orb damage is 12, the Commando's damage stat, times bandDamageMult, not the 48 of
			// the hit.
			Assert.Equal(12f * Mod.bandDamageMult.Value, orb.damageValue);
			Assert.Equal(Mod.bandProc.Value, orb.procCoefficient);
			Assert.Equal(DamageColorIndex.Item, orb.damageColorIndex);
			Assert.True(orb.procChainMask.HasProc((ProcType)12));
			Assert.Same(enemy.GetComponentInChildren<HurtBox>(), orb.target);
			Assert.Equal(TeamIndex.Player, orb.teamIndex);
			// The strike costs the holder 110 / bandSelfDamage health, consumes buff 61 and sets
			// 10 cooldown stacks.
			Assert.Equal(110f - 110f / Mod.bandSelfDamage.Value, player.healthComponent.health, 3);
			Assert.False(player.HasBuff((BuffIndex)61));
			Assert.Equal(10, player.GetBuffCount((BuffIndex)62));
		}

		[Fact]
		public void ForgottenBandRechargesOnlyWhenEveryCooldownStackIsGone()
		{
			CharacterBody player = Game.Stage();
			CharacterBody enemy = GameHost.SpawnBody("Lemurian", TeamIndex.Monster, new Vector3(10f, 0f, 0f));
			player.inventory.GiveItem(Mod.bandIndex, 1);
			Hit(player, enemy, 12f);
			Hit(player, enemy, 48f);

			// Hits that already carry proc 12 or the item colour do not consume stacks.
			Hit(player, enemy, 12f, bandProc: true);
			Hit(player, enemy, 12f, DamageColorIndex.Item);
			Assert.Equal(10, player.GetBuffCount((BuffIndex)62));

			// Each plain hit removes one stack: nine leave 1, and the tenth clears them and arms
			// the band again.
			for (int i = 0; i < 9; i++) Hit(player, enemy, 12f);
			Assert.Equal(1, player.GetBuffCount((BuffIndex)62));
			Assert.False(player.HasBuff((BuffIndex)61));
			Hit(player, enemy, 12f);
			Assert.True(player.HasBuff((BuffIndex)61));

			// Stacks also run out with time: the last lasts 10 s.
			Hit(player, enemy, 48f);
			// 599 frames keep the last stack, and 2 more, 601 in all, pass the 600-frame mark.
			Loop.Step(599);
			Assert.Equal(1, player.GetBuffCount((BuffIndex)62));
			Loop.Step(2);
			Assert.False(player.HasBuff((BuffIndex)62));
		}

		[Fact]
		public void RingDisplayShowsItsAvailablePartWhileTheBandIsReady()
		{
			CharacterBody player = Game.Stage();
			player.inventory.GiveItem(Mod.bandIndex, 1);
			// One frame lets the ring display attach to the model.
			Loop.Step();
			ForgottenRingController ring = player.GetComponentInChildren<ForgottenRingController>();
			GameObject available = ring.elementalRingAvailableObject;
			Assert.Same(ring.transform.Find("Available").gameObject, available);
			Assert.False(available.activeSelf);

			// The Available child follows buff 61 and turns off while a cooldown stack is present.
			player.AddBuff((BuffIndex)61);
			Loop.Step();
			Assert.True(available.activeSelf);
			player.RemoveBuff((BuffIndex)61);
			player.AddTimedBuff((BuffIndex)62, 1f);
			Loop.Step();
			Assert.False(available.activeSelf);
		}

		[Fact]
		public void PushTheLeverReplacesSkillsAndLaunchesFireworksAndASquidThatInheritsItems()
		{
			CharacterBody player = Game.Stage();
			SkillDef lever = Game.Plugin.GetFieldValue<SkillDef>("buttonDef");
			player.inventory.GiveItem((ItemIndex)29, 2);
			player.inventory.GiveItem(ItemIndex.UseAmbientLevel, 1);
			player.inventory.GiveItem(Mod.buttonIndex, 1);
			// The lever replaces both the special and the utility skill.
			Assert.Same(lever, player.skillLocator.special.skillDef);
			Assert.Same(lever, player.skillLocator.utility.skillDef);

			player.skillLocator.special.ExecuteIfReady();
			Loop.Step();
			FireworkLauncher fireworks = Assert.Single(Object.FindObjectsOfType<FireworkLauncher>());
			Assert.Same(player.gameObject, fireworks.owner);
			// 4 + machineFireworks × 4 rockets are launched, together with an "OmniRecycleEffect".
			Assert.Equal(4 + Mod.machineFireworks.Value * 4, fireworks.remaining);
			Assert.Equal("OmniRecycleEffect", EffectManager.effects.Last().name);

			CharacterMaster squid = Object.FindObjectsOfType<CharacterMaster>().Single(m => m.name == "SquidTurretMaster");
			Assert.Equal(TeamIndex.Player, squid.GetBody().teamComponent.teamIndex);
			// The squid lands between 5 and 25 units away, with a small float tolerance.
			float distance = (float)System.Math.Sqrt((squid.GetBody().corePosition - player.corePosition).sqrMagnitude);
			Assert.InRange(distance, 5f - 1e-3f, 25f + 1e-3f);
			// The squid gets 30 missiles and 10 × (machinePolyp − 1) LunarSun, and it copies item
			// 29 but not UseAmbientLevel.
			Assert.Equal(30, squid.inventory.GetItemCount(ItemIndex.MoreMissile));
			Assert.Equal(10 * (Mod.machinePolyp.Value - 1), squid.inventory.GetItemCount(ItemIndex.LunarSun));
			Assert.Equal(2, squid.inventory.GetItemCount((ItemIndex)29));
			Assert.Equal(0, squid.inventory.GetItemCount(ItemIndex.UseAmbientLevel));

			// Removing the item restores the original skill tokens.
			player.inventory.RemoveItem(Mod.buttonIndex, 1);
			Assert.Equal("SPECIAL", player.skillLocator.special.skillDef.skillNameToken);
			Assert.Equal("UTILITY", player.skillLocator.utility.skillDef.skillNameToken);
		}

		[Fact]
		public void PushTheLeverOnAClientIsDoneByTheServer()
		{
			CharacterBody player = Game.Stage();
			player.inventory.GiveItem((ItemIndex)29, 2);
			player.inventory.GiveItem(Mod.buttonIndex, 1);
			NetworkServer.active = false;
			// The option is off only while the client presses the lever.
			Game.With(Mod.itemInheritence, false, () =>
			{
				player.skillLocator.special.ExecuteIfReady();
				Loop.Step();
			});
			Assert.False(NetworkServer.active);

			// The state as replicated to the server and to another client launches and asks for nothing more.
			player.hasEffectiveAuthority = false;
			foreach (bool server in new[] { true, false })
			{
				NetworkServer.active = server;
				player.skillLocator.special.ExecuteIfReady();
				Loop.Step();
			}
			// Across all three passes there is one launcher and one squid. The squid has no item
			// 29, since inheritance was off when the client asked, even though the later passes
			// run with it back on.
			Assert.Single(Object.FindObjectsOfType<FireworkLauncher>());
			CharacterMaster squid = Object.FindObjectsOfType<CharacterMaster>().Single(m => m.name == "SquidTurretMaster");
			Assert.Equal(30, squid.inventory.GetItemCount(ItemIndex.MoreMissile));
			Assert.Equal(0, squid.inventory.GetItemCount((ItemIndex)29));
		}

		[Fact]
		public void UtilityIsLeftAloneWhenItsOptionIsOff()
		{
			CharacterBody player = Game.Stage();
			// changeUtility is off only during GiveItem, so only the special skill is swapped.
			Game.With(Mod.changeUtility, false, () => player.inventory.GiveItem(Mod.buttonIndex, 1));
			Assert.Same(Game.Plugin.GetFieldValue<SkillDef>("buttonDef"), player.skillLocator.special.skillDef);
			Assert.Equal("UTILITY", player.skillLocator.utility.skillDef.skillNameToken);
		}

		[Fact]
		public void CatalystScalesEquipmentCooldownAndMarksTheUser()
		{
			CharacterBody player = Game.Stage();
			CharacterBody other = GameHost.AddPlayer("Huntress");
			player.inventory.GiveItem(Mod.catalystIndex, 1);
			foreach (CharacterBody body in new[] { player, other })
			{
				body.inventory.SetEquipmentIndex(Mod.inquisitorEquipIndex);
				Assert.True(body.GetComponent<EquipmentSlot>().ExecuteIfReady());
			}
			// Only the Catalyst holder gets a cooldown of 10 × catalystMult and buff 52. The other
			// player keeps the plain 10.
			Assert.Equal(10f * Mod.catalystMult.Value, player.GetComponent<EquipmentSlot>().cooldownTimer, 4);
			Assert.True(player.HasBuff((BuffIndex)52));
			Assert.Equal(10f, other.GetComponent<EquipmentSlot>().cooldownTimer);
			Assert.False(other.HasBuff((BuffIndex)52));

			// Buff 52 ends after catalystDebuff seconds at 60 frames each, plus one frame.
			Loop.Step((int)(Mod.catalystDebuff.Value * 60f) + 1);
			Assert.False(player.HasBuff((BuffIndex)52));
		}
	}
}
