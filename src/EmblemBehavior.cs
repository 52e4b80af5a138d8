/*
 * Item behavior that counts fixed updates. Once the body's multi-kill count reaches the configured
 * number and the counter passes the spawn timer, it spawns a Lunar Wisp on the monster team at the
 * body, provided the body holds the heraticIndex item. The wisp is then given the inquisitor
 * equipment.
 */
using UnityEngine;
using RoR2;

namespace CRClassModule
{
	public class EmblemBehavior : CharacterBody.ItemBehavior
	{
		private float internalTimer = 0;
		public void FixedUpdate()
		{
			// Counts fixed-update ticks, not seconds, and resets only when a spawn runs.
			internalTimer++;
			if (body.multiKillCount >= ChampionsRingClassModule.emblemKills.Value && internalTimer > ChampionsRingClassModule.spawnTimer.Value)//If body gets a multikill of x kills AND the spawn timer is good
			{
				// If this check fails the timer is not reset, so every later tick that meets the
				// kill condition tries again.
				if (body.inventory && body.inventory.GetItemCount(ChampionsRingClassModule.heraticIndex) > 0)
				{
					Debug.Log("ChampionsRingClassModule - Spawning Inquisitor...");
					internalTimer = 0;
					SpawnCard spawnCard = Resources.Load<SpawnCard>("spawncards/characterspawncards/cscLunarWisp");
					DirectorPlacementRule placementRule = new DirectorPlacementRule
					{
						placementMode = DirectorPlacementRule.PlacementMode.Approximate,
						position = body.coreTransform.position
					};
					var spawnRequest = new DirectorSpawnRequest(spawnCard, placementRule, Run.instance.spawnRng);
					spawnRequest.teamIndexOverride = TeamIndex.Monster;
					SpawnCard.SpawnResult result = spawnCard.DoSpawn(body.coreTransform.position, Quaternion.Euler(new Vector3(0, 0, 0)), spawnRequest);
					// Checks each link, master, body and inventory, before setting the equipment.
					if ((result.success && result.spawnedInstance.GetComponent<CharacterMaster>() && result.spawnedInstance.GetComponent<CharacterMaster>().GetBody() && result.spawnedInstance.GetComponent<CharacterMaster>().GetBody().inventory))
						result.spawnedInstance.GetComponent<CharacterMaster>().GetBody().inventory.SetEquipmentIndex(ChampionsRingClassModule.inquisitorEquipIndex);
					Debug.Log("ChampionsRingClassModule - Spawned an Inquisitor!");
				}
			}
		}
	}
}
