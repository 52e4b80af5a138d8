/*
 * Adds a set of class items, an inquisitor elite and a reward buff, and changes game behavior
 * through hooks that are all attached once in Awake. The constructor registers a network message.
 * Awake then loads the embedded asset bundle, runs the item, elite and buff init methods that fill
 * the static indices, and attaches hooks that read those indices and the static config entries on
 * every call. Start builds the ward prefab and the skill definition, which the stat and inventory
 * hooks later instantiate or assign. State shared between hooks lives in fields, such as the class
 * list, the tracked wards, and the one-shot flag that carries a prepared option list from the
 * command cube hook into SetOptionsServer.
 */
using BepInEx;
using BepInEx.Configuration;
using EntityStates;
using R2API;
using R2API.AssetPlus;
using R2API.Networking;
using R2API.Networking.Interfaces;
using R2API.Utils;
using RoR2;
using RoR2.Orbs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using RoR2.Skills;
using HG;

namespace CRClassModule
{
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]


    //R2API dependency list
    [R2APISubmoduleDependency(nameof(CommandHelper))]
    [R2APISubmoduleDependency(nameof(EliteAPI))]
    [R2APISubmoduleDependency(nameof(BuffAPI))]
    [R2APISubmoduleDependency(nameof(PrefabAPI))]

    [BepInPlugin("com.SyneRel.ChampionsRingClassModule", "ChampionsRingClassModule", "1.0.16")]

    public partial class ChampionsRingClassModule : BaseUnityPlugin
    {
        /// <summary>
        /// Bound values below are read from this file when the class is first used. The second
        /// argument asks ConfigFile to save on creation, so a missing file is written out with the
        /// defaults.
        /// </summary>
        public static ConfigFile CustomConfigFile = new ConfigFile(Paths.ConfigPath + "\\SyneRel.ChampionsRingClassModule.cfg", true);


        /// <summary>
        /// RecalculateStats uses this as the base max health for Senseless holders and halves it
        /// with integer division in two branches. The default 2 halves to 1, and an odd value such
        /// as 3 also halves to 1.
        /// </summary>
        public static ConfigEntry<int> senselessBaseHP = CustomConfigFile.Bind<int>("CR Class Module Config.SenselessShield", "Senseless Shield base health", 2, "Base hp");
        public static ConfigEntry<float> senselessBaseRegen = CustomConfigFile.Bind<float>("CR Class Module Config.SenselessShield", "Senseless Shield base regen", 0.1f, "Base regen");
        /// <summary>
        /// TakeDamage compares combinedHealth against this value + 1 (2 at the default), and
        /// RecalculateStats against the value itself. Each adds a 0.2 second buff when health is at
        /// or under its threshold.
        /// </summary>
        public static ConfigEntry<int> senselessVoidLow = CustomConfigFile.Bind<int>("CR Class Module Config.SenselessShield", "Senseless Shield void protection", 1, "Void damage drains hp to this value and stops");
        /// <summary>
        /// Multiplies the summed healing-item tally before it is truncated to an int. For example,
        /// 4 counted items × 0.25 = 1 extra max health, while 3 × 0.25 = 0.75 truncates to 0.
        /// </summary>
        public static ConfigEntry<float> senselessHealthMult = CustomConfigFile.Bind<float>("CR Class Module Config.SenselessShield", "Senseless Shield health multiplier", 0.25f, "Multiplier for health items");
        /// <summary>
        /// Off by default. When false, Awake skips ItemInitShield and senselessIndex keeps its
        /// default value, which is why every Senseless branch also tests this flag.
        /// </summary>
        public static ConfigEntry<bool> enableSenseless = CustomConfigFile.Bind<bool>("CR Class Module Config.SenselessShield", "Enabled", false, "Set to true to enable Senseless Shield");

        /// <summary>
        /// Written straight into the armor property on every stat recalculation, replacing the
        /// armor orig computed rather than adding to it.
        /// </summary>
        public static ConfigEntry<int> delicateArmor = CustomConfigFile.Bind<int>("CR Class Module Config.DelicateDefense", "Delicate Defense Armor Amount", -500, "The static armor value for delicate defense users");
        /// <summary>
        /// Checked each server FixedUpdate together with the active scene name "arena". When both
        /// hold, in-range teammates also get the buff cast to index 47 for 2 seconds.
        /// </summary>
        public static ConfigEntry<bool> delicateSafeZone = CustomConfigFile.Bind<bool>("CR Class Module Config.DelicateDefense", "Delicate Defense Apply Safe Zone", true, "Apply SafeZone buff while in Void Fields");
        public static ConfigEntry<float> delicateRadius = CustomConfigFile.Bind<float>("CR Class Module Config.DelicateDefense", "Delicate Defense Radius", 10f, "Radius of healing and buff effect");
        /// <summary>
        /// FixedUpdate heals each in-range teammate by delicateHealFrac / 60 of their health per
        /// tick. The default 0.035 gives about 0.000583 per tick, which sums to the configured
        /// fraction each second at 60 ticks per second.
        /// </summary>
        public static ConfigEntry<float> delicateHealFrac = CustomConfigFile.Bind<float>("CR Class Module Config.DelicateDefense", "Delicate Defense Healing Amount", 0.035f, "Fraction of health to heal per second");
        /// <summary>
        /// Stored as a raw BuffIndex, so the config file holds the enum value. Each in-range
        /// teammate receives this buff for 2 seconds, re-added every server tick.
        /// </summary>
        public static ConfigEntry<BuffIndex> delicateBuffType = CustomConfigFile.Bind<BuffIndex>("CR Class Module Config.DelicateDefense", "Delicate Defense Buff Type", (BuffIndex)1, "What buff the area gives");

        /// <summary>
        /// Computed once when the static fields initialise, so later edits to delicateRadius do not
        /// change it. The default radius 10 gives 100, which is compared against squared distances.
        /// </summary>
        public static float delicateSqrRadius = delicateRadius.Value * delicateRadius.Value; //used to not have to re-multiply radius


        /// <summary>
        /// Percent chance passed to Util.CheckRoll in TakeDamage, together with the holder's master
        /// luck. A successful roll rejects the whole hit.
        /// </summary>
        public static ConfigEntry<float> daggerBlockChance = CustomConfigFile.Bind<float>("CR Class Module Config.DistortedDagger", "Distorted Dagger block chance", 30f, "Chance to negate incoming damage");
        /// <summary>
        /// Rolled only when the block roll fails. The holder's luck is negated for this roll, so
        /// good luck lowers the shatter chance just as it raises the block chance.
        /// </summary>
        public static ConfigEntry<float> daggerShatterChance = CustomConfigFile.Bind<float>("CR Class Module Config.DistortedDagger", "Distorted Dagger shatter chance", 5f, "Chance for incoming damage to insta-kill if it is not blocked");


        /// <summary>
        /// This is a divisor, not a fraction: the band's self-hit deals combinedHealth / this
        /// value. The default 3 costs a third of current combined health, for example 100 out of
        /// 300.
        /// </summary>
        public static ConfigEntry<float> bandSelfDamage = CustomConfigFile.Bind<float>("CR Class Module Config.ForgottenBand", "Forgotten Band Self Damage", 3f, "Fraction of current health Forgot Band consumes");
        /// <summary>
        /// Passed as the coefficient to Util.OnHitProcDamage, together with the triggering hit's
        /// damage and the attacker's base damage, to size the lightning strike.
        /// </summary>
        public static ConfigEntry<float> bandDamageMult = CustomConfigFile.Bind<float>("CR Class Module Config.ForgottenBand", "Forgotten Band Damage Coificient", 5f, "How much damage band does");
        /// <summary>
        /// Proc coefficient given to the lightning orb that a band trigger queues.
        /// </summary>
        public static ConfigEntry<float> bandProc = CustomConfigFile.Bind<float>("CR Class Module Config.ForgottenBand", "Forgotten Band Proc Coificient", 0.75f, "How likely the lightning is to activate other items");

        /// <summary>
        /// Becomes baseRechargeInterval of the skill built in Start, so a changed value only
        /// applies when Start runs.
        /// </summary>
        public static ConfigEntry<float> machineCooldown = CustomConfigFile.Bind<float>("CR Class Module Config.AimlessAutomation", "Aimless Automation Cooldown", 20f, "How long it takes for Push the Lever to cooldown");
        /// <summary>
        /// When true, OnInventoryChanged sets and unsets the same override on the utility slot as
        /// on the special slot. When false, this plugin never touches the utility slot.
        /// </summary>
        public static ConfigEntry<bool> changeUtility = CustomConfigFile.Bind<bool>("CR Class Module Config.AimlessAutomation", "Aimless Automation utility", true, "Also replace your utility skill");
        public static ConfigEntry<int> machineFireworks = CustomConfigFile.Bind<int>("CR Class Module Config.AimlessAutomation", "Aimless Automation Bonus Fireworks", 5, "How many additional fireworks to count when using Automaton");
        public static ConfigEntry<int> machinePolyp = CustomConfigFile.Bind<int>("CR Class Module Config.AimlessAutomation", "Aimless Automation Bonus Polyp", 5, "How many additional polyp to count when using Automaton");
        public static ConfigEntry<bool> itemInheritence = CustomConfigFile.Bind<bool>("CR Class Module Config.AimlessAutomation", "Aimless Automation Item Inheritence", true, "Squids inherit your items");


        public static ConfigEntry<int> emblemKills = CustomConfigFile.Bind<int>("CR Class Module Config.HereticEmblem", "Heratic Emblem kills", 2, "How many kills it takes to spawn an inquisitor");
        /// <summary>
        /// RecalculateStats multiplies damage by this value for any body holding the inquisitor
        /// buff. That includes killers who were given the buff after slaying an inquisitor.
        /// </summary>
        public static ConfigEntry<int> inquisitorPower = CustomConfigFile.Bind<int>("CR Class Module Config.HereticEmblem", "Inquisitor Damage Multiplier", 5, "How powerful inquisitors are.");
        public static ConfigEntry<float> spawnTimer = CustomConfigFile.Bind<float>("CR Class Module Config.HereticEmblem", "Inquisitor Timer", 400f, "How long between inquisitor spawns, while you have enough multikills");
        /// <summary>
        /// Added to damage once per reward-buff stack, after the inquisitor multiplier. For
        /// example, base 12 with the inquisitor buff and 2 reward stacks gives 12 × 5 + 2 × 20 =
        /// 100.
        /// </summary>
        public static ConfigEntry<float> rewardPower = CustomConfigFile.Bind<float>("CR Class Module Config.HereticEmblem", "Reward Buff Damage", 20f, "How powerful the reward buff is.");
        /// <summary>
        /// Duration in seconds of each reward stack granted when a heretic holder kills an
        /// inquisitor.
        /// </summary>
        public static ConfigEntry<float> rewardLength = CustomConfigFile.Bind<float>("CR Class Module Config.HereticEmblem", "Reward Buff Duration", 90f, "How long the reward buff lasts.");

        /// <summary>
        /// Applied as a factor on orig's equipment cooldown scale. A scale of 1 becomes 0.8, so a
        /// 60 second cooldown becomes 48 seconds.
        /// </summary>
        public static ConfigEntry<float> catalystMult = CustomConfigFile.Bind<float>("CR Class Module Config.CatalystOfTheCrushed", "Equipment Cooldown Multiplier", 0.8f, "How much to reduce equipment cooldowns to");
        /// <summary>
        /// Seconds of the buff added to catalyst holders each time the server reports an equipment
        /// activation.
        /// </summary>
        public static ConfigEntry<float> catalystDebuff = CustomConfigFile.Bind<float>("CR Class Module Config.CatalystOfTheCrushed", "Equipment Debuff Time", 12f, "How long you recieve the deathmark debuff when your equipment recharges");





        /// <summary>
        /// A list of all the item indecies of the class items. Usefull for counting ammo or other mode of class check.
        /// </summary>
        public static List<ItemIndex> classes = new List<ItemIndex>();

        /// <summary>
        /// The item index for the senseless shield item, if enabled.
        /// </summary>
        public static ItemIndex senselessIndex;

        /// <summary>
        /// The item index for the delicate defense item.
        /// </summary>
        public static ItemIndex defenseIndex;

        /// <summary>
        /// The item index for the distorted dagger item
        /// </summary>
        public static ItemIndex daggerIndex;

        /// <summary>
        /// The item index for the forgotten band item
        /// </summary>
        public static ItemIndex bandIndex;

        /// <summary>
        /// The item index for the aimless automatiom item
        /// </summary>
        public static ItemIndex buttonIndex;

        /// <summary>
        /// The item index for the heratic's emblem item
        /// </summary>
        public static ItemIndex heraticIndex;

        /// <summary>
        /// The item index for the catalyst of the crushed item
        /// </summary>
        public static ItemIndex catalystIndex;

        /// <summary>
        /// The equipment index for the inquisitor equipment
        /// </summary>
        public static EquipmentIndex inquisitorEquipIndex;

        /// <summary>
        /// The buff index for the inquisitor elite
        /// </summary>
        public static BuffIndex inquisitorBuffIndex;

        /// <summary>
        /// The elite index for the inquisitor elite
        /// </summary>
        public static EliteIndex inquisitorEliteIndex;

        /// <summary>
        /// The buff index for the proof of inquisitions buff
        /// </summary>
        public static BuffIndex rewardBuffIndex;

        /// <summary>
        /// Generic item display
        /// </summary>
        public static GameObject itemDisplayShield;

        /// <summary>
        /// Generic item display
        /// </summary>
        public static GameObject itemDisplayDefense;

        /// <summary>
        /// Generic item display
        /// </summary>
        public static GameObject itemDisplayDagger;

        /// <summary>
        /// Generic item display
        /// </summary>
        public static GameObject itemDisplayEmblem;

        /// <summary>
        /// Generic item display
        /// </summary>
        public static GameObject itemDisplayBand;

        /// <summary>
        /// Generic item display
        /// </summary>
        public static GameObject itemDisplayCatalyst;

        /// <summary>
        /// Generic item display
        /// </summary>
        public static GameObject itemDisplayMachine;

        /// <summary>
        /// Generic item display
        /// </summary>
        public static GameObject itemDisplayInquisitorEmblem;

        /// <summary>
        /// The material used for the iridecent overlay of the band
        /// </summary>
        private Material bandDisplay;

        /// <summary>
        /// The skill definition for Aimless Automation
        /// </summary>
        private SkillDef buttonDef;

        /// <summary>
        /// The pickup display for the band
        /// </summary>
        private GameObject bandPickupDisplay;

        /// <summary>
        /// The precontructed spore wards placed by delicate defenses
        /// </summary>
        private GameObject defensePrefab;

        /// <summary>
        /// The option list preserved for the command cube.
        /// </summary>
        public static PickupPickerController.Option[] perservedList;

        /// <summary>
        /// Tell the script to preserve the button list
        /// </summary>
        public static bool perserve = false;


        /// <summary>
        /// Register the custom message
        /// </summary>
        public ChampionsRingClassModule()
        {
            // Registering in the constructor happens before Awake, and so before any hook can send
            // or receive this message type.
            NetworkingAPI.RegisterMessageType<ButtonNetworkMessage>();
        }




        /// <summary>
        /// The main awake event.
        /// </summary>
        public void Awake()
        {
            // The asset bundle is read from a resource embedded in the plugin assembly.
            using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ChampionsRingClassModule.crclassmod"))
            {

                var bundle = AssetBundle.LoadFromStream(resourceStream);
                // The "@ChampionsRingClassModule" prefix registered here is what lets every later
                // Resources.Load path that starts with it resolve into this bundle. This must
                // therefore happen before the init methods and hooks load any assets.
                var provider = new AssetBundleResourcesProvider("@ChampionsRingClassModule", bundle);
                ResourcesAPI.AddProvider(provider);
            }

            // When disabled, the shield item is never registered, so senselessIndex stays at its
            // default value.
            if (enableSenseless.Value)
            {
                ItemInitShield();
            }
            ItemInitDefense();

            ItemInitDagger();

            ItemInitBand();

            ItemInitMachine();

            ItemInitHeratic();

            ItemInitCatalyst();

            // Runs after the item inits. It sets inquisitorEquipIndex and inquisitorBuffIndex,
            // which the name, death, stat and overlay hooks read.
            EliteInitInquisitor();

            BuffInitReward();


            //debug: print list of classes
            Debug.Log("CRClassModule - Class list:");
            // Runs after every init call, so the log lists whatever those calls placed in classes,
            // one line per index.
            for (int i = 0; i < classes.Count; i++)
            {
                Debug.Log(classes[i].ToString());
            }


                //
                //      Code for name prepend
                //
                //This code controls the names of entities. I.E. Item classes only show when on someone

                On.RoR2.Util.GetBestBodyName += (orig, gameObject) =>
            {

                // Starts from the game's own name and adds at most one class label, checked in
                // this fixed order, so a body holding two class items is named after the earlier
                // one. The Inquisitor prefix is added on top independently; a heretic holder with
                // the buff becomes "Inquisitor Heretic X".
                string result = orig(gameObject);
                if (gameObject)
                {
                    CharacterBody body = gameObject.GetComponent<CharacterBody>();
                    // A null name from orig skips all labels and is returned unchanged.
                    if (body && result != null)
                    {
                        if (body && body.inventory)
                        {
                            if (body.inventory.GetItemCount(heraticIndex) > 0)
                            {
                                result = "Heretic " + result;
                            }
                            else if (body.inventory.GetItemCount(senselessIndex) > 0 && enableSenseless.Value)
                            {
                                result = "Senseless " + result;
                            }
                            else if (body.inventory.GetItemCount(defenseIndex) > 0)
                            {
                                result = "Delicate " + result;
                            }
                            else if (body.inventory.GetItemCount(bandIndex) > 0)
                            {
                                result = "Primordial " + result;
                            }
                            else if (body.inventory.GetItemCount(catalystIndex) > 0)
                            {
                                result = "Shattered " + result;
                            }
                            else if (body.inventory.GetItemCount(daggerIndex) > 0)
                            {
                                result = "Warped " + result;
                            }
                            else if (body.inventory.GetItemCount(buttonIndex) > 0)
                            {
                                // The automation item appends a suffix instead of a prefix, so
                                // with the inquisitor buff the result reads "Inquisitor X, the
                                // Pusher of Buttons".
                                result = result + ", the Pusher of Buttons";
                            }
                        }
                        if (body.HasBuff(inquisitorBuffIndex))
                        {
                            result = "Inquisitor " + result;
                        }
                    }
                }
                return result;
            };


            //
            //      Code for class items
            //
            //This bit of code keeps a single class item per player and keeps class items out of chests and shops

            On.RoR2.Inventory.GiveItem += (orig, self, item, amount) =>
            {
                // Only lunar-tier items are compared against classes. Any other tier goes straight
                // to orig.
                if (ItemCatalog.GetItemDef(item).tier == ItemTier.Lunar)
                {
                    for (int i = 0; i < classes.Count; i++)
                    {
                        if (classes[i] == item)
                        {
                            // Removes every class item, including the one being given, before orig
                            // adds the new amount. Holding 2 daggers and picking up a band leaves
                            // 1 band and 0 daggers. Picking up another dagger instead resets the
                            // count to 1 rather than raising it to 3.
                            for (int j = 0; j < classes.Count; j++)
                            {
                                self.RemoveItem(classes[j], self.GetItemCount(classes[j]));
                            }
                            break;
                        }
                    }
                }
                orig(self, item, amount);
            };

            On.RoR2.ChestBehavior.RollItem += (orig, self) =>
            {
                orig(self);
                // The rolled pickup is read back through reflection from the private dropPickup
                // field that orig sets.
                PickupIndex drop = self.GetFieldValue<PickupIndex>("dropPickup");
                bool done = true;
                for (int i = 0; i < classes.Count; i++)
                {
                    if (classes[i] == drop.itemIndex)
                    {
                        done = false;
                        break;
                    }
                }
                // Calls orig again and re-reads dropPickup until the result is not one of the
                // class items.
                while (!done)
                {
                    orig(self);
                    drop = self.GetFieldValue<PickupIndex>("dropPickup");
                    done = true;
                    for (int i = 0; i < classes.Count; i++)
                    {
                        if (classes[i] == drop.itemIndex)
                        {
                            done = false;
                            break;
                        }
                    }
                }
            };

            On.RoR2.ShopTerminalBehavior.SetPickupIndex += (orig, self, index, hidden) =>
            {
                // accept stays true when the index is not a class item, and then orig runs and
                // takes it.
                bool accept = true;
                for (int i = 0; i < classes.Count; i++)
                {
                    if (classes[i] == index.itemIndex)
                    {
                        accept = false;
                        break;
                    }
                }
                if (accept)
                {
                    orig(self, index, hidden);
                }
                else
                {
                    // Instead of storing the class item, the terminal is asked to generate a
                    // different pickup on the server.
                    self.GenerateNewPickupServer();
                }
            };


            //
            //      Code for heretic's emblem
            //
            //This code rewards the player for defeating an inquisitor.

            //after enemy death
            On.RoR2.GlobalEventManager.OnCharacterDeath += (orig, self, damageReport) =>
            {
                // orig runs first, so the game's death handling finishes before the rewards below
                // are added.
                orig(self, damageReport);
                CharacterBody victim = damageReport.victimBody;
                CharacterMaster attacker = damageReport.attackerMaster;
                // Only kills of a body carrying the inquisitor buff, by a master that has both an
                // inventory and a live body, grant rewards.
                if (victim && attacker && victim.HasBuff(inquisitorBuffIndex) && attacker.inventory && attacker.GetBody())
                {
                    if (victim)
                    {
                        if (victim.HasBuff(inquisitorBuffIndex))
                        {

                            if (attacker.inventory.GetItemCount(heraticIndex) > 0)
                            {
                                // Each qualifying kill adds one timed stack of the stackable
                                // reward buff. RecalculateStats then raises damage by rewardPower
                                // for each stack still active.
                                attacker.GetBody().AddTimedBuff(rewardBuffIndex, rewardLength.Value);
                            }
                            // Counts the item cast to index 69; its stacks lengthen the inquisitor
                            // buff given to the killer.
                            int multiKillItems = attacker.inventory.GetItemCount((ItemIndex)69);
                            if (multiKillItems > 0)
                            {
                                // With 2 of those items the killer gets 13 seconds of the
                                // inquisitor buff, and with it the damage multiplier and name
                                // prefix that the other hooks apply.
                                attacker.GetBody().AddTimedBuff(inquisitorBuffIndex, 3 + (5 * multiKillItems)); //3 second buff duration + 5 seconds each frenzy item.
                            }
                            int emblems = attacker.inventory.GetItemCount((ItemIndex)70);
                            if (emblems > 0)
                            {
                                // The buff cast to index 29 lasts 4 seconds per stack of the item
                                // cast to index 70, so 3 stacks give 12 seconds.
                                attacker.GetBody().AddTimedBuff((BuffIndex)29, emblems * 4);
                            }
                        }
                    }
                }
            };

            On.RoR2.CharacterBody.RecalculateStats += (orig, self) =>
            {
                // Current pools are captured before orig so the Senseless branch can put them
                // back, then clamp them to the new maxima computed below.
                float old_hp = self.healthComponent.health;
                float old_shield = self.healthComponent.shield;
                float old_barrier = self.healthComponent.barrier;
                orig(self);
                if (self.inventory)
                {
                    //sense
                    if (enableSenseless.Value && self.inventory.GetItemCount(senselessIndex) > 0)
                    {
                        self.healthComponent.health = old_hp;
                        self.healthComponent.shield = old_shield;
                        self.healthComponent.barrier = old_barrier;
                        // GetItemCount returns an int, so the two halved counts use integer
                        // division. For example, 3 of the item at index 33 add 1, not 1.5.
                        float heals = self.inventory.GetItemCount((ItemIndex)92); //bear
                        heals += self.inventory.GetItemCount((ItemIndex)93); //predatory
                        heals += self.inventory.GetItemCount((ItemIndex)33) / 2; //feather
                        heals += self.inventory.GetItemCount((ItemIndex)52) / 2; //scythe
                        float regen = 0;
                        // Integer division runs before the 0.2 factor, so 1 stack gives 0 regen
                        // and 2 or 3 stacks give 0.2.
                        regen += (self.inventory.GetItemCount((ItemIndex)52) / 2) * 0.2f;
                        // This Heal call passes through this plugin's Heal hook, which turns any
                        // heal for a Senseless holder into 0.5 with the regen flag off.
                        if (self.HasBuff((BuffIndex)46) && NetworkServer.active)
                        {
                            self.healthComponent.Heal(0.5f, default(ProcChainMask), true);
                        }
                        // Looks up another plugin's GUID in the loaded-plugin table. Only when
                        // that plugin is present is the item at index 123 counted and the extra
                        // server-side heal applied.
                        if (BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("com.ThinkInvisible.ClassicItems"))
                        {
                            heals += (self.inventory.GetItemCount((ItemIndex)123) / 2); //bisect
                            if (NetworkServer.active)
                            {
                                self.healthComponent.Heal(0.5f, default(ProcChainMask), true);
                            }
                        }
                        // Example: 2 + 1 + 1 counted items × 0.25 = 1.0, which is later added to
                        // senselessBaseHP after truncation to an int.
                        heals *= senselessHealthMult.Value;
                        if (self.inventory.GetItemCount((ItemIndex)49) > 0) //neanderthal
                        {
                            // The stat properties are written through R2API's reflection helper.
                            // This branch pins max health to 1 and moves the rest into shield. For
                            // example, base 2 with 0 of index 29 and 3 of index 49 gives shield 2
                            // − 1 + 0 + 3 × 1 = 4.
                            self.SetPropertyValue<float>("maxHealth", 1f);
                            self.SetPropertyValue<float>("maxShield", senselessBaseHP.Value - 1 +
                                self.inventory.GetItemCount((ItemIndex)29)
                                + self.inventory.GetItemCount((ItemIndex)49) * (senselessBaseHP.Value / 2));
                        }
                        else if (self.HasBuff((BuffIndex)28)) //golden gun
                        {
                            // Splits the pool between health and shield. Base 2 with 4 heals gives
                            // 1 + 2 = 3 health, and 3 shield plus the index-29 count.
                            self.SetPropertyValue<float>("maxHealth", (senselessBaseHP.Value / 2) + (int)(heals / 2));
                            self.SetPropertyValue<float>("maxShield", (senselessBaseHP.Value / 2) + (int)(heals / 2) + self.inventory.GetItemCount((ItemIndex)29));
                        }
                        else
                        {
                            // Default case: all scaled healing goes into health, and shield comes
                            // only from the index-29 item count. For example, base 2 with 1.0
                            // heals gives 3 health.
                            self.SetPropertyValue<float>("maxHealth", senselessBaseHP.Value + (int)heals);
                            self.SetPropertyValue<float>("maxShield", self.inventory.GetItemCount((ItemIndex)29));
                        }
                        if (self.HasBuff((BuffIndex)31)) //rose buckler
                        {
                            // Doubles whatever the preceding branch set, for both health and
                            // shield.
                            self.SetPropertyValue<float>("maxHealth", self.maxHealth * 2f);
                            self.SetPropertyValue<float>("maxShield", self.maxShield * 2f);
                        }
                        // The barrier cap equals max health plus max shield, so 3 health and 0
                        // shield give a cap of 3.
                        self.SetPropertyValue<float>("maxBarrier", self.maxShield + self.maxHealth);
                        self.SetPropertyValue<float>("regen", senselessBaseRegen.Value + regen);
                        // Clamping after the new maxima keeps the restored pools inside them.
                        // Barrier is capped at current health plus shield, not at the maxima.
                        self.healthComponent.shield = Mathf.Clamp(self.healthComponent.shield, 0f, self.maxShield);
                        self.healthComponent.health = Mathf.Clamp(self.healthComponent.health, 0f, self.maxHealth);
                        self.healthComponent.barrier = Mathf.Clamp(self.healthComponent.barrier, 0f, self.healthComponent.health + self.healthComponent.shield);
                        // The short buff is added again on every recalculation while at or under
                        // the threshold.
                        if (self.healthComponent.combinedHealth <= senselessVoidLow.Value)
                        {
                            self.AddTimedBuff((BuffIndex)47, 0.2f);
                        }
                    }

                    if (self.inventory.GetItemCount(defenseIndex) > 0)
                    {

                        // Overwrites the armor computed by orig with the fixed config value on
                        // every recalculation.
                        self.SetPropertyValue<float>("armor", delicateArmor.Value);
                        //healing circle
                        if (ComponentTracker.FindDesc(self.GetInstanceID(), "defenseHealingWard") == null)
                        {

                            // One ward exists per body, keyed by the body's instance ID and the
                            // description string. defensePrefab is built in Start, so this expects
                            // Start to have run.
                            GameObject wardPrefabInstance = Instantiate(defensePrefab, self.footPosition, Quaternion.identity);

                            // The ward's TeamFilter takes the holder's team. Parenting the ward to
                            // the body makes it a child that moves and is destroyed with the body.
                            wardPrefabInstance.GetComponent<TeamFilter>().teamIndex = self.teamComponent.teamIndex;

                            wardPrefabInstance.transform.parent = self.transform;

                            // This tracker entry is what FindDesc finds here, in FixedUpdate and
                            // in the removal branch below.
                            ComponentTracker.instances.Add(new ComponentTracker(self.GetInstanceID(), wardPrefabInstance, "defenseHealingWard"));

                            Debug.Log("CR Class Module - added mushroomward " + wardPrefabInstance.ToString() + "to the component tracker");
                        } //else mushroom ward already exists

                    }
                    else
                    {
                        //remove
                        if (ComponentTracker.FindDesc(self.GetInstanceID(), "defenseHealingWard") != null)
                        {
                            // Reached when a body that still has a tracked ward no longer holds
                            // the item.
                            ComponentTracker.DestroyDesc(self.GetInstanceID(), "defenseHealingWard");
                            Debug.Log("CR Class Module - removed mushroom wards");
                        }
                    }
                }


                //emblem
                if (self.HasBuff(inquisitorBuffIndex))
                {
                    // The multiplier is applied first and the flat per-stack reward bonus is added
                    // after, so the bonus itself is not multiplied.
                    self.SetPropertyValue<float>("damage", self.damage * inquisitorPower.Value);
                }
                if (self.HasBuff(rewardBuffIndex))
                {
                    self.SetPropertyValue<float>("damage", self.damage + (rewardPower.Value * self.GetBuffCount(rewardBuffIndex)));
                }
            };

            On.RoR2.CharacterBody.FixedUpdate += (orig, self) =>
            {
                orig(self);
                // Ward movement, buffs and healing are applied only on the server.
                if (NetworkServer.active)
                {
                    //networked only code
                    if (self.inventory)
                    {
                        if (self.inventory.GetItemCount(defenseIndex) > 0)
                        {
                            //heal
                            if (ComponentTracker.FindDesc(self.GetInstanceID(), "defenseHealingWard") != null)
                            {
                                bool isvoid = delicateSafeZone.Value && SceneManager.GetActiveScene().name == "arena";
                                GameObject ward = ComponentTracker.FindDesc(self.GetInstanceID(), "defenseHealingWard");
                                // The ward is moved to the feet every tick as well as being
                                // parented, so its position follows footPosition rather than the
                                // body's origin.
                                ward.transform.position = self.footPosition;
                                IEnumerable<TeamComponent> team = TeamComponent.GetTeamMembers(self.teamComponent.teamIndex);

                                foreach (TeamComponent teammate in team)
                                {
                                    // Compares each teammate's squared distance to the holder's
                                    // feet with delicateSqrRadius. With radius 10, a teammate 9
                                    // units away (81) counts and one 11 units away (121) does not.
                                    // The holder is on the same team and is tested the same way.
                                    if ((teammate.transform.position - self.footPosition).sqrMagnitude <= delicateSqrRadius)
                                    {
                                        CharacterBody buffed = teammate.GetComponent<CharacterBody>();
                                        if (buffed)
                                        {
                                            if (isvoid)
                                            {
                                                buffed.AddTimedBuff((BuffIndex)47, 2f);
                                            }
                                            // Both buffs last 2 seconds and are re-added on every
                                            // tick in range, so they keep going while a teammate
                                            // stays near and run out shortly after they leave.
                                            buffed.AddTimedBuff(delicateBuffType.Value, 2f);
                                            if (buffed.healthComponent)
                                            {
                                                buffed.healthComponent.HealFraction(delicateHealFrac.Value / 60f, default(ProcChainMask));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            };

            On.RoR2.CharacterBody.OnInventoryChanged += (orig, self) =>
            {

                orig(self);
                // AddItemBehavior keeps an EmblemBehavior on the body while the heretic count is
                // above 0 and removes it at 0.
                self.AddItemBehavior<EmblemBehavior>(self.inventory.GetItemCount(heraticIndex));
                if (self.skillLocator)
                {
                    if (self.skillLocator.special)
                    {
                        if (self.inventory.GetItemCount(buttonIndex) > 0)
                        {
                            // The plugin instance is the override source, so the Set and Unset
                            // calls made on each inventory change pair up. While the automation
                            // item is held, the slot's skill is replaced by buttonDef.
                            self.skillLocator.special.SetSkillOverride(this, buttonDef, GenericSkill.SkillOverridePriority.Replacement);

                        }
                        else
                        {
                            self.skillLocator.special.UnsetSkillOverride(this, buttonDef, GenericSkill.SkillOverridePriority.Replacement);
                        }
                    }
                    if (changeUtility.Value)
                    {
                        if (self.skillLocator.utility)
                        {
                            if (self.inventory.GetItemCount(buttonIndex) > 0)
                            {
                                self.skillLocator.utility.SetSkillOverride(this, buttonDef, GenericSkill.SkillOverridePriority.Replacement);

                            }
                            else
                            {
                                self.skillLocator.utility.UnsetSkillOverride(this, buttonDef, GenericSkill.SkillOverridePriority.Replacement);
                            }
                        }
                    }

                }
            };


            On.RoR2.GlobalEventManager.OnHitEnemy += (orig, self, damageInfo, target) =>
            {
                // oneShot carries into the post-orig block the fact that a band strike fired
                // before orig. There it forces the buff-61 swap and blocks buff 61 from being
                // re-added on the same hit.
                bool oneShot = false;
                try
                {
                    CharacterBody attacker = damageInfo.attacker.GetComponent<CharacterBody>();
                    if (attacker && target.GetComponent<CharacterBody>())
                    {
                        if (attacker.inventory.GetItemCount(bandIndex) > 0)
                        {
                            if (attacker.HasBuff((BuffIndex)61))
                            {
                                //sap ban

                                if (((damageInfo.damage / attacker.damage) >= 4f))
                                {
                                    List<HurtBox> targets = HG.CollectionPool<HurtBox, List<HurtBox>>.RentCollection();
                                    ProcChainMask procs = damageInfo.procChainMask;
                                    // The strike's chain carries proc type 12, and its damage
                                    // color is Item. Both are checked in the buff-62 branch below,
                                    // so the strike does not remove those stacks.
                                    procs.AddProc((ProcType)12);
                                    LightningStrikeOrb arcOrb = new LightningStrikeOrb
                                    {
                                        attacker = attacker.gameObject,
                                        damageColorIndex = RoR2.DamageColorIndex.Item,
                                        damageValue = Util.OnHitProcDamage(damageInfo.damage, attacker.damage, bandDamageMult.Value),
                                        isCrit = Util.CheckRoll(attacker.crit, attacker.master),
                                        procChainMask = procs,
                                        procCoefficient = bandProc.Value,
                                        target = Util.FindBodyMainHurtBox(target.GetComponent<CharacterBody>()),
                                        teamIndex = TeamComponent.GetObjectTeam(attacker.gameObject)
                                    };
                                    // After the orb is queued, the attacker takes combinedHealth /
                                    // bandSelfDamage as non-lethal, armor-bypassing damage. With
                                    // 300 combined health and the default 3, that is 100.
                                    OrbManager.instance.AddOrb(arcOrb);
                                    //damage
                                    attacker.healthComponent.TakeDamage(new DamageInfo
                                    {
                                        damage = attacker.healthComponent.combinedHealth / bandSelfDamage.Value,
                                        position = attacker.corePosition,
                                        damageColorIndex = RoR2.DamageColorIndex.Default,
                                        damageType = DamageType.NonLethal | DamageType.BypassArmor
                                    });
                                    oneShot = true;
                                    //consume expired pulse
                                }
                            }
                            else if (attacker.HasBuff((BuffIndex)62))
                            {
                                // An ordinary damaging hit that is not itself a band strike
                                // removes one stack of buff 62. Attacking therefore shortens the
                                // wait before buff 61 can return.
                                if (damageInfo.procCoefficient > 0 && damageInfo.damage > 0 && !damageInfo.procChainMask.HasProc((ProcType)12) && damageInfo.damageColorIndex != RoR2.DamageColorIndex.Item && !oneShot)
                                {
                                    attacker.RemoveBuff((BuffIndex)62);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The exception is logged and swallowed so that orig below still runs.
                    Debug.Log("CRClassModule - Error in OnHitEnemy: " + e.ToString());
                }



                // orig runs between the two blocks. The pre-orig block sees buff 61 before the
                // swap, and the post-orig block performs the swap.
                orig(self, damageInfo, target);
                try
                {
                    CharacterBody attacker = damageInfo.attacker.GetComponent<CharacterBody>();
                    if (attacker && target.GetComponent<CharacterBody>())
                    {
                        if (attacker.inventory.GetItemCount(bandIndex) > 0)
                        {
                            if ((damageInfo.damage / attacker.damage) >= 4f || oneShot)
                            {
                                //expire band pulse
                                if (attacker.HasBuff((BuffIndex)61))
                                {
                                    attacker.RemoveBuff((BuffIndex)61);

                                    // Adds ten stacks of buff 62 with durations of 1 to 10
                                    // seconds. One stack expires each second, and the last after
                                    // 10 seconds, unless hits remove them earlier.
                                    for (int i = 1; i <= 10; i++)
                                    {
                                        attacker.AddTimedBuff((BuffIndex)62, i);
                                        Debug.Log("added ring debuff: " + i.ToString());
                                    }

                                    damageInfo.procChainMask.AddProc((ProcType)12);
                                }
                            }
                            // Buff 61 is re-added on a later hit only once every buff 62 stack is
                            // gone. On the triggering hit, the fresh 62 stacks and oneShot both
                            // prevent it.
                            if (!(attacker.HasBuff((BuffIndex)62)) && !(attacker.HasBuff((BuffIndex)61)) && !oneShot)
                            {
                                attacker.AddBuff((BuffIndex)61);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.Log("CRClassModule - Error in OnHitEnemy: " + e.ToString());
                }


            };

            On.RoR2.CharacterModel.UpdateOverlays += (orig, self) =>
            {
                // Overlays are appended after orig has built its list, written into
                // currentOverlays at activeOverlayCount through reflection. The code treats 6 as
                // the slot limit and skips a material once it is reached.
                orig(self);
                if (self.body && self.body.inventory)
                {

                    // The equipment check is separate from the chain below, so an inquisitor that
                    // also holds a class item can get two overlays.
                    if (self.body.inventory.currentEquipmentIndex == inquisitorEquipIndex)

                    {
                        Material inquisitorShader = Resources.Load<Material>("@ChampionsRingClassModule:Assets/Import/Elites/Inquisitor/InquisitorEliteShader.mat");
                        int count = self.GetFieldValue<int>("activeOverlayCount");
                        if (count < 6)
                        {
                            Material[] overlay = self.GetFieldValue<Material[]>("currentOverlays");
                            self.SetFieldValue<int>("activeOverlayCount", count + 1);
                            overlay[count] = inquisitorShader;
                            self.SetFieldValue<Material[]>("currentOverlays", overlay);
                        }
                    }

                    //sense
                    if (enableSenseless.Value && self.body.inventory.GetItemCount(senselessIndex) > 0)
                    {
                        // Only the first match in this chain gets its overlay: Senseless, then
                        // Delicate, then Dagger, then Heretic.
                        int count = self.GetFieldValue<int>("activeOverlayCount");
                        if (count < 6)
                        {
                            Material[] overlay = self.GetFieldValue<Material[]>("currentOverlays");
                            self.SetFieldValue<int>("activeOverlayCount", count + 1);
                            overlay[count] = CharacterModel.lunarGolemShieldMaterial;
                            self.SetFieldValue<Material[]>("currentOverlays", overlay);
                        }
                    }
                    else if (self.body.inventory.GetItemCount(defenseIndex) > 0)
                    {
                        int pos = self.GetFieldValue<int>("activeOverlayCount");
                        if (pos < 6)
                        {
                            Material[] overlay = self.GetFieldValue<Material[]>("currentOverlays");
                            self.SetFieldValue<int>("activeOverlayCount", pos + 1);
                            overlay[pos] = CharacterModel.weakMaterial;
                            self.SetFieldValue<Material[]>("currentOverlays", overlay);
                        }
                    }
                    else if (self.body.inventory.GetItemCount(daggerIndex) > 0)
                    {
                        int pos = self.GetFieldValue<int>("activeOverlayCount");
                        if (pos < 6)
                        {
                            Material[] overlay = self.GetFieldValue<Material[]>("currentOverlays");
                            self.SetFieldValue<int>("activeOverlayCount", pos + 1);
                            overlay[pos] = CharacterModel.eliteHauntedOverlayMaterial;
                            self.SetFieldValue<Material[]>("currentOverlays", overlay);
                            // pos advances only when the first material fits. At count 5 the
                            // haunted overlay takes the last slot and the cloaked overlay is
                            // skipped.
                            pos++;
                        }
                        if (pos < 6)
                        {
                            Material[] overlay = self.GetFieldValue<Material[]>("currentOverlays");
                            self.SetFieldValue<int>("activeOverlayCount", pos + 1);
                            overlay[pos] = CharacterModel.cloakedMaterial;
                            self.SetFieldValue<Material[]>("currentOverlays", overlay);
                        }
                    }
                    else if (self.body.inventory.GetItemCount(heraticIndex) > 0)
                    {
                        // The material is loaded from the bundle on every overlay update.
                        Material emblemShader = Resources.Load<Material>("@ChampionsRingClassModule:Assets/Import/Emblem/HeraticShader.mat");
                        int count = self.GetFieldValue<int>("activeOverlayCount");
                        if (count < 6)
                        {
                            Material[] overlay = self.GetFieldValue<Material[]>("currentOverlays");
                            self.SetFieldValue<int>("activeOverlayCount", count + 1);
                            overlay[count] = emblemShader;
                            self.SetFieldValue<Material[]>("currentOverlays", overlay);
                        }
                    }
                }
            };

            On.RoR2.CharacterBody.OnDeathStart += (orig, self) =>
            {
                if (self.inventory)
                {
                    if (self.inventory.GetItemCount(defenseIndex) > 0)
                    {
                        // isGlass is set before orig so that the death sequence orig starts sees
                        // the flag.
                        self.SetPropertyValue<bool>("isGlass", true);
                    }
                }
                orig(self);
            };

            EquipmentSlot.onServerEquipmentActivated += (self, index) =>
            {
                // The inventory comes from a non-public field read through reflection. Both it and
                // characterBody must exist before the catalyst count is checked.
                if (self.GetFieldValue<Inventory>("inventory") && self.characterBody && self.GetFieldValue<Inventory>("inventory").GetItemCount(catalystIndex) > 0)
                {
                    self.characterBody.AddTimedBuff((BuffIndex)52, catalystDebuff.Value);
                }
            };

            On.RoR2.Inventory.CalculateEquipmentCooldownScale += (orig, self) =>
            {
                if (self.GetItemCount(catalystIndex) > 0)
                {
                    // Example: an orig scale of 1 returns 0.8 at the default multiplier.
                    return orig(self) * catalystMult.Value;
                }
                else
                {
                    return orig(self);
                }
            };

            //greenhat
            On.RoR2.HealthComponent.Heal += (orig, self, amount, procmask, regen) =>
            {
                // For Senseless holders, every heal amount is replaced with 0.5 and the regen flag
                // is forced to false; a 100-point heal restores 0.5.
                if ((enableSenseless.Value) && self.body && self.body.inventory && self.body.inventory.GetItemCount(senselessIndex) > 0)
                {
                    return orig(self, 0.5f, procmask, false);
                }
                else
                {
                    return orig(self, amount, procmask, regen);
                }
            };

            On.RoR2.HealthComponent.HealFraction += (orig, self, amount, procmask) =>
            {
                if ((enableSenseless.Value) && self.body && self.body.inventory && self.body.inventory.GetItemCount(senselessIndex) > 0)
                {
                    // For Senseless holders, fraction heals become a flat 0.05 whatever fraction
                    // was requested.
                    return orig(self, 0.05f, procmask);
                }
                else
                {
                    return orig(self, amount, procmask);
                }
            };


            On.RoR2.HealthComponent.TakeDamage += (orig, self, damage) =>
            {
                if (self.body.inventory)
                {
                    if (enableSenseless.Value && self.body.inventory.GetItemCount(senselessIndex) > 0)
                    {
                        //one damage
                        damage.damage = 1f;
                        // Damage was just set to 1, so this fires when one more hit would take
                        // combined health to the threshold or below. With the default 1, that is
                        // at 2 or less.
                        if (self.combinedHealth <= (senselessVoidLow.Value + 1))
                        {
                            self.body.AddTimedBuff((BuffIndex)47, 0.2f);
                        }
                    }

                    if (self.body.inventory.GetItemCount(daggerIndex) > 0)
                    {
                        //dagger
                        if (Util.CheckRoll(daggerBlockChance.Value, self.body.master.luck, null))
                        {
                            EffectData effectData = new EffectData
                            {
                                origin = damage.position,
                                rotation = Util.QuaternionSafeLookRotation(damage.force != Vector3.zero ? damage.force : UnityEngine.Random.onUnitSphere)
                            };
                            EffectManager.SpawnEffect(Resources.Load<GameObject>("Prefabs/Effects/BearProc"), effectData, true);

                            // A rejected hit is still passed to orig, with rejected set.
                            damage.rejected = true;
                        }
                        else if (damage.damageType != (DamageType)2048 && Util.CheckRoll(daggerShatterChance.Value, 0 - self.body.master.luck, null))
                        {
                            // The shatter path skips hits whose type is the flag cast to 2048.
                            // Otherwise it adds half of full combined health, sets the flag cast
                            // to 262144, forces rejected to false and raises the proc coefficient
                            // to 2. For example, 400 full combined health and a 20-damage hit
                            // become 220 damage.
                            self.body.SetPropertyValue<bool>("isGlass", true);
                            damage.damage += self.fullCombinedHealth * 0.5f;
                            damage.damageType |= (DamageType)262144;
                            damage.rejected = false;
                            damage.procCoefficient = 2f;
                            Chat.SendBroadcastChat(new Chat.SimpleChatMessage
                            {
                                baseToken = "<style=cDeath>" + self.body.GetUserName() + " was unlucky.</style>"
                            });
                        }
                    }
                }
                orig(self, damage);
            };

            //
            //           Display Button list manual
            //

            //0
            On.RoR2.PickupPickerController.SetOptionsFromPickupForCommandArtifact += (orig, self, index) =>
            {
                // Only the pickup cast to index 98 is turned into the class list; any other pickup
                // falls through to orig.
                if (index.itemIndex == (ItemIndex)98)
                {
                    // One available option per entry in classes, in list order.
                    PickupPickerController.Option[] options = new PickupPickerController.Option[classes.Count];
                    for (int i = 0; i < classes.Count; i++)
                    {
                        options[i] = new PickupPickerController.Option
                        {
                            available = true,
                            pickupIndex = new PickupIndex(classes[i])
                        };
                    }
                    // perserve is a static one-shot flag shared by every picker. The next
                    // SetOptionsServer call on any controller consumes it.
                    perservedList = options;
                    perserve = true; //tell the game not to override newly assigned value
                    self.SetOptionsServer(options);
                }
                else // abort if this unexpected action is used
                {
                    perserve = false;
                    orig(self, index);
                }
            };

            //1
            On.RoR2.PickupPickerController.SetOptionsServer += (orig, self, oldList) =>
            {
                if (perserve)
                {
                    // Clearing the flag before orig means only one call uses the stored list.
                    perserve = false; // ensure games return to normal
                    orig(self, perservedList);
                }
                else
                {
                    orig(self, oldList);
                }

            };

            On.EntityStates.NewtMonster.SpawnState.OnEnter += (orig, self) =>
            {
                // Each time this state is entered on the server, two command cubes are spawned at
                // fixed world coordinates before orig runs.
                if (NetworkServer.active)
                {
                    Debug.Log("ChampionsRingClassModule - attempting to place command cubes");
                    GameObject cube1 = Instantiate(Resources.Load<GameObject>("Prefabs/NetworkedObjects/CommandCube"), new Vector3(-90.5f, -21.2f, -53.3f), new Quaternion(0, 0, 0, 0));
                    // Setting the pickup to index 98 before SetOptionsFromPickupForCommandArtifact
                    // routes the options through the hook above, so the cube offers the class
                    // items.
                    cube1.GetComponent<PickupIndexNetworker>().NetworkpickupIndex = new PickupIndex((ItemIndex)98);
                    cube1.GetComponent<PickupPickerController>().SetOptionsFromPickupForCommandArtifact(new PickupIndex((ItemIndex)98));
                    // Each cube is spawned on the network only after its pickup and options are
                    // set.
                    NetworkServer.Spawn(cube1);
                    GameObject cube2 = Instantiate(Resources.Load<GameObject>("Prefabs/NetworkedObjects/CommandCube"), new Vector3(-87.9f, -21.2f, -53.4f), new Quaternion(0, 0, 0, 0));
                    cube2.GetComponent<PickupIndexNetworker>().NetworkpickupIndex = new PickupIndex((ItemIndex)98);
                    cube2.GetComponent<PickupPickerController>().SetOptionsFromPickupForCommandArtifact(new PickupIndex((ItemIndex)98));
                    NetworkServer.Spawn(cube2);
                    Debug.Log("ChampionsRingClassModule - Placed command cubes");
                }
                orig(self);
            };

            On.RoR2.Chat.UserChatMessage.ConstructChatString += (orig, self) =>
            {
                try
                {
                    // Runs whenever a chat string is built, and only when the current stage has a
                    // scene def.
                    if (Stage.instance && Stage.instance.sceneDef)
                    {
                        // Matches the text ignoring case and surrounding spaces, so " CR_Class "
                        // also triggers it.
                        if (self.text.ToLower().Trim().Equals("cr_class"))
                        {
                            if (self.sender.GetComponent<NetworkUser>() && self.sender.GetComponent<NetworkUser>().master)
                            {
                                // Spawning needs both the Bazaar scene token and an active server.
                                // In any other scene, a refusal is broadcast instead.
                                if (Stage.instance.sceneDef.nameToken == "MAP_BAZAAR_TITLE")
                                {
                                    if (NetworkServer.active)
                                    {
                                        Debug.Log("ChampionsRingClassModule - attempting to place command cube");
                                        // The cube appears at the sender's body core position.
                                        GameObject cube1 = Instantiate(Resources.Load<GameObject>("Prefabs/NetworkedObjects/CommandCube"), self.sender.GetComponent<NetworkUser>().master.GetBody().corePosition, new Quaternion(0, 0, 0, 0));
                                        cube1.GetComponent<PickupIndexNetworker>().NetworkpickupIndex = new PickupIndex((ItemIndex)98);
                                        cube1.GetComponent<PickupPickerController>().SetOptionsFromPickupForCommandArtifact(new PickupIndex((ItemIndex)98));
                                        NetworkServer.Spawn(cube1);
                                        Debug.Log("ChampionsRingClassModule - Placed command cube on player: " + self.sender.GetComponent<NetworkUser>().userName);
                                    }
                                }
                                else
                                {
                                    Chat.SendBroadcastChat(new Chat.SimpleChatMessage
                                    {
                                        baseToken = "Sorry, you can only do that in the Bazaar!"
                                    });
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception is reduced to a log line, and the original chat string is
                    // still returned below.
                    Debug.Log("ChampionsRingClassModule - error in chat command cr_class");
                }

                return orig(self);
            };
        }

        /// <summary>
        /// Builds the delicate defense ward and the Aimless Automation skill.
        /// </summary>
        public void Start()
        {
            //delicate defense init
            GameObject wardPrefab = Instantiate(Resources.Load<GameObject>("Prefabs/NetworkedObjects/MushroomWard"), Vector3.zero, Quaternion.identity);
            // Scaling the whole ward by the radius sizes its indicator. HealingWard is then
            // removed, and the FixedUpdate hook applies the healing instead.
            wardPrefab.transform.localScale = new Vector3(delicateRadius.Value, delicateRadius.Value, delicateRadius.Value);
            DestroyImmediate(wardPrefab.GetComponent<HealingWard>());
            NetworkServer.Spawn(wardPrefab);
            // Renderer.material returns this renderer's own material instance, and the tint below
            // is set on it.
            Material oldWardMat = wardPrefab.transform.Find("Indicator").Find("IndicatorSphere").GetComponentInChildren<MeshRenderer>().material;

            DestroyImmediate(wardPrefab.transform.Find("Indicator").Find("Spores").gameObject); //spores
            DestroyImmediate(wardPrefab.transform.Find("Indicator").Find("HealingSymbols").gameObject); //healing
            // Tints the indicator blue, with RGBA 0, 0.25, 1, 0.5.
            oldWardMat.SetVector("_TintColor", new Vector4(0, 0.25f, 1f, 0.5f));
            // InstantiateClone with true creates the networked prefab kept in defensePrefab; the
            // scene copy is destroyed next.
            defensePrefab = wardPrefab.InstantiateClone("defensePrefab", true);
            Destroy(wardPrefab); //don't spawn this in the scene

            //machine init
            Languages.AddToken("LUNARSKILL_BUTTONSKILL_NAME", "Push the Lever");
            Languages.AddToken("LUNARSKILL_BUTTONSKILL_DESCRIPTION", "Activates on interact items.");
            // Builds the replacement skill: one stock, a recharge of machineCooldown seconds, and
            // ButtonState running on the "Weapon" state machine, with sprinting still allowed.
            buttonDef = ScriptableObject.CreateInstance<SkillDef>();
            buttonDef.activationState = new EntityStates.SerializableEntityStateType(typeof(ButtonState));
            buttonDef.activationStateMachineName = "Weapon";
            buttonDef.baseRechargeInterval = machineCooldown.Value;
            buttonDef.beginSkillCooldownOnSkillEnd = false;
            buttonDef.canceledFromSprinting = false;
            // fullRestockOnAssign gives the full stock whenever OnInventoryChanged applies the
            // override.
            buttonDef.fullRestockOnAssign = true;
            buttonDef.interruptPriority = EntityStates.InterruptPriority.PrioritySkill;
            buttonDef.isBullets = false;
            buttonDef.isCombatSkill = false;
            buttonDef.mustKeyPress = false;
            buttonDef.baseMaxStock = 1;
            buttonDef.noSprint = false;
            buttonDef.rechargeStock = 1;
            buttonDef.requiredStock = 1;
            buttonDef.shootDelay = 0.1f;
            buttonDef.stockToConsume = 1;
            buttonDef.icon = Resources.Load<Sprite>("@ChampionsRingClassModule:Assets/Import/Machine/SkillIcon.png");
            buttonDef.skillDescriptionToken = "LUNARSKILL_BUTTONSKILL_DESCRIPTION";
            buttonDef.skillName = "LUNARSKILL_BUTTONSKILL_NAME";
            buttonDef.skillNameToken = "LUNARSKILL_BUTTONSKILL_NAME";
        }

        //
        //  ELITE
        //

        /// <summary>
        /// Initialization for the inquisitor elite
        /// </summary>
        public void EliteInitInquisitor()
        {
            // The equipment cannot drop and is marked not enigma-compatible. Its pickup model
            // prefab is also loaded into itemDisplayInquisitorEmblem below.
            EquipmentDef inquisitorEquipDef = new EquipmentDef
            {
                name = "AffixHunter",
                cooldown = 10f,
                pickupModelPath = "@ChampionsRingClassModule:Assets/Import/Elites/Inquisitor/InquistorModel.prefab",
                pickupIconPath = "@ChampionsRingClassModule:Assets/Import/Elites/Inquisitor/InquisitorPickupIcon.png",
                nameToken = "EQUIP_INQUISITOR_NAME",
                pickupToken = "Become the aspect of the hunter",
                descriptionToken = "EQUIP_INQUISITOR_DESC",
                canDrop = false,
                enigmaCompatible = false
            };

            itemDisplayInquisitorEmblem = Resources.Load<GameObject>("@ChampionsRingClassModule:Assets/Import/Elites/Inquisitor/InquistorModel.prefab");


            // Registered with an empty display rule set.
            CustomEquipment inq = new CustomEquipment(inquisitorEquipDef, new ItemDisplayRule[0]);

            inquisitorEquipIndex = ItemAPI.Add(inq);

            Debug.Log("ChampionsRingClassModule - Added inquisitor equip at index: " + inquisitorEquipIndex.ToString());

            // A non-stacking buff with no elite index. Because it cannot stack, repeat grants from
            // kills refresh it rather than adding stacks.
            SpecialEliteBuff inquisitorBuffDef = new SpecialEliteBuff
            {
                name = "Affix_Hunter",
                buffColor = new Color32(0, 255, 255, 255),
                iconPath = "@ChampionsRingClassModule:Assets/Import/Elites/Inquisitor/lunarCoinIcon.png",
                canStack = false,
                eliteIndex = EliteIndex.None
            };

            CustomBuff inquisitorBuff = new CustomBuff(inquisitorBuffDef);

            inquisitorBuffIndex = BuffAPI.Add(inquisitorBuff);

            Debug.Log("ChampionsRingClassModule - Added inquisitor buff at index: " + inquisitorBuffIndex.ToString());

            // passiveBuff is set on the def after both registrations, since the buff index exists
            // only once BuffAPI.Add returns.
            inquisitorEquipDef.passiveBuff = inquisitorBuffIndex;

            Languages.AddToken("EQUIP_INQUISITOR_DESC", "The mark of the hunters. Beware their power.");
            Languages.AddToken("EQUIP_INQUISITOR_NAME", "Inquisitor's Mark");
            // {0} is a format placeholder for the base name.
            Languages.AddToken("ELITE_MODIFIER_INQUISITOR", "Inquisitor {0}");
        }


        //
        //  BUFF
        //

        /// <summary>
        /// Initialization for the reward buff
        /// </summary>
        public void BuffInitReward()
        {
            // canStack true is what lets GetBuffCount exceed 1, so the damage bonus in
            // RecalculateStats grows with each kill still active.
            SpecialEliteBuff rewardBuffDef = new SpecialEliteBuff
            {
                name = "Heratic's Bounty",
                buffColor = new Color32(200, 0, 255, 255),
                iconPath = "@ChampionsRingClassModule:Assets/Import/Elites/Inquisitor/lunarCoinIcon.png",
                canStack = true,
                eliteIndex = EliteIndex.None
            };

            CustomBuff rewardBuff = new CustomBuff(rewardBuffDef);

            // The stored index is read by the death, stat and name hooks in Awake.
            rewardBuffIndex = BuffAPI.Add(rewardBuff);
        }

    }
}
