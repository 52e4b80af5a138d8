// Stand-in for R2API (R2API, R2API.AssetPlus, R2API.Networking, R2API.Networking.Interfaces, R2API.Utils),
// written for this project from the mod's calls; it is not R2API. Registration into the stand-in game's
// catalogs, asset providers, language tokens, messages sent to the server, and field access by name.
using System;
using System.Collections.Generic;
using System.Reflection;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace R2API
{
	public class CustomItem
	{
		public ItemDef ItemDef;
		public ItemDisplayRule[] ItemDisplayRules;
		public CustomItem(ItemDef itemDef, ItemDisplayRule[] itemDisplayRules)
		{
			ItemDef = itemDef;
			ItemDisplayRules = itemDisplayRules;
		}
	}

	public class CustomEquipment
	{
		public EquipmentDef EquipmentDef;
		/// <summary>
		/// The display rules are dropped here; R2API's CustomEquipment keeps them.
		/// </summary>
		public CustomEquipment(EquipmentDef equipmentDef, ItemDisplayRule[] itemDisplayRules) => EquipmentDef = equipmentDef;
	}

	public class CustomBuff
	{
		public BuffDef BuffDef;
		public CustomBuff(BuffDef buffDef) => BuffDef = buffDef;
	}

	// The def itself goes into the catalog, so a field set after Add is the one the game reads.
	public static class ItemAPI
	{
		public static ItemIndex Add(CustomItem item) => ItemCatalog.Register(item.ItemDef, item.ItemDisplayRules);
		public static EquipmentIndex Add(CustomEquipment equipment) => EquipmentCatalog.Register(equipment.EquipmentDef);
	}

	public static class BuffAPI
	{
		public static BuffIndex Add(CustomBuff buff) => BuffCatalog.Register(buff.BuffDef);
	}

	public static class EliteAPI
	{
	}

	public static class PrefabAPI
	{
		// A copy kept out of the scene, as a prefab.
		public static GameObject InstantiateClone(this GameObject g, string nameToUse, bool registerNetwork)
		{
			// registerNetwork is ignored here; R2API registers the clone as a networked prefab
			// when it is true.
			GameObject clone = GameObject.Clone(g, false);
			clone.name = nameToUse;
			return clone;
		}
	}

	public class AssetBundleResourcesProvider
	{
		public readonly string ModPrefix;
		readonly AssetBundle bundle;
		public AssetBundleResourcesProvider(string modPrefix, AssetBundle bundle)
		{
			ModPrefix = modPrefix;
			this.bundle = bundle;
		}
		public UnityEngine.Object Load(string path, Type type) => bundle.LoadAsset(path.Substring(ModPrefix.Length + 1), type);
	}

	public static class ResourcesAPI
	{
		static readonly Dictionary<string, AssetBundleResourcesProvider> providers = new Dictionary<string, AssetBundleResourcesProvider>();
		public static void AddProvider(AssetBundleResourcesProvider provider) => providers[provider.ModPrefix] = provider;

		internal static UnityEngine.Object Load(string path, Type type)
		{
			int colon = path.IndexOf(':');
			return colon > 0 && providers.TryGetValue(path.Substring(0, colon), out AssetBundleResourcesProvider provider) ? provider.Load(path, type) : null;
		}
	}
}

namespace R2API.AssetPlus
{
	public static class Languages
	{
		public static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
		public static void AddToken(string token, string text) => tokens[token] = text;
	}
}

namespace R2API.Utils
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class R2APISubmoduleDependency : Attribute
	{
		/// <summary>
		/// The submodule names are dropped here; R2API loads only the submodules that a plugin
		/// requests this way.
		/// </summary>
		public R2APISubmoduleDependency(params string[] submodules)
		{
		}
	}

	public static class CommandHelper
	{
	}

	// Field and property access by name, private members included.
	public static class Reflection
	{
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static FieldInfo Field(Type type, string name)
		{
			for (; type != null; type = type.BaseType)
			{
				FieldInfo f = type.GetField(name, All);
				if (f != null) return f;
			}
			throw new MissingFieldException(name);
		}

		static PropertyInfo Property(Type type, string name)
		{
			for (; type != null; type = type.BaseType)
			{
				PropertyInfo p = type.GetProperty(name, All);
				if (p != null) return p;
			}
			throw new MissingMemberException(name);
		}

		public static T GetFieldValue<T>(this object instance, string fieldName) => (T)Field(instance.GetType(), fieldName).GetValue(instance);
		public static void SetFieldValue<T>(this object instance, string fieldName, T value) => Field(instance.GetType(), fieldName).SetValue(instance, value);
		public static void SetPropertyValue<T>(this object instance, string propName, T value) => Property(instance.GetType(), propName).SetValue(instance, value);
	}
}

namespace R2API.Networking
{
	public enum NetworkDestination
	{
		Server
	}

	public static class NetworkingAPI
	{
		static readonly HashSet<Type> registered = new HashSet<Type>();

		public static void RegisterMessageType<TMessage>() where TMessage : INetMessage, new() => registered.Add(typeof(TMessage));

		// The message is written, read into a new one and received as the server.
		public static void Send(this INetMessage message, NetworkDestination destination)
		{
			if (!registered.Contains(message.GetType())) throw new InvalidOperationException("Message type not registered: " + message.GetType());
			NetworkWriter writer = new NetworkWriter();
			message.Serialize(writer);
			INetMessage received = (INetMessage)Activator.CreateInstance(message.GetType());
			received.Deserialize(new NetworkReader(writer.stream.ToArray()));
			bool wasActive = NetworkServer.active;
			NetworkServer.active = true;
			try
			{
				received.OnReceived();
			}
			finally
			{
				NetworkServer.active = wasActive;
			}
		}
	}
}

namespace R2API.Networking.Interfaces
{
	public interface ISerializableObject
	{
		void Serialize(UnityEngine.Networking.NetworkWriter writer);
		void Deserialize(UnityEngine.Networking.NetworkReader reader);
	}

	public interface INetMessage : ISerializableObject
	{
		void OnReceived();
	}
}
