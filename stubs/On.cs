// Stand-in for the MonoMod hook events (On.RoR2.*, On.EntityStates.*), written for this project from the mod's
// calls; it is not the generated hook assembly. Each hook is a delegate field that takes (orig, self, args...);
// the hooked method runs its chain through HookChain.
using System;
using RoR2;
using UnityEngine;
using Body = RoR2.CharacterBody;
using Health = RoR2.HealthComponent;
using Picker = RoR2.PickupPickerController;

namespace On
{
	// Runs the hooks the way MonoMod does: the newest hook outermost, the method's own body as the innermost orig.
	public static class HookChain
	{
		static T Build<T, H>(H hooks, T orig, Func<H, T, T> wrap) where H : Delegate
		{
			if (hooks != null)
			{
				foreach (H hook in hooks.GetInvocationList()) orig = wrap(hook, orig);
			}
			return orig;
		}

		public static void Run<A>(Action<Action<A>, A> hooks, Action<A> orig, A a) => Build(hooks, orig, (h, o) => x => h(o, x))(a);
		public static void Run<A, B>(Action<Action<A, B>, A, B> hooks, Action<A, B> orig, A a, B b) => Build(hooks, orig, (h, o) => (x, y) => h(o, x, y))(a, b);
		public static void Run<A, B, C>(Action<Action<A, B, C>, A, B, C> hooks, Action<A, B, C> orig, A a, B b, C c) => Build(hooks, orig, (h, o) => (x, y, z) => h(o, x, y, z))(a, b, c);
		public static R Run<A, R>(Func<Func<A, R>, A, R> hooks, Func<A, R> orig, A a) => Build(hooks, orig, (h, o) => x => h(o, x))(a);
		public static R Run<A, B, C, R>(Func<Func<A, B, C, R>, A, B, C, R> hooks, Func<A, B, C, R> orig, A a, B b, C c) => Build(hooks, orig, (h, o) => (x, y, z) => h(o, x, y, z))(a, b, c);
		public static R Run<A, B, C, D, R>(Func<Func<A, B, C, D, R>, A, B, C, D, R> hooks, Func<A, B, C, D, R> orig, A a, B b, C c, D d) => Build(hooks, orig, (h, o) => (x, y, z, w) => h(o, x, y, z, w))(a, b, c, d);
	}
}

namespace On.RoR2
{
	public static class Util
	{
		/// <summary>
		/// These hooks are plain fields, so assigning with = discards every hook already added; the
		/// generated hooks are events, which outside code can only add to or remove from.
		/// </summary>
		public static Func<Func<GameObject, string>, GameObject, string> GetBestBodyName;
	}

	public static class Inventory
	{
		/// <summary>
		/// Hooks here take Action or Func types, where the generated assembly declares its own
		/// orig_ and hook_ delegate types for each method.
		/// </summary>
		public static Action<Action<global::RoR2.Inventory, ItemIndex, int>, global::RoR2.Inventory, ItemIndex, int> GiveItem;
		public static Func<Func<global::RoR2.Inventory, float>, global::RoR2.Inventory, float> CalculateEquipmentCooldownScale;
	}

	public static class ChestBehavior
	{
		public static Action<Action<global::RoR2.ChestBehavior>, global::RoR2.ChestBehavior> RollItem;
	}

	public static class ShopTerminalBehavior
	{
		public static Action<Action<global::RoR2.ShopTerminalBehavior, PickupIndex, bool>, global::RoR2.ShopTerminalBehavior, PickupIndex, bool> SetPickupIndex;
	}

	public static class GlobalEventManager
	{
		public static Action<Action<global::RoR2.GlobalEventManager, DamageReport>, global::RoR2.GlobalEventManager, DamageReport> OnCharacterDeath;
		public static Action<Action<global::RoR2.GlobalEventManager, DamageInfo, GameObject>, global::RoR2.GlobalEventManager, DamageInfo, GameObject> OnHitEnemy;
	}

	public static class CharacterBody
	{
		public static Action<Action<Body>, Body> RecalculateStats, FixedUpdate, OnInventoryChanged, OnDeathStart;
	}

	public static class CharacterModel
	{
		public static Action<Action<global::RoR2.CharacterModel>, global::RoR2.CharacterModel> UpdateOverlays;
	}

	public static class HealthComponent
	{
		public static Func<Func<Health, float, ProcChainMask, bool, float>, Health, float, ProcChainMask, bool, float> Heal;
		public static Func<Func<Health, float, ProcChainMask, float>, Health, float, ProcChainMask, float> HealFraction;
		public static Action<Action<Health, DamageInfo>, Health, DamageInfo> TakeDamage;
	}

	public static class PickupPickerController
	{
		public static Action<Action<Picker, PickupIndex>, Picker, PickupIndex> SetOptionsFromPickupForCommandArtifact;
		public static Action<Action<Picker, Picker.Option[]>, Picker, Picker.Option[]> SetOptionsServer;
	}

	public static class Chat
	{
		public static class UserChatMessage
		{
			public static Func<Func<global::RoR2.Chat.UserChatMessage, string>, global::RoR2.Chat.UserChatMessage, string> ConstructChatString;
		}
	}
}

namespace On.EntityStates.NewtMonster
{
	public static class SpawnState
	{
		public static Action<Action<global::EntityStates.NewtMonster.SpawnState>, global::EntityStates.NewtMonster.SpawnState> OnEnter;
	}
}
