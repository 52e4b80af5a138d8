/*
 * Verifies what loading the plugin registered. It checks the seven lunar class items in a fixed
 * order, the Inquisitor equipment and its passive buff, the stacking reward buff and language
 * tokens. It also checks the lever skill, the ward prefab and the values written back to the
 * config file.
 */
using System.IO;
using CRClassModule;
using R2API.AssetPlus;
using R2API.Utils;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using Xunit;
using Mod = CRClassModule.ChampionsRingClassModule;

namespace Tests
{
	public class LoadTests
	{
		[Fact]
		public void LoadRegistersItemsEquipmentBuffsSkillWardAndConfig()
		{
			Game.Stage();
			Assert.Equal(new[] { Mod.senselessIndex, Mod.defenseIndex, Mod.daggerIndex, Mod.bandIndex, Mod.buttonIndex, Mod.heraticIndex, Mod.catalystIndex }, Mod.classes);
			Assert.All(Mod.classes, i => Assert.Equal(ItemTier.Lunar, ItemCatalog.GetItemDef(i).tier));
			Assert.Equal(Mod.inquisitorBuffIndex, EquipmentCatalog.GetEquipmentDef(Mod.inquisitorEquipIndex).passiveBuff);
			Assert.True(BuffCatalog.GetBuffDef(Mod.rewardBuffIndex).canStack);
			Assert.Equal("Inquisitor's Mark", Languages.tokens["EQUIP_INQUISITOR_NAME"]);

			// Private fields are read through R2API reflection helpers.
			SkillDef skill = Game.Plugin.GetFieldValue<SkillDef>("buttonDef");
			Assert.Equal("Push the Lever", Languages.tokens[skill.skillNameToken]);
			Assert.Equal(typeof(ButtonState), skill.activationState.stateType);
			Assert.NotNull(skill.icon);

			GameObject ward = Game.Plugin.GetFieldValue<GameObject>("defensePrefab");
			Assert.NotNull(ward.GetComponent<TeamFilter>());
			// The ward prefab keeps its TeamFilter but has no HealingWard and no Spores child
			// under Indicator.
			Assert.Null(ward.GetComponent<HealingWard>());
			Assert.Null(ward.transform.Find("Indicator").Find("Spores"));
			Assert.Equal(Mod.delicateRadius.Value, ward.transform.localScale.x);

			string config = File.ReadAllText(Game.ConfigFile);
			// "True" appears although the seeded file said "true", which shows the config system
			// rewrote the file with all its entries.
			Assert.Contains("Enabled = True", config);
			Assert.Contains("Delicate Defense Armor Amount = -500", config);
			Assert.Contains("Equipment Debuff Time = 12", config);
		}
	}
}
