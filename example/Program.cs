// The host's part, and no more: loads the plugin through the stand-in loader, steps the game, puts a player in,
// gives it the class item named on the command line and prints what the player has become.
using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using CRClassModule;
using R2API.AssetPlus;
using RoR2;
using UnityEngine;

string itemName = args.Length > 0 ? string.Join(" ", args) : "DelicateDefense";
Paths.ConfigPath = Path.Combine(Environment.CurrentDirectory, "config");
Chainloader.LoadPlugin(typeof(ChampionsRingClassModule));
GameHost.LoadStage("golemplains", "MAP_GOLEMPLAINS_TITLE");
Loop.Step();

CharacterBody player = GameHost.AddPlayer("Commando");
int found = ChampionsRingClassModule.classes.FindIndex(i => ItemCatalog.GetItemDef(i).name.Equals(itemName.Replace(" ", "").Replace("'", ""), StringComparison.OrdinalIgnoreCase));
if (found < 0)
{
	Console.WriteLine("No class item named " + itemName + "; the class items are:");
	ChampionsRingClassModule.classes.ForEach(i => Console.WriteLine("  " + ItemCatalog.GetItemDef(i).name));
	return 1;
}
player.inventory.GiveItem(ChampionsRingClassModule.classes[found], 1);
Loop.Step();

Console.WriteLine("Title:  " + Util.GetBestBodyName(player.gameObject));
Console.WriteLine("Health: " + player.healthComponent.health + " / " + player.maxHealth);
Console.WriteLine("Armor:  " + player.armor);
Console.WriteLine("Skills: " + SkillName(player.skillLocator.utility) + ", " + SkillName(player.skillLocator.special));
Console.WriteLine("Config: " + Path.Combine(Paths.ConfigPath, "SyneRel.ChampionsRingClassModule.cfg"));
return 0;

static string SkillName(GenericSkill skill) => Languages.tokens.TryGetValue(skill.skillDef.skillNameToken, out string text) ? text : skill.skillDef.skillNameToken;
