// Stand-in for the game (RoR2, RoR2.Orbs, RoR2.Skills, EntityStates, HG), written for this project from the mod's
// calls; it is not the game. It carries the flows the mod hooks into: inventories, stats and buffs, damage and
// healing, skills, equipment, spawning, chests, shops, command cubes and chat. No AI, physics or networking.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EntityStates;
using On;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace RoR2
{
	public enum ItemIndex
	{
		None = -1,
		FireworkCharacterBody = 14,
		LunarTrinket = 60,
		UseAmbientLevel = 110,
		MoreMissile = 115,
		LunarSun = 116
	}

	public enum BuffIndex
	{
		None = -1
	}

	public enum EquipmentIndex
	{
		None = -1
	}

	public enum EliteIndex
	{
		None = -1
	}

	public enum TeamIndex
	{
		None = -1,
		Player,
		Monster
	}

	public enum ItemTier
	{
		Tier1,
		Lunar
	}

	public enum ProcType
	{
	}

	public enum DamageColorIndex
	{
		Default,
		Item
	}

	[Flags]
	public enum DamageType
	{
		Generic = 0,
		NonLethal = 1,
		BypassArmor = 2
	}

	public struct ProcChainMask
	{
		uint mask;
		public void AddProc(ProcType proc) => mask |= 1u << (int)proc;
		public bool HasProc(ProcType proc) => (mask & (1u << (int)proc)) != 0;
	}

	public struct PickupIndex
	{
		public readonly ItemIndex itemIndex;
		public PickupIndex(ItemIndex itemIndex) => this.itemIndex = itemIndex;
	}

	public class Rng : System.Random
	{
		public Rng(int seed) : base(seed)
		{
		}
	}

	public class ItemDef
	{
		public string name, nameToken, pickupToken, descriptionToken, pickupModelPath, pickupIconPath;
		public ItemTier tier;
	}

	public struct ItemDisplayRule
	{
		public GameObject followerPrefab;
		public string childName;
		public Vector3 localPos, localScale;
	}

	// The game's own items come first (the named Lunar ones are Lunar); registered items follow them.
	public static class ItemCatalog
	{
		/// <summary>
		/// Indices that have no name in ItemIndex take their number as their name, so item 5 is
		/// named "5", whereas the game's items carry real names.
		/// </summary>
		static readonly List<ItemDef> defs = Enumerable.Range(0, 130).Select(i => new ItemDef { name = ((ItemIndex)i).ToString(), tier = (ItemIndex)i == ItemIndex.LunarSun || (ItemIndex)i == ItemIndex.LunarTrinket ? ItemTier.Lunar : ItemTier.Tier1 }).ToList();
		internal static readonly Dictionary<ItemIndex, ItemDisplayRule[]> displayRules = new Dictionary<ItemIndex, ItemDisplayRule[]>();
		public static int itemCount => defs.Count;
		public static ItemDef GetItemDef(ItemIndex index) => index >= 0 && (int)index < defs.Count ? defs[(int)index] : null;

		internal static ItemIndex Register(ItemDef def, ItemDisplayRule[] rules)
		{
			defs.Add(def);
			displayRules[(ItemIndex)(defs.Count - 1)] = rules;
			return (ItemIndex)(defs.Count - 1);
		}
	}

	public class BuffDef
	{
		public string name, iconPath;
		public Color32 buffColor;
		public bool canStack;
		public EliteIndex eliteIndex = EliteIndex.None;
	}

	// Of the game's own buffs, only the band cooldown (62) stacks.
	public static class BuffCatalog
	{
		static readonly List<BuffDef> defs = Enumerable.Range(0, 70).Select(i => new BuffDef { name = ((BuffIndex)i).ToString(), canStack = i == 62 }).ToList();
		public static BuffDef GetBuffDef(BuffIndex index) => defs[(int)index];

		internal static BuffIndex Register(BuffDef def)
		{
			defs.Add(def);
			return (BuffIndex)(defs.Count - 1);
		}
	}

	public class EquipmentDef
	{
		public string name, pickupModelPath, pickupIconPath, nameToken, pickupToken, descriptionToken;
		public float cooldown;
		public bool canDrop, enigmaCompatible;
		public BuffIndex passiveBuff = BuffIndex.None;
	}

	// Registered equipment gets an index after the game's own 30.
	public static class EquipmentCatalog
	{
		static readonly List<EquipmentDef> defs = new List<EquipmentDef>();
		public static EquipmentDef GetEquipmentDef(EquipmentIndex index) => (int)index >= 30 && (int)index < 30 + defs.Count ? defs[(int)index - 30] : null;

		internal static EquipmentIndex Register(EquipmentDef def)
		{
			defs.Add(def);
			return (EquipmentIndex)(29 + defs.Count);
		}
	}

	public class Inventory : MonoBehaviour
	{
		readonly Dictionary<ItemIndex, int> items = new Dictionary<ItemIndex, int>();
		public EquipmentIndex currentEquipmentIndex { get; private set; } = EquipmentIndex.None;

		public int GetItemCount(ItemIndex index) => items.TryGetValue(index, out int count) ? count : 0;
		public void GiveItem(ItemIndex index, int count = 1) => HookChain.Run(On.RoR2.Inventory.GiveItem, (s, i, c) => s.Change(i, Math.Max(c, 0)), this, index, count);
		public void RemoveItem(ItemIndex index, int count = 1) => Change(index, -Math.Min(count, GetItemCount(index)));
		public void ResetItem(ItemIndex index) => Change(index, -GetItemCount(index));
		/// <summary>
		/// Before hooks run, the scale is always 1 here; the game's method lowers it for held items
		/// that cut equipment cooldowns.
		/// </summary>
		public float CalculateEquipmentCooldownScale() => HookChain.Run(On.RoR2.Inventory.CalculateEquipmentCooldownScale, s => 1f, this);

		public void CopyItemsFrom(Inventory other)
		{
			items.Clear();
			foreach (KeyValuePair<ItemIndex, int> item in other.items) items[item.Key] = item.Value;
			Changed();
		}

		public void SetEquipmentIndex(EquipmentIndex index)
		{
			currentEquipmentIndex = index;
			Changed();
		}

		void Change(ItemIndex index, int delta)
		{
			if (delta == 0) return;
			items[index] = GetItemCount(index) + delta;
			Changed();
		}

		// A change reaches the master's body.
		void Changed()
		{
			CharacterMaster master = GetComponent<CharacterMaster>();
			CharacterBody body = master ? master.GetBody() : null;
			if (body) body.OnInventoryChanged();
		}
	}

	public class CharacterMaster : MonoBehaviour
	{
		internal CharacterBody body;
		public float luck;
		public Inventory inventory => GetComponent<Inventory>();
		public CharacterBody GetBody() => body;
	}

	public class CharacterBody : MonoBehaviour
	{
		public class ItemBehavior : MonoBehaviour
		{
			public CharacterBody body;
			public int stack;
		}

		// True where this machine owns the body; the host clears it on a remote player's body.
		public bool hasEffectiveAuthority = true;

		class TimedBuff
		{
			public BuffIndex index;
			public float timer;
		}

		readonly Dictionary<BuffIndex, int> buffs = new Dictionary<BuffIndex, int>();
		readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();
		BuffIndex equipmentBuff = BuffIndex.None;
		bool statsDirty;
		float multiKillTimer;

		public CharacterMaster master;
		public float baseMaxHealth = 110f, baseRegen = 1f, baseDamage = 12f, baseArmor, baseCrit = 1f;
		public int multiKillCount;
		public float maxHealth { get; private set; }
		public float maxShield { get; private set; }
		public float maxBarrier { get; private set; }
		public float regen { get; private set; }
		public float armor { get; private set; }
		public float damage { get; private set; }
		public float crit { get; private set; }
		public bool isGlass { get; private set; }

		public Inventory inventory => master ? master.inventory : null;
		public HealthComponent healthComponent => GetComponent<HealthComponent>();
		public TeamComponent teamComponent => GetComponent<TeamComponent>();
		public SkillLocator skillLocator => GetComponent<SkillLocator>();
		public Transform coreTransform => transform;
		public Vector3 corePosition => transform.position;
		public Vector3 footPosition => transform.position;

		public string GetUserName() => Util.GetBestBodyName(gameObject);

		// Sets the stats from the base values and fits the pools to them.
		public void RecalculateStats() => HookChain.Run(On.RoR2.CharacterBody.RecalculateStats, s =>
		{
			// Items, buffs and level play no part here; the game's RecalculateStats derives the
			// stats from all three.
			s.statsDirty = false;
			s.maxHealth = s.baseMaxHealth;
			s.maxShield = 0f;
			s.maxBarrier = s.maxHealth;
			s.regen = s.baseRegen;
			s.armor = s.baseArmor;
			s.damage = s.baseDamage;
			s.crit = s.baseCrit;
			HealthComponent h = s.healthComponent;
			h.health = Mathf.Clamp(h.health, 0f, s.maxHealth);
			h.shield = Mathf.Clamp(h.shield, 0f, s.maxShield);
			h.barrier = Mathf.Clamp(h.barrier, 0f, s.maxBarrier);
		}, this);

		// Timed buffs run down, the multikill window closes, and changed buffs bring a recalculation.
		public void FixedUpdate() => HookChain.Run(On.RoR2.CharacterBody.FixedUpdate, s =>
		{
			foreach (TimedBuff t in s.timedBuffs.ToList())
			{
				t.timer -= Time.fixedDeltaTime;
				if (t.timer <= 0f)
				{
					s.timedBuffs.Remove(t);
					s.RemoveBuff(t.index);
				}
			}
			if (s.multiKillTimer > 0f && (s.multiKillTimer -= Time.fixedDeltaTime) <= 0f) s.multiKillCount = 0;
			if (s.statsDirty) s.RecalculateStats();
		}, this);

		// The equipment's passive buff follows the equipment; the model shows the items; the stats follow.
		public void OnInventoryChanged() => HookChain.Run(On.RoR2.CharacterBody.OnInventoryChanged, s =>
		{
			BuffIndex passive = EquipmentCatalog.GetEquipmentDef(s.inventory.currentEquipmentIndex)?.passiveBuff ?? BuffIndex.None;
			if (passive != s.equipmentBuff)
			{
				if (s.equipmentBuff != BuffIndex.None) s.RemoveBuff(s.equipmentBuff);
				if (passive != BuffIndex.None) s.AddBuff(passive);
				s.equipmentBuff = passive;
			}
			s.GetComponentInChildren<CharacterModel>()?.UpdateItemDisplays(s.inventory);
			s.RecalculateStats();
		}, this);

		public void OnDeathStart() => HookChain.Run(On.RoR2.CharacterBody.OnDeathStart, s => Debug.Log(s.name + " died"), this);

		internal void AddMultiKill()
		{
			multiKillCount++;
			multiKillTimer = 1f;
		}

		public bool HasBuff(BuffIndex index) => GetBuffCount(index) > 0;
		public int GetBuffCount(BuffIndex index) => buffs.TryGetValue(index, out int count) ? count : 0;

		public void AddBuff(BuffIndex index)
		{
			if (HasBuff(index) && !BuffCatalog.GetBuffDef(index).canStack) return;
			buffs[index] = GetBuffCount(index) + 1;
			statsDirty = true;
		}

		// Removing a stack also drops its timer (the one closest to running out).
		public void RemoveBuff(BuffIndex index)
		{
			if (!HasBuff(index)) return;
			buffs[index]--;
			statsDirty = true;
			List<TimedBuff> timers = timedBuffs.Where(t => t.index == index).OrderBy(t => t.timer).ToList();
			if (timers.Count > buffs[index]) timedBuffs.Remove(timers[0]);
		}

		// A stacking buff gets a new stack with its own timer; any other refreshes its timer.
		public void AddTimedBuff(BuffIndex index, float duration)
		{
			TimedBuff existing = timedBuffs.Find(t => t.index == index);
			if (existing != null && !BuffCatalog.GetBuffDef(index).canStack)
			{
				existing.timer = Math.Max(existing.timer, duration);
				return;
			}
			AddBuff(index);
			timedBuffs.Add(new TimedBuff { index = index, timer = duration });
		}

		// Adds or updates T with this body and the stack; removes it at 0.
		public T AddItemBehavior<T>(int stack) where T : ItemBehavior
		{
			T behavior = GetComponent<T>();
			if (stack > 0)
			{
				if (behavior == null)
				{
					behavior = gameObject.AddComponent<T>();
					behavior.body = this;
				}
				behavior.stack = stack;
				return behavior;
			}
			if (behavior != null) Destroy(behavior);
			return null;
		}
	}

	public class HealthComponent : MonoBehaviour
	{
		public float health, shield, barrier;
		public CharacterBody body => GetComponent<CharacterBody>();
		public float combinedHealth => health + shield + barrier;
		public float fullHealth => body.maxHealth;
		public float fullCombinedHealth => body.maxHealth + body.maxShield;

		/// <summary>
		/// nonRegen and the proc mask are ignored here, and no item raises the amount as it does in
		/// the game's Heal.
		/// </summary>
		public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true) => HookChain.Run(On.RoR2.HealthComponent.Heal, (s, a, m, r) => s.Restore(a), this, amount, procChainMask, nonRegen);
		public float HealFraction(float fraction, ProcChainMask procChainMask) => HookChain.Run(On.RoR2.HealthComponent.HealFraction, (s, f, m) => s.Restore(f * s.fullHealth), this, fraction, procChainMask);
		public void TakeDamage(DamageInfo damageInfo) => HookChain.Run(On.RoR2.HealthComponent.TakeDamage, (s, d) => s.Damage(d), this, damageInfo);

		float Restore(float amount)
		{
			if (health <= 0f) return 0f;
			float healed = Mathf.Clamp(amount, 0f, fullHealth - health);
			health += healed;
			return healed;
		}

		// Barrier first, then shield, then health; a non-lethal hit leaves 1; at 0 the body dies.
		void Damage(DamageInfo damageInfo)
		{
			if (damageInfo.rejected || health <= 0f) return;
			// Armor is never applied here; the game's TakeDamage reduces the damage by armor
			// unless BypassArmor is set.
			float left = damageInfo.damage;
			float taken = Math.Min(barrier, left);
			barrier -= taken;
			left -= taken;
			taken = Math.Min(shield, left);
			shield -= taken;
			health -= left - taken;
			if ((damageInfo.damageType & DamageType.NonLethal) != 0) health = Math.Max(health, 1f);
			if (health > 0f) return;
			health = 0f;
			body.OnDeathStart();
			GlobalEventManager.instance.OnCharacterDeath(new DamageReport(damageInfo, this));
		}
	}

	public class DamageInfo
	{
		public GameObject attacker;
		public float damage, procCoefficient = 1f;
		public bool rejected;
		public ProcChainMask procChainMask;
		public DamageColorIndex damageColorIndex;
		public Vector3 position, force;
		public DamageType damageType;
	}

	public class DamageReport
	{
		public CharacterBody victimBody;
		public CharacterMaster attackerMaster;

		public DamageReport(DamageInfo damageInfo, HealthComponent victim)
		{
			victimBody = victim.body;
			CharacterBody attacker = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
			attackerMaster = attacker ? attacker.master : null;
		}
	}

	public class TeamComponent : MonoBehaviour
	{
		public TeamIndex teamIndex;
		public static IReadOnlyList<TeamComponent> GetTeamMembers(TeamIndex team) => FindObjectsOfType<TeamComponent>().Where(t => t.teamIndex == team).ToList();
		public static TeamIndex GetObjectTeam(GameObject obj) => obj && obj.GetComponent<TeamComponent>() ? obj.GetComponent<TeamComponent>().teamIndex : TeamIndex.None;
	}

	public class TeamFilter : MonoBehaviour
	{
		public TeamIndex teamIndex;
	}

	/// <summary>
	/// The ward is empty here; the game's ward heals its team within its radius on an interval.
	/// </summary>
	public class HealingWard : MonoBehaviour
	{
	}

	public class HurtBox : MonoBehaviour
	{
	}

	/// <summary>
	/// The launcher only holds its fields here; the game's launcher fires its remaining fireworks
	/// over time.
	/// </summary>
	public class FireworkLauncher : MonoBehaviour
	{
		public GameObject owner;
		public bool crit;
		public int remaining;
	}

	public class SkillLocator : MonoBehaviour
	{
		public GenericSkill utility, special;
	}

	// The current skill is the latest override of the highest priority, else the base skill.
	public class GenericSkill : MonoBehaviour
	{
		public enum SkillOverridePriority
		{
			Default,
			Replacement
		}

		readonly List<(object source, SkillDef skill, SkillOverridePriority priority)> overrides = new List<(object, SkillDef, SkillOverridePriority)>();
		public SkillDef baseSkill;
		public EntityStateMachine stateMachine;
		public SkillDef skillDef => overrides.Count > 0 ? overrides.OrderBy(o => o.priority).Last().skill : baseSkill;

		public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
		{
			if (!overrides.Contains((source, skillDef, priority))) overrides.Add((source, skillDef, priority));
		}

		public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority) => overrides.Remove((source, skillDef, priority));

		// The game's use of the skill: its activation state goes to the state machine.
		public bool ExecuteIfReady()
		{
			// There is no stock, cooldown or interrupt check here, and the method always reports
			// success; the game's ExecuteIfReady returns false while the skill cannot run.
			stateMachine.SetNextState((EntityState)Activator.CreateInstance(skillDef.activationState.stateType));
			return true;
		}
	}

	// A new state enters on the machine's next FixedUpdate; the main state is a plain EntityState.
	public class EntityStateMachine : MonoBehaviour
	{
		public string customName;
		public EntityState state;
		EntityState nextState;

		public void SetNextState(EntityState newState) => nextState = newState;
		public void SetNextStateToMain() => nextState = new EntityState();

		void FixedUpdate()
		{
			if (nextState != null)
			{
				state?.OnExit();
				state = nextState;
				nextState = null;
				state.outer = this;
				state.OnEnter();
			}
			state?.FixedUpdate();
		}
	}

	public class CharacterModel : MonoBehaviour
	{
		public static Material lunarGolemShieldMaterial = new Material(), weakMaterial = new Material(), eliteHauntedOverlayMaterial = new Material(), cloakedMaterial = new Material();
		readonly Dictionary<ItemIndex, List<GameObject>> itemDisplays = new Dictionary<ItemIndex, List<GameObject>>();
		public CharacterBody body;
#pragma warning disable CS0414 // read by name, through reflection
		int activeOverlayCount;
#pragma warning restore CS0414
		Material[] currentOverlays = new Material[6];

		// The game refreshes the overlays every frame.
		void FixedUpdate() => UpdateOverlays();

		void UpdateOverlays() => HookChain.Run(On.RoR2.CharacterModel.UpdateOverlays, s =>
		{
			// Here the pass only clears the overlays; the game's pass builds them from the body's
			// buffs and state.
			s.activeOverlayCount = 0;
			s.currentOverlays = new Material[6];
		}, this);

		// Each held item's display rules place their follower prefabs under the model; a lost item's go.
		internal void UpdateItemDisplays(Inventory inventory)
		{
			foreach (KeyValuePair<ItemIndex, ItemDisplayRule[]> item in ItemCatalog.displayRules)
			{
				bool held = inventory.GetItemCount(item.Key) > 0;
				if (held && !itemDisplays.ContainsKey(item.Key))
				{
					itemDisplays[item.Key] = item.Value.Where(r => r.followerPrefab != null).Select(r =>
					{
						// childName and localScale are ignored here; the game parents each
						// follower to the model's named child at the rule's offset and scale.
						GameObject display = Instantiate(r.followerPrefab, transform.position + r.localPos, Quaternion.identity);
						display.transform.parent = transform;
						return display;
					}).ToList();
				}
				else if (!held && itemDisplays.TryGetValue(item.Key, out List<GameObject> shown))
				{
					shown.ForEach(Destroy);
					itemDisplays.Remove(item.Key);
				}
			}
		}
	}

	public class EquipmentSlot : MonoBehaviour
	{
		public static event Action<EquipmentSlot, EquipmentIndex> onServerEquipmentActivated;
		internal Inventory inventory;
		public float cooldownTimer;
		public CharacterBody characterBody => GetComponent<CharacterBody>();

		// The game's activation: the server event, then a cooldown scaled by the inventory.
		public bool ExecuteIfReady()
		{
			EquipmentDef def = EquipmentCatalog.GetEquipmentDef(inventory.currentEquipmentIndex);
			if (def == null || cooldownTimer > 0f) return false;
			if (NetworkServer.active) onServerEquipmentActivated?.Invoke(this, inventory.currentEquipmentIndex);
			cooldownTimer = def.cooldown * inventory.CalculateEquipmentCooldownScale();
			return true;
		}

		void FixedUpdate() => cooldownTimer = Math.Max(0f, cooldownTimer - Time.fixedDeltaTime);
	}

	public static class Util
	{
		/// <summary>
		/// Here the result is the object's name; the game's method uses the player's user name or
		/// the body's localized name.
		/// </summary>
		public static string GetBestBodyName(GameObject bodyObject) => HookChain.Run(On.RoR2.Util.GetBestBodyName, g => g ? g.name : "???", bodyObject);
		public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster) => CheckRoll(percentChance, effectOriginMaster ? effectOriginMaster.luck : 0f, effectOriginMaster);

		// Luck rolls again that many times and keeps the best roll, or the worst when it is negative.
		public static bool CheckRoll(float percentChance, float luck = 0f, CharacterMaster effectOriginMaster = null)
		{
			bool hit = UnityEngine.Random.Range(0f, 100f) < percentChance;
			for (int i = 0; i < Math.Abs((int)luck); i++)
			{
				bool again = UnityEngine.Random.Range(0f, 100f) < percentChance;
				hit = luck > 0f ? hit || again : hit && again;
			}
			return hit;
		}

		public static float OnHitProcDamage(float damageThatProccedIt, float damageStat, float damageCoefficient) => damageStat * damageCoefficient;
		public static HurtBox FindBodyMainHurtBox(CharacterBody characterBody) => characterBody.GetComponentInChildren<HurtBox>();
		/// <summary>
		/// The result is always identity here; the game's method looks along forward and falls back
		/// to identity only for a zero vector.
		/// </summary>
		public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => Quaternion.identity;
	}

	public class EffectData
	{
		public Vector3 origin;
		public Quaternion rotation;
	}

	public static class EffectManager
	{
		public static readonly List<GameObject> effects = new List<GameObject>();
		/// <summary>
		/// Effects are only recorded here, and their position and data are dropped; the game spawns
		/// them in the scene.
		/// </summary>
		public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit) => effects.Add(effectPrefab);
		public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) => effects.Add(effectPrefab);
	}

	public class DirectorPlacementRule
	{
		public enum PlacementMode
		{
			Direct,
			Approximate
		}

		public PlacementMode placementMode;
		public float minDistance, maxDistance;
		public Vector3 position;
	}

	public class DirectorSpawnRequest
	{
		public SpawnCard spawnCard;
		public DirectorPlacementRule placementRule;
		public Rng rng;
		public TeamIndex? teamIndexOverride;
		public GameObject summonerBodyObject;
		public Action<SpawnCard.SpawnResult> onSpawnedServer;

		public DirectorSpawnRequest(SpawnCard spawnCard, DirectorPlacementRule placementRule, Rng rng)
		{
			this.spawnCard = spawnCard;
			this.placementRule = placementRule;
			this.rng = rng;
		}
	}

	// Spawns a master with an inventory and a body: health, team, a "Weapon" state machine with utility and
	// special skills, an equipment slot, a hurt box and a model.
	public class SpawnCard : ScriptableObject
	{
		public struct SpawnResult
		{
			public GameObject spawnedInstance;
			public bool success;
		}

		public SpawnResult DoSpawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest spawnRequest)
		{
			GameObject masterObject = new GameObject(name + "Master");
			Inventory inventory = masterObject.AddComponent<Inventory>();
			CharacterMaster master = masterObject.AddComponent<CharacterMaster>();
			GameObject bodyObject = new GameObject(name);
			bodyObject.transform.position = position;
			CharacterBody body = master.body = bodyObject.AddComponent<CharacterBody>();
			body.master = master;
			bodyObject.AddComponent<HealthComponent>();
			bodyObject.AddComponent<TeamComponent>().teamIndex = spawnRequest.teamIndexOverride ?? TeamIndex.Monster;
			EntityStateMachine weapon = bodyObject.AddComponent<EntityStateMachine>();
			weapon.customName = "Weapon";
			SkillLocator skills = bodyObject.AddComponent<SkillLocator>();
			skills.utility = AddSkill(bodyObject, weapon, "UTILITY");
			skills.special = AddSkill(bodyObject, weapon, "SPECIAL");
			bodyObject.AddComponent<EquipmentSlot>().inventory = inventory;
			GameAssets.Child(bodyObject, "HurtBox").AddComponent<HurtBox>();
			GameAssets.Child(bodyObject, "Model").AddComponent<CharacterModel>().body = body;
			body.RecalculateStats();
			body.healthComponent.health = body.maxHealth;
			return new SpawnResult { spawnedInstance = masterObject, success = true };
		}

		static GenericSkill AddSkill(GameObject bodyObject, EntityStateMachine machine, string token)
		{
			GenericSkill skill = bodyObject.AddComponent<GenericSkill>();
			skill.baseSkill = CreateInstance<SkillDef>();
			skill.baseSkill.skillNameToken = token;
			skill.stateMachine = machine;
			return skill;
		}
	}

	public class CharacterSpawnCard : SpawnCard
	{
	}

	// Places the card's spawn within the rule's distances, on the request's team, and reports it.
	public class DirectorCore : MonoBehaviour
	{
		public static DirectorCore instance;

		public GameObject TrySpawnObject(DirectorSpawnRequest request)
		{
			DirectorPlacementRule rule = request.placementRule;
			Vector3 direction = UnityEngine.Random.onUnitSphere;
			// placementMode is ignored here, and the offset may point in any direction, up or
			// down, with no ground check; the game places Approximate spawns on its navigation
			// nodes.
			float distance = rule.minDistance + (rule.maxDistance - rule.minDistance) * (float)request.rng.NextDouble();
			Vector3 position = rule.position + new Vector3(direction.x * distance, direction.y * distance, direction.z * distance);
			SpawnCard.SpawnResult result = request.spawnCard.DoSpawn(position, Quaternion.identity, request);
			if (result.success) request.onSpawnedServer?.Invoke(result);
			return result.spawnedInstance;
		}
	}

	public static class RoR2Application
	{
		public static Rng rng = new Rng(1);
	}

	public class Run : MonoBehaviour
	{
		public static Run instance;
		public Rng spawnRng = new Rng(2);
	}

	public class SceneDef : ScriptableObject
	{
		public string nameToken;
	}

	public class Stage : MonoBehaviour
	{
		public static Stage instance;
		public SceneDef sceneDef;
	}

	public class NetworkUser : MonoBehaviour
	{
		public CharacterMaster master;
		public string userName;
	}

	public abstract class ChatMessageBase
	{
		public abstract string ConstructChatString();
	}

	// The chat log: a broadcast adds the message's chat string.
	public static class Chat
	{
		public static readonly List<string> log = new List<string>();
		/// <summary>
		/// The message is only appended to a local log here; the game sends it to every client.
		/// </summary>
		public static void SendBroadcastChat(ChatMessageBase message) => log.Add(message.ConstructChatString());

		public class SimpleChatMessage : ChatMessageBase
		{
			public string baseToken;
			public override string ConstructChatString() => baseToken;
		}

		public class UserChatMessage : ChatMessageBase
		{
			public GameObject sender;
			public string text;
			public override string ConstructChatString() => HookChain.Run(On.RoR2.Chat.UserChatMessage.ConstructChatString, s => s.sender.GetComponent<NetworkUser>().userName + ": " + s.text, this);
		}
	}

	public class PickupIndexNetworker : MonoBehaviour
	{
		public PickupIndex NetworkpickupIndex { get; set; }
	}

	// A command cube offers every item of its pickup's tier.
	public class PickupPickerController : MonoBehaviour
	{
		public struct Option
		{
			public bool available;
			public PickupIndex pickupIndex;
		}

		public Option[] options = new Option[0];

		public void SetOptionsServer(Option[] newOptions) => HookChain.Run(On.RoR2.PickupPickerController.SetOptionsServer, (s, o) => s.options = o, this, newOptions);

		public void SetOptionsFromPickupForCommandArtifact(PickupIndex pickupIndex) => HookChain.Run(On.RoR2.PickupPickerController.SetOptionsFromPickupForCommandArtifact, (s, p) =>
		{
			ItemTier tier = ItemCatalog.GetItemDef(p.itemIndex).tier;
			// Every catalog item of the tier is offered here, not only the items available in the
			// run as in the game.
			s.SetOptionsServer(Enumerable.Range(0, ItemCatalog.itemCount).Where(i => ItemCatalog.GetItemDef((ItemIndex)i).tier == tier).Select(i => new Option { available = true, pickupIndex = new PickupIndex((ItemIndex)i) }).ToArray());
		}, this, pickupIndex);
	}

	// A roll picks the drop from the chest's candidates at random.
	public class ChestBehavior : MonoBehaviour
	{
		public List<PickupIndex> candidates = new List<PickupIndex>();
		PickupIndex dropPickup;
		public void RollItem() => HookChain.Run(On.RoR2.ChestBehavior.RollItem, s => s.dropPickup = s.candidates[RoR2Application.rng.Next(s.candidates.Count)], this);
	}

	// A new pickup is picked from the terminal's candidates and goes through SetPickupIndex.
	public class ShopTerminalBehavior : MonoBehaviour
	{
		public List<PickupIndex> candidates = new List<PickupIndex>();
		public PickupIndex pickupIndex;
		public bool hidden;

		public void GenerateNewPickupServer() => SetPickupIndex(candidates[RoR2Application.rng.Next(candidates.Count)]);

		public void SetPickupIndex(PickupIndex newPickupIndex, bool newHidden = false) => HookChain.Run(On.RoR2.ShopTerminalBehavior.SetPickupIndex, (s, p, h) =>
		{
			s.pickupIndex = p;
			s.hidden = h;
		}, this, newPickupIndex, newHidden);
	}

	public class GlobalEventManager : MonoBehaviour
	{
		public static GlobalEventManager instance;

		// A kill counts toward the killer's multikill.
		public void OnCharacterDeath(DamageReport damageReport) => HookChain.Run(On.RoR2.GlobalEventManager.OnCharacterDeath, (s, r) =>
		{
			// Only the multikill count changes here; the game's OnCharacterDeath also runs on-kill
			// item effects.
			CharacterBody killer = r.attackerMaster ? r.attackerMaster.GetBody() : null;
			if (killer) killer.AddMultiKill();
		}, this, damageReport);

		// The game's entry for a landed hit; its own on-hit effects are not simulated.
		public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) => HookChain.Run(On.RoR2.GlobalEventManager.OnHitEnemy, (s, d, v) => { }, this, damageInfo, victim);
	}

	// The game's prefabs that the mod loads, each with the parts the mod reaches for; every other path is null.
	internal static class GameAssets
	{
		internal static UnityEngine.Object Create(string path)
		{
			string name = Path.GetFileName(path);
			if (path.StartsWith("spawncards/", StringComparison.OrdinalIgnoreCase)) return new CharacterSpawnCard { name = name.Substring(3) };
			GameObject prefab = new GameObject(name);
			switch (name.ToLowerInvariant())
			{
				case "mushroomward":
					prefab.AddComponent<TeamFilter>();
					prefab.AddComponent<HealingWard>();
					GameObject indicator = Child(prefab, "Indicator");
					Child(indicator, "IndicatorSphere").AddComponent<MeshRenderer>();
					Child(indicator, "Spores");
					Child(indicator, "HealingSymbols");
					break;
				case "commandcube":
					prefab.AddComponent<PickupIndexNetworker>();
					prefab.AddComponent<PickupPickerController>();
					break;
				case "fireworklauncher":
					prefab.AddComponent<FireworkLauncher>();
					break;
				case "omnirecycleeffect":
				case "bearproc":
					break;
				default:
					prefab.DestroyTree();
					return null;
			}
			return prefab.MakePrefab();
		}

		internal static GameObject Child(GameObject parent, string childName)
		{
			GameObject child = new GameObject(childName);
			child.transform.parent = parent.transform;
			return child;
		}
	}

	// The host's entry points, through which the game sets things going; the mod does not call them.
	public static class GameHost
	{
		// Loads a stage: a fresh scene with the run's managers, its scene def and the active scene's name.
		public static void LoadStage(string sceneName, string nameToken)
		{
			Loop.Clear();
			SceneManager.active = new Scene { name = sceneName };
			GameObject run = new GameObject("Run");
			Run.instance = run.AddComponent<Run>();
			DirectorCore.instance = run.AddComponent<DirectorCore>();
			Orbs.OrbManager.instance = run.AddComponent<Orbs.OrbManager>();
			GlobalEventManager.instance = run.AddComponent<GlobalEventManager>();
			Stage.instance = run.AddComponent<Stage>();
			Stage.instance.sceneDef = new SceneDef { nameToken = nameToken };
			NetworkServer.active = true;
		}

		public static CharacterBody SpawnBody(string name, TeamIndex team, Vector3 position)
		{
			SpawnCard card = new CharacterSpawnCard { name = name };
			return card.DoSpawn(position, Quaternion.identity, new DirectorSpawnRequest(card, null, Run.instance.spawnRng) { teamIndexOverride = team }).spawnedInstance.GetComponent<CharacterMaster>().GetBody();
		}

		// A player: a network user with a master and a body on the player team.
		public static CharacterBody AddPlayer(string name)
		{
			CharacterBody body = SpawnBody(name, TeamIndex.Player, Vector3.zero);
			NetworkUser user = new GameObject("NetworkUser").AddComponent<NetworkUser>();
			user.userName = name;
			user.master = body.master;
			return body;
		}
	}
}

namespace RoR2.Orbs
{
	public class Orb
	{
		public HurtBox target;
	}

	public class LightningStrikeOrb : Orb
	{
		public GameObject attacker;
		public DamageColorIndex damageColorIndex;
		public float damageValue, procCoefficient;
		public bool isCrit;
		public ProcChainMask procChainMask;
		public TeamIndex teamIndex;
	}

	public class OrbManager : MonoBehaviour
	{
		public static OrbManager instance;
		public readonly List<Orb> orbs = new List<Orb>();
		/// <summary>
		/// Orbs are only collected here; the game's manager flies each orb and applies it on
		/// arrival, so a lightning strike orb deals no damage in this stub.
		/// </summary>
		public void AddOrb(Orb orb) => orbs.Add(orb);
	}
}

namespace RoR2.Skills
{
	public class SkillDef : ScriptableObject
	{
		public SerializableEntityStateType activationState;
		public string activationStateMachineName, skillDescriptionToken, skillName, skillNameToken;
		public float baseRechargeInterval, shootDelay;
		public bool beginSkillCooldownOnSkillEnd, canceledFromSprinting, fullRestockOnAssign, isBullets, isCombatSkill, mustKeyPress, noSprint;
		public InterruptPriority interruptPriority;
		public int baseMaxStock, rechargeStock, requiredStock, stockToConsume;
		public Sprite icon;
	}
}

namespace EntityStates
{
	public enum InterruptPriority
	{
		Any,
		Skill,
		PrioritySkill
	}

	public struct SerializableEntityStateType
	{
		public Type stateType;
		public SerializableEntityStateType(Type stateType) => this.stateType = stateType;
	}

	public class EntityState
	{
		protected internal RoR2.EntityStateMachine outer;
		protected RoR2.CharacterBody characterBody => outer.GetComponent<RoR2.CharacterBody>();
		protected bool isAuthority => characterBody.hasEffectiveAuthority;
		public virtual void OnEnter()
		{
		}
		public virtual void OnExit()
		{
		}
		public virtual void FixedUpdate()
		{
		}
		public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
	}

	public class BaseSkillState : EntityState
	{
	}
}

namespace EntityStates.NewtMonster
{
	public class SpawnState : EntityState
	{
		public override void OnEnter() => HookChain.Run(On.EntityStates.NewtMonster.SpawnState.OnEnter, s => s.BaseOnEnter(), this);
		void BaseOnEnter() => base.OnEnter();
	}
}

namespace HG
{
	public static class CollectionPool<T, TCollection> where TCollection : ICollection<T>, new()
	{
		/// <summary>
		/// A new collection is returned every time here; HG's pool hands out collections that were
		/// returned to it.
		/// </summary>
		public static TCollection RentCollection() => new TCollection();
	}
}
