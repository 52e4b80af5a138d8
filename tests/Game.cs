using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using CRClassModule;
using RoR2;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	// Loads the plugin once per test process through the stand-in loader, its config folder a temporary
	// directory whose config file enables Senseless Shield; each test then gets a fresh stage.
	public static class Game
	{
		public static readonly string ConfigFile = Path.Combine(Path.GetTempPath(), "crclass-" + Guid.NewGuid(), "SyneRel.ChampionsRingClassModule.cfg");
		public static readonly ChampionsRingClassModule Plugin;

		static Game()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
			File.WriteAllText(ConfigFile, "[CR Class Module Config.SenselessShield]\nEnabled = true\n");
			Paths.ConfigPath = Path.GetDirectoryName(ConfigFile);
			Plugin = (ChampionsRingClassModule)Chainloader.LoadPlugin(typeof(ChampionsRingClassModule));
			GameHost.LoadStage("golemplains", "MAP_GOLEMPLAINS_TITLE");
			Loop.Step();
		}

		public static CharacterBody Stage(string scene = "golemplains", string nameToken = "MAP_GOLEMPLAINS_TITLE")
		{
			GameHost.LoadStage(scene, nameToken);
			return GameHost.AddPlayer("Commando");
		}

		// Runs the action with a config value set, then puts the value back.
		public static void With<T>(ConfigEntry<T> entry, T value, Action action)
		{
			T old = entry.Value;
			entry.Value = value;
			try
			{
				action();
			}
			finally
			{
				entry.Value = old;
			}
		}
	}
}
