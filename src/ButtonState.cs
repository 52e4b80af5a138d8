/*
 * Spawns a firework launcher and an allied squid turret next to the body that uses this skill. The
 * spawn happens on the server: a host runs it directly in OnEnter, and a client sends a
 * ButtonNetworkMessage whose OnReceived repeats the same steps on the server. Firework count and
 * turret items depend on the owner's inventory and on settings in ChampionsRingClassModule. The
 * state asks to return to main on its first fixed update.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using R2API.Networking;
using R2API.Networking.Interfaces;
using System;

namespace CRClassModule
{
	public class ButtonState : BaseSkillState
	{

		public override void OnEnter()
		{
			base.OnEnter();
			CharacterBody cb = base.characterBody;
			if (NetworkServer.active)
			{
				// Only the authoritative copy spawns here. Remote players' states also run on the
				// server, but their spawn arrives through the network message, so without this
				// check it would happen twice.
				if (base.isAuthority && cb.inventory)
				{
					FireworkLauncher fl = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/FireworkLauncher"), cb.transform.position, Quaternion.identity).GetComponent<FireworkLauncher>();
					fl.owner = cb.gameObject;
					fl.crit = Util.CheckRoll(cb.crit, cb.master);
					// Four fireworks, plus four for each firework item held and each bonus from
					// the setting. With 1 item and a setting of 2, the count is 4 + (1 + 2) * 4 =
					// 16.
					fl.remaining = 4 + (cb.inventory.GetItemCount(ItemIndex.FireworkCharacterBody) + ChampionsRingClassModule.machineFireworks.Value) * 4;
					SpawnCard spawnCard = Resources.Load<CharacterSpawnCard>("SpawnCards/CharacterSpawnCards/cscSquidTurret");
					DirectorPlacementRule placementRule = new DirectorPlacementRule
					{
						placementMode = DirectorPlacementRule.PlacementMode.Approximate,
						minDistance = 5f,
						maxDistance = 25f,
						position = cb.transform.position
					};
					var spawnRequest = new DirectorSpawnRequest(spawnCard, placementRule, RoR2Application.rng)
					{
						teamIndexOverride = TeamIndex.Player,
						summonerBodyObject = cb.gameObject
					};
					// Runs on the server once the turret exists. It reads cb's inventory at that
					// moment, not when the skill was pressed.
					spawnRequest.onSpawnedServer += delegate (SpawnCard.SpawnResult result)
					{
						CharacterMaster cm = result.spawnedInstance.GetComponent<CharacterMaster>();
						if(ChampionsRingClassModule.itemInheritence.Value)
                        {
							cm.inventory.CopyItemsFrom(cb.master.inventory);
							// Clears UseAmbientLevel if the copy brought it over from the owner.
							cm.inventory.ResetItem(ItemIndex.UseAmbientLevel);
                        }
						cm.inventory.GiveItem(ItemIndex.MoreMissile, 30);
						// Ten LunarSun per LunarTrinket held plus the polyp setting, less one. For
						// example, 1 trinket and a setting of 1 gives 10 * (1 + 1 - 1) = 10.
						cm.inventory.GiveItem(ItemIndex.LunarSun, 10 * (cb.inventory.GetItemCount(ItemIndex.LunarTrinket) + ChampionsRingClassModule.machinePolyp.Value - 1));
					};
					DirectorCore.instance.TrySpawnObject(spawnRequest);
					EffectManager.SimpleEffect(Resources.Load<GameObject>("Prefabs/Effects/OmniEffect/OmniRecycleEffect"), cb.transform.position, Quaternion.identity, true);
				}
			}
			else
			{
				if(base.isAuthority && cb.inventory)
				{
					// A client can't spawn objects, so it only names its body and lets the server
					// do the work.
					new ButtonNetworkMessage { gameObject = cb.gameObject }.Send(NetworkDestination.Server);
				}
			}
		}


		public override void OnExit()
		{
			base.OnExit();
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// The skill has no duration: all its effect happens in OnEnter.
			base.outer.SetNextStateToMain();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}

	}
	/// <summary>
	/// Carries the body's GameObject from a client to the server. Serialize and Deserialize write
	/// and read that single field in the same order.
	/// </summary>
	public class ButtonNetworkMessage : INetMessage, ISerializableObject
	{
		public GameObject gameObject;
		public void Deserialize(NetworkReader reader)
		{
			gameObject = reader.ReadGameObject();
		}

		public void OnReceived()
		{
			// The network object may not resolve on this side, so cb can be null and the block
			// below is skipped.
			CharacterBody cb = gameObject ? gameObject.GetComponent<CharacterBody>() : null;
			if (NetworkServer.active)
			{
				if (cb && cb.inventory)
				{
					FireworkLauncher fl = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/FireworkLauncher"), cb.transform.position, Quaternion.identity).GetComponent<FireworkLauncher>();
					fl.owner = cb.gameObject;
					fl.crit = Util.CheckRoll(cb.crit, cb.master);
					fl.remaining = 4 + (cb.inventory.GetItemCount(ItemIndex.FireworkCharacterBody) + ChampionsRingClassModule.machineFireworks.Value)*4;
					SpawnCard spawnCard = Resources.Load<CharacterSpawnCard>("SpawnCards/CharacterSpawnCards/cscSquidTurret");
					DirectorPlacementRule placementRule = new DirectorPlacementRule
					{
						placementMode = DirectorPlacementRule.PlacementMode.Approximate,
						minDistance = 5f,
						maxDistance = 25f,
						position = cb.transform.position
					};
					var spawnRequest = new DirectorSpawnRequest(spawnCard, placementRule, RoR2Application.rng)
					{
						teamIndexOverride = TeamIndex.Player,
						summonerBodyObject = cb.gameObject
					};
					spawnRequest.onSpawnedServer += delegate (SpawnCard.SpawnResult result)
					{
						CharacterMaster cm = result.spawnedInstance.GetComponent<CharacterMaster>();
						if(ChampionsRingClassModule.itemInheritence.Value)
						{
							cm.inventory.CopyItemsFrom(cb.master.inventory);
							cm.inventory.ResetItem(ItemIndex.UseAmbientLevel);
						}
						cm.inventory.GiveItem(ItemIndex.MoreMissile, 30);
						cm.inventory.GiveItem(ItemIndex.LunarSun, 10 * (cb.inventory.GetItemCount(ItemIndex.LunarTrinket) + ChampionsRingClassModule.machinePolyp.Value - 1));
					};
					DirectorCore.instance.TrySpawnObject(spawnRequest);
					EffectManager.SimpleEffect(Resources.Load<GameObject>("Prefabs/Effects/OmniEffect/OmniRecycleEffect"), cb.transform.position, Quaternion.identity, true);
				}
			}
		}

		public void Serialize(NetworkWriter writer)
		{
			writer.Write(gameObject);
		}
	}

}
