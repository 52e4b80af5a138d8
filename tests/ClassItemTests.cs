/*
 * Runs three class items and the ComponentTracker registry against a fresh stage per test, each
 * starting from the Commando that Game.Stage returns. Stat values are asserted straight after
 * GiveItem, which recalculates on its own. AddBuff is followed by an explicit RecalculateStats.
 * Overlays, ward movement and ward healing are checked only after Loop.Step advances frames.
 * Destroyed objects are likewise checked only after a step, and Unity's bool conversion reports
 * them as false.
 */
using System.Linq;
using CRClassModule;
using R2API.Utils;
using RoR2;
using UnityEngine;
using Xunit;
using Mod = CRClassModule.ChampionsRingClassModule;

namespace Tests
{
	// Senseless Shield, Delicate Defense, Distorted Dagger and the ComponentTracker.
	public class ClassItemTests
	{
		/// <summary>
		/// Reads the model's private overlay array through R2API's reflection helper and keeps only
		/// the first activeOverlayCount entries, so the comparison sees exactly the active overlays
		/// and ignores anything further in the array.
		/// </summary>
		static Material[] Overlays(CharacterBody body)
		{
			CharacterModel model = body.GetComponentInChildren<CharacterModel>();
			return model.GetFieldValue<Material[]>("currentOverlays").Take(model.GetFieldValue<int>("activeOverlayCount")).ToArray();
		}

		[Fact]
		public void SenselessShieldShrinksThePoolAndFlattensDamageAndHealing()
		{
			CharacterBody player = Game.Stage();
			HealthComponent health = player.healthComponent;
			// With Senseless Shield alone the pool is 2 health, 0 shield and 0.1 regen, and
			// current health starts full at 2.
			player.inventory.GiveItem(Mod.senselessIndex, 1);
			Assert.Equal(2f, player.maxHealth);
			Assert.Equal(0f, player.maxShield);
			Assert.Equal(2f, player.maxBarrier);
			Assert.Equal(0.1f, player.regen);
			Assert.Equal(2f, health.health);
			// Buff 47 is absent while health is above 1.
			Assert.False(player.HasBuff((BuffIndex)47));

			// A 500 damage hit leaves 1 of 2 health instead of killing, and buff 47 appears once
			// health reaches 1.
			health.TakeDamage(new DamageInfo { damage = 500f });
			Assert.Equal(1f, health.health);
			Assert.True(player.HasBuff((BuffIndex)47));
			// Healing is flattened as well: a 30 point heal restores only 0.5, and a half-of-max
			// heal returns 0.1, compared to 4 decimals.
			Assert.Equal(0.5f, health.Heal(30f, default(ProcChainMask), true));
			Assert.Equal(0.1f, health.HealFraction(0.5f, default(ProcChainMask)), 4);

			// Overlays update on a frame, so one step is needed before the shield material shows.
			Loop.Step();
			Assert.Equal(new[] { CharacterModel.lunarGolemShieldMaterial }, Overlays(player));
		}

		[Fact]
		public void SenselessShieldPoolBranches()
		{
			CharacterBody player = Game.Stage();
			Inventory inventory = player.inventory;
			inventory.GiveItem(Mod.senselessIndex, 1);
			// Items are given one call at a time, and each GiveItem recalculates, so the asserts
			// below see all four stacks.
			inventory.GiveItem((ItemIndex)92, 4);
			inventory.GiveItem((ItemIndex)52, 2);
			inventory.GiveItem((ItemIndex)29, 1);
			// Default branch: heals (4 + 1) x 0.25 = 1.25, so 2 + 1 health; item 29 is shield; scythe pairs add regen.
			Assert.Equal(3f, player.maxHealth);
			Assert.Equal(1f, player.maxShield);
			// Regen is compared to 4 decimals because float sums such as 0.1 plus 0.2 are not
			// exact.
			Assert.Equal(0.3f, player.regen, 4);
			// Buff 47 stays off because health 3 is above the floor of 1.
			Assert.False(player.HasBuff((BuffIndex)47));

			// Buff 28 halves the base between health and shield; health falls to the void floor.
			player.AddBuff((BuffIndex)28);
			// AddBuff does not recalculate here, so stats are refreshed explicitly. Current health
			// is clamped to the new maximum of 1, which brings buff 47.
			player.RecalculateStats();
			Assert.Equal(1f, player.maxHealth);
			Assert.Equal(2f, player.maxShield);
			Assert.Equal(1f, player.healthComponent.health);
			Assert.True(player.HasBuff((BuffIndex)47));

			// Buff 31 doubles whichever branch ran; item 49 keeps 1 health and moves the rest to shield.
			player.AddBuff((BuffIndex)31);
			// This GiveItem recalculates, so buff 31 takes effect without a separate
			// RecalculateStats call.
			inventory.GiveItem((ItemIndex)49, 1);
			Assert.Equal(2f, player.maxHealth);
			Assert.Equal(6f, player.maxShield);
			// maxBarrier equals maxHealth plus maxShield in both tests: 2 + 0 = 2 before, 2 + 6 =
			// 8 here.
			Assert.Equal(8f, player.maxBarrier);
		}

		[Fact]
		public void DelicateDefenseWardFollowsHealsAndBuffsTeammatesInRange()
		{
			CharacterBody player = Game.Stage();
			// The near ally stands 5 units away, the far ally 20, and the enemy 1. All three start
			// at 50 health so any healing shows.
			CharacterBody near = GameHost.SpawnBody("Near", TeamIndex.Player, new Vector3(5f, 0f, 0f));
			CharacterBody far = GameHost.SpawnBody("Far", TeamIndex.Player, new Vector3(20f, 0f, 0f));
			CharacterBody enemy = GameHost.SpawnBody("Enemy", TeamIndex.Monster, new Vector3(1f, 0f, 0f));
			near.healthComponent.health = far.healthComponent.health = enemy.healthComponent.health = 50f;

			player.inventory.GiveItem(Mod.defenseIndex, 1);
			// This matches the "Delicate Defense Armor Amount = -500" entry that LoadTests finds
			// in the config file.
			Assert.Equal(-500f, player.armor);
			// The ward is registered under the player's instance ID with the description
			// "defenseHealingWard".
			GameObject ward = ComponentTracker.FindDesc(player.GetInstanceID(), "defenseHealingWard");
			Assert.Equal(TeamIndex.Player, ward.GetComponent<TeamFilter>().teamIndex);
			player.RecalculateStats();
			// Recalculating again must not spawn a second ward: the tracker still holds one entry,
			// and it is the same object.
			Assert.Same(ward, Assert.Single(ComponentTracker.FindDescList(player.GetInstanceID(), "defenseHealingWard")));

			player.transform.position = new Vector3(0f, 0f, 3f);
			// After 60 frames the ward has moved to the player's new foot position.
			Loop.Step(60);
			Assert.Equal(player.footPosition, ward.transform.position);
			// The ally in range has gained 110 × delicateHealFrac, compared to 3 decimals, and it
			// gets the delicate buff but not buff 47.
			Assert.Equal(50f + 110f * Mod.delicateHealFrac.Value, near.healthComponent.health, 3);
			Assert.True(near.HasBuff(Mod.delicateBuffType.Value));
			Assert.False(near.HasBuff((BuffIndex)47));
			// The far ally, out of range, and the enemy, on another team, are both untouched.
			Assert.Equal(50f, far.healthComponent.health);
			Assert.False(far.HasBuff(Mod.delicateBuffType.Value));
			Assert.Equal(50f, enemy.healthComponent.health);
			Assert.Equal(new[] { CharacterModel.weakMaterial }, Overlays(player));

			// Removing the item destroys the ward on the next step and drops its tracker entry.
			player.inventory.RemoveItem(Mod.defenseIndex, 1);
			Loop.Step();
			Assert.False(ward);
			Assert.Null(ComponentTracker.FindDesc(player.GetInstanceID(), "defenseHealingWard"));
		}

		[Fact]
		public void DelicateDefenseGivesTheSafeZoneBuffInTheArenaAndDiesAsGlass()
		{
			CharacterBody player = Game.Stage("arena", "MAP_ARENA_TITLE");
			player.inventory.GiveItem(Mod.defenseIndex, 1);
			Loop.Step();
			// In the arena scene the holder gains buff 47 after one frame.
			Assert.True(player.HasBuff((BuffIndex)47));

			// With delicateSafeZone off, a newly spawned ally still gets the delicate buff but not
			// buff 47. Game.With puts the option back afterwards.
			Game.With(Mod.delicateSafeZone, false, () =>
			{
				CharacterBody ally = GameHost.SpawnBody("Ally", TeamIndex.Player, Vector3.zero);
				Loop.Step();
				Assert.True(ally.HasBuff(Mod.delicateBuffType.Value));
				Assert.False(ally.HasBuff((BuffIndex)47));
			});

			Assert.False(player.isGlass);
			// A 1000 damage killing hit on the holder marks the body as glass.
			player.healthComponent.TakeDamage(new DamageInfo { damage = 1000f });
			Assert.True(player.isGlass);
		}

		[Fact]
		public void DistortedDaggerBlocksOrShattersHits()
		{
			CharacterBody player = Game.Stage();
			HealthComponent health = player.healthComponent;
			player.inventory.GiveItem(Mod.daggerIndex, 1);
			Loop.Step();
			// The dagger applies two overlays, and the order of the array matters to this
			// comparison.
			Assert.Equal(new[] { CharacterModel.eliteHauntedOverlayMaterial, CharacterModel.cloakedMaterial }, Overlays(player));

			// At 100% block chance the hit is rejected, health stays at the full 110, and a
			// "BearProc" effect is the last one emitted.
			Game.With(Mod.daggerBlockChance, 100f, () =>
			{
				DamageInfo hit = new DamageInfo { damage = 60f };
				health.TakeDamage(hit);
				Assert.True(hit.rejected);
				Assert.Equal(110f, health.health);
				Assert.Equal("BearProc", EffectManager.effects.Last().name);
			});

			// The nested With calls force the shatter path, and they restore the two options in
			// reverse order.
			Game.With(Mod.daggerBlockChance, 0f, () => Game.With(Mod.daggerShatterChance, 100f, () =>
			{
				// A hit with damage type 2048 takes only its plain 60 (110 to 50) and does not
				// shatter, even at 100% shatter chance.
				health.TakeDamage(new DamageInfo { damage = 60f, damageType = (DamageType)2048 });
				Assert.Equal(50f, health.health);
				Assert.False(player.isGlass);

				// 1 damage plus half of the full 110 kills a body at 50.
				DamageInfo hit = new DamageInfo { damage = 1f };
				health.TakeDamage(hit);
				Assert.Equal(0f, health.health);
				Assert.True(player.isGlass);
				// The fatal hit's damage type is rewritten to 262144, and the death message uses
				// the class title "Warped Commando".
				Assert.Equal((DamageType)262144, hit.damageType);
				Assert.Equal("<style=cDeath>Warped Commando was unlucky.</style>", Chat.log.Last());
			}));
		}

		[Fact]
		public void ComponentTrackerFindsAndDestroysByOwnerAndDescription()
		{
			// The stage is loaded only for a fresh scene. The returned body is not used.
			Game.Stage();
			GameObject a = new GameObject("a"), b = new GameObject("b"), c = new GameObject("c"), d = new GameObject("d");
			// Entries go straight into the static instances list. Owner -7 has two "orb" entries
			// and one "ward" entry, and owner -8 has one "orb", so lookups must filter on both
			// fields.
			ComponentTracker.instances.Add(new ComponentTracker(-7, a, "orb"));
			ComponentTracker.instances.Add(new ComponentTracker(-7, b, "orb"));
			ComponentTracker.instances.Add(new ComponentTracker(-7, c, "ward"));
			ComponentTracker.instances.Add(new ComponentTracker(-8, d, "orb"));
			// FindID returns the first entry for the owner in insertion order. FindDesc returns
			// null when nothing matches, and FindDescList keeps the insertion order.
			Assert.Same(a, ComponentTracker.FindID(-7));
			Assert.Same(c, ComponentTracker.FindDesc(-7, "ward"));
			Assert.Null(ComponentTracker.FindDesc(-8, "ward"));
			Assert.Equal(new[] { a, b }, ComponentTracker.FindDescList(-7, "orb"));

			// DestroyDesc removes only the matching owner and description. The objects themselves
			// are gone only after a frame step.
			ComponentTracker.DestroyDesc(-7, "orb");
			Loop.Step();
			Assert.False(a || b);
			Assert.True(c && d);
			Assert.Empty(ComponentTracker.FindDescList(-7, "orb"));
			// Once a and b are removed, FindID falls through to c, the first surviving entry for
			// -7.
			Assert.Same(c, ComponentTracker.FindID(-7));
			Assert.Same(d, ComponentTracker.FindDesc(-8, "orb"));
		}
	}
}
