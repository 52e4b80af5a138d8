// Stand-in for BepInEx (BepInEx, BepInEx.Configuration, BepInEx.Bootstrap), written for this project from the
// mod's calls; it is not BepInEx. The loader, the config file and the plugin list.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BepInEx
{
	public class BaseUnityPlugin : MonoBehaviour
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public string GUID, Name, Version;
		public BepInPlugin(string GUID, string Name, string Version)
		{
			this.GUID = GUID;
			this.Name = Name;
			this.Version = Version;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class BepInDependency : Attribute
	{
		[Flags]
		public enum DependencyFlags
		{
			HardDependency = 1
		}

		/// <summary>
		/// Both arguments are dropped here; BepInEx keeps them and refuses to load a plugin whose
		/// hard dependency is missing.
		/// </summary>
		public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
		{
		}
	}

	public static class Paths
	{
		// The host sets the folder before it loads any plugin.
		public static string ConfigPath = "BepInEx/config";
	}

	public class PluginInfo
	{
		public BepInPlugin Metadata;
		public BaseUnityPlugin Instance;
	}
}

namespace BepInEx.Bootstrap
{
	public static class Chainloader
	{
		public static readonly Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>();

		// Creates the plugin's object, adds the plugin (its constructor runs) and calls Awake; the loop calls Start.
		public static BaseUnityPlugin LoadPlugin(Type type)
		{
			GameObject manager = new GameObject("BepInEx_Manager");
			manager.persistent = true;
			BaseUnityPlugin plugin = (BaseUnityPlugin)manager.AddComponent(type);
			BepInPlugin metadata = (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin));
			PluginInfos[metadata.GUID] = new PluginInfo { Metadata = metadata, Instance = plugin };
			// This GetMethod call finds only a public Awake, while Unity calls Awake whatever its
			// access.
			type.GetMethod("Awake")?.Invoke(plugin, null);
			return plugin;
		}
	}
}

namespace BepInEx.Configuration
{
	// Reads "[Section]" and "Key = Value" lines where the file exists, binds defaults, and writes the file back.
	public class ConfigFile
	{
		readonly string path;
		readonly Dictionary<string, string> read = new Dictionary<string, string>();
		readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

		/// <summary>
		/// saveOnInit is ignored here; BepInEx writes the file at once when it is true.
		/// </summary>
		public ConfigFile(string configPath, bool saveOnInit)
		{
			path = configPath.Replace('\\', Path.DirectorySeparatorChar);
			if (!File.Exists(path)) return;
			string section = "";
			foreach (string raw in File.ReadAllLines(path))
			{
				string line = raw.Trim();
				if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
				else if (!line.StartsWith("#") && line.Contains("="))
				{
					int split = line.IndexOf('=');
					read[section + "\n" + line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
				}
			}
		}

		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
		{
			ConfigEntry<T> entry = new ConfigEntry<T> { section = section, key = key, description = description, Value = defaultValue };
			if (read.TryGetValue(section + "\n" + key, out string text)) entry.Value = (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
			entries.Add(entry);
			Save();
			return entry;
		}

		void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			List<string> lines = new List<string>();
			foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(e => e.section))
			{
				lines.Add("[" + section.Key + "]");
				foreach (ConfigEntryBase e in section)
				{
					lines.Add("");
					lines.Add("## " + e.description);
					lines.Add(e.key + " = " + Convert.ToString(e.BoxedValue, CultureInfo.InvariantCulture));
				}
				lines.Add("");
			}
			File.WriteAllLines(path, lines);
		}
	}

	public abstract class ConfigEntryBase
	{
		internal string section, key, description;
		internal abstract object BoxedValue { get; }
	}

	public class ConfigEntry<T> : ConfigEntryBase
	{
		/// <summary>
		/// Setting Value here writes nothing; BepInEx saves the file on each set by default.
		/// </summary>
		public T Value { get; set; }
		internal override object BoxedValue => Value;
	}
}
