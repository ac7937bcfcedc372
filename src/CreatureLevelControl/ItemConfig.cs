/*
 * Builds per-item settings (weight, stack size, floating, and per-world-level loot amount, pickup,
 * teleportability and loss) from YAML sections and matches them to the game's item prefabs.
 * ParsePrimarySection stores one partial ItemConfig per lowercased section key. Process then walks
 * every ItemDrop in ObjectDB and collects the names a section could use for that item, its group
 * names and "all". It merges each matching partial config into one ItemConfig per prefab name. The
 * Loader exposes the ConfigFile through static fields on CreatureLevelControl, and ProcessConfig
 * stores the merged result there, so Process only sees sections that were parsed before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace CreatureLevelControl;

/// <summary>
/// Holds one set of item settings. Every field is nullable and starts as null; in this file only
/// the parse helpers and the merge in Process write to them.
/// </summary>
public class ItemConfig
{
	public float? itemWeight;
	public float? itemWeightFactor;
	/// <summary>
	/// Maps a world level to a value. The values are nullable too, as in the other world-level maps
	/// below.
	/// </summary>
	public Dictionary<int, float?>? worldLevelToLootAmount;
	public int? itemStack;
	public float? itemStackFactor;
	public Dictionary<int, bool?>? worldLevelToLootPickup;
	public Dictionary<int, bool?>? worldLevelToItemTeleportable;
	public bool? itemFloating;
	public Dictionary<int, bool?>? worldLevelToItemLoss;

	/// <summary>
	/// Parses the item YAML sections and resolves them into per-prefab settings, supplying the
	/// primary-section handler for the shared ConfigFile base.
	/// </summary>
	public class ConfigFile : global::CreatureLevelControl.ConfigFile
	{
		/// <summary>
		/// Partial configs keyed by lowercased section name. A key can be any term Process builds
		/// for a prefab: one of the name forms from prefabLocalizations, a group name such as
		/// "ore", or "all".
		/// </summary>
		private readonly Dictionary<string, ItemConfig> configs = new();
		/// <summary>
		/// Built-in group memberships keyed by exact internal prefab name, which is case-sensitive,
		/// unlike section keys. One prefab can sit in several groups: ArmorRagsLegs is in "pants",
		/// "armor" and "equipment", so a section named "armor" reaches every armor piece listed
		/// here. Group names are already lowercase and may contain spaces, so they match lowercased
		/// section keys directly.
		/// </summary>
		private static readonly Dictionary<string, string[]> predefinedGroups = new()
		{
			{ "CopperOre", new[] { "ore" } },
			{ "TinOre", new[] { "ore" } },
			{ "IronScrap", new[] { "ore" } },
			{ "SilverOre", new[] { "ore" } },
			{ "BlackMetalScrap", new[] { "ore" } },
			{ "FlametalOre", new[] { "ore" } },

			{ "Copper", new[] { "metal" } },
			{ "Tin", new[] { "metal" } },
			{ "Bronze", new[] { "metal" } },
			{ "Iron", new[] { "metal" } },
			{ "Silver", new[] { "metal" } },
			{ "BlackMetal", new[] { "metal" } },
			{ "Flametal", new[] { "metal" } },

			{ "Wood", new[] { "woods" } },
			{ "FineWood", new[] { "woods" } },
			{ "RoundLog", new[] { "woods" } },
			{ "ElderBark", new[] { "woods" } },

			{ "BloodPudding", new[] { "food" } },
			{ "Blueberries", new[] { "food" } },
			{ "Bread", new[] { "food" } },
			{ "Carrot", new[] { "food" } },
			{ "CarrotSoup", new[] { "food" } },
			{ "Cloudberry", new[] { "food" } },
			{ "FishCooked", new[] { "food" } },
			{ "CookedLoxMeat", new[] { "food" } },
			{ "CookedMeat", new[] { "food" } },
			{ "SerpentMeatCooked", new[] { "food" } },
			{ "FishWraps", new[] { "food" } },
			{ "NeckTailGrilled", new[] { "food" } },
			{ "Honey", new[] { "food" } },
			{ "LoxPie", new[] { "food" } },
			{ "Mushroom", new[] { "food" } },
			{ "QueensJam", new[] { "food" } },
			{ "Raspberry", new[] { "food" } },
			{ "Sausages", new[] { "food" } },
			{ "SerpentStew", new[] { "food" } },
			{ "TurnipStew", new[] { "food" } },
			{ "MushroomYellow", new[] { "food" } },

			{ "TrophyBlob", new[] { "trophy" } },
			{ "TrophyBoar", new[] { "trophy" } },
			{ "TrophyDeathsquito", new[] { "trophy" } },
			{ "TrophyDeer", new[] { "trophy" } },
			{ "TrophyHatchling", new[] { "trophy" } },
			{ "TrophyDraugrElite", new[] { "trophy" } },
			{ "TrophyDraugr", new[] { "trophy" } },
			{ "TrophyDraugrFem", new[] { "trophy" } },
			{ "TrophyFenring", new[] { "trophy" } },
			{ "TrophyGoblinBrute", new[] { "trophy" } },
			{ "TrophyGoblinShaman", new[] { "trophy" } },
			{ "TrophyGoblin", new[] { "trophy" } },
			{ "TrophyGreydwarfBrute", new[] { "trophy" } },
			{ "TrophyGreydwarfShaman", new[] { "trophy" } },
			{ "TrophyGreydwarf", new[] { "trophy" } },
			{ "TrophyLeech", new[] { "trophy" } },
			{ "TrophyLox", new[] { "trophy" } },
			{ "TrophyNeck", new[] { "trophy" } },
			{ "TrophySkeletonPoison", new[] { "trophy" } },
			{ "TrophySerpent", new[] { "trophy" } },
			{ "TrophySkeleton", new[] { "trophy" } },
			{ "TrophySGolem", new[] { "trophy" } },
			{ "TrophySurtling", new[] { "trophy" } },
			{ "TrophyForestTroll", new[] { "trophy" } },
			{ "TrophyFrostTroll", new[] { "trophy" } },
			{ "TrophyWolf", new[] { "trophy" } },
			{ "TrophyWraith", new[] { "trophy" } },

			{ "TrophyEikthyr", new[] { "boss trophy" } },
			{ "TrophyTheElder", new[] { "boss trophy" } },
			{ "TrophyBonemass", new[] { "boss trophy" } },
			{ "TrophyDragonQueen", new[] { "boss trophy" } },
			{ "TrophyGoblinKing", new[] { "boss trophy" } },

			{ "BeechSeeds", new[] { "seed" } },
			{ "CarrotSeeds", new[] { "seed" } },
			{ "FirCone", new[] { "seed" } },
			{ "PineCone", new[] { "seed" } },
			{ "TurnipSeeds", new[] { "seed" } },

			{ "Amber", new[] { "valuable" } },
			{ "AmberPearl", new[] { "valuable" } },
			{ "Coins", new[] { "valuable" } },
			{ "Ruby", new[] { "valuable" } },
			{ "SilverNecklace", new[] { "valuable" } },

			{ "ArmorRagsLegs", new[] { "pants", "armor", "equipment" } },
			{ "ArmorLeatherLegs", new[] { "pants", "armor", "equipment" } },
			{ "ArmorTrollLeatherLegs", new[] { "pants", "armor", "equipment" } },
			{ "ArmorBronzeLegs", new[] { "pants", "armor", "equipment" } },
			{ "ArmorIronLegs", new[] { "pants", "armor", "equipment" } },
			{ "ArmorWolfLegs", new[] { "pants", "armor", "equipment" } },
			{ "ArmorPaddedGreaves", new[] { "pants", "armor", "equipment" } },
			{ "ArmorRagsChest", new[] { "chest", "armor", "equipment" } },
			{ "ArmorLeatherChest", new[] { "chest", "armor", "equipment" } },
			{ "ArmorTrollLeatherChest", new[] { "chest", "armor", "equipment" } },
			{ "ArmorBronzeChest", new[] { "chest", "armor", "equipment" } },
			{ "ArmorIronChest", new[] { "chest", "armor", "equipment" } },
			{ "ArmorWolfChest", new[] { "chest", "armor", "equipment" } },
			{ "ArmorPaddedCuirass", new[] { "chest", "armor", "equipment" } },
			{ "HelmetLeather", new[] { "helmet", "armor", "equipment" } },
			{ "HelmetTrollLeather", new[] { "helmet", "armor", "equipment" } },
			{ "HelmetBronze", new[] { "helmet", "armor", "equipment" } },
			{ "HelmetIron", new[] { "helmet", "armor", "equipment" } },
			{ "HelmetDrake", new[] { "helmet", "armor", "equipment" } },
			{ "HelmetPadded", new[] { "helmet", "armor", "equipment" } },
			{ "HelmetDverger", new[] { "helmet", "armor", "special", "equipment" } },
			{ "HelmetYule", new[] { "helmet", "armor", "equipment" } },
			{ "HelmetOdin", new[] { "helmet", "armor", "equipment" } },
			{ "CapeDeerHide", new[] { "cape", "armor", "equipment" } },
			{ "CapeTrollHide", new[] { "cape", "armor", "equipment" } },
			{ "CapeWolf", new[] { "cape", "armor", "equipment" } },
			{ "CapeLinen", new[] { "cape", "armor", "equipment" } },
			{ "CapeLox", new[] { "cape", "armor", "equipment" } },

			{ "AxeStone", new[] { "axes", "weapon", "equipment" } },
			{ "AxeFlint", new[] { "axes", "weapon", "equipment" } },
			{ "AxeBronze", new[] { "axes", "weapon", "equipment" } },
			{ "AxeIron", new[] { "axes", "weapon", "equipment" } },
			{ "AxeBlackMetal", new[] { "axes", "weapon", "equipment" } },
			{ "Battleaxe", new[] { "axes", "weapon", "equipment" } },
			{ "Club", new[] { "clubs", "weapon", "equipment" } },
			{ "Torch", new[] { "clubs", "weapon", "equipment" } },
			{ "MaceBronze", new[] { "clubs", "weapon", "equipment" } },
			{ "MaceIron", new[] { "clubs", "weapon", "equipment" } },
			{ "MaceSilver", new[] { "clubs", "weapon", "equipment" } },
			{ "MaceNeedle", new[] { "clubs", "weapon", "equipment" } },
			{ "SledgeStagbreaker", new[] { "clubs", "weapon", "equipment" } },
			{ "SledgeIron", new[] { "clubs", "weapon", "equipment" } },
			{ "KnifeFlint", new[] { "knives", "weapon", "equipment" } },
			{ "KnifeCopper", new[] { "knives", "weapon", "equipment" } },
			{ "KnifeChitin", new[] { "knives", "weapon", "equipment" } },
			{ "KnifeBlackMetal", new[] { "knives", "weapon", "equipment" } },
			{ "PickaxeAntler", new[] { "pickaxes", "weapon", "equipment" } },
			{ "PickaxeBronze", new[] { "pickaxes", "weapon", "equipment" } },
			{ "PickaxeIron", new[] { "pickaxes", "weapon", "equipment" } },
			{ "AtgeirBronze", new[] { "polearms", "weapon", "equipment" } },
			{ "AtgeirIron", new[] { "polearms", "weapon", "equipment" } },
			{ "AtgeirBlackmetal", new[] { "polearms", "weapon", "equipment" } },
			{ "SpearFlint", new[] { "spears", "weapon", "equipment" } },
			{ "SpearBronze", new[] { "spears", "weapon", "equipment" } },
			{ "SpearElderbark", new[] { "spears", "weapon", "equipment" } },
			{ "SpearWolfFang", new[] { "spears", "weapon", "equipment" } },
			{ "SpearChitin", new[] { "spears", "weapon", "equipment" } },
			{ "SwordBronze", new[] { "swords", "weapon", "equipment" } },
			{ "SwordIron", new[] { "swords", "weapon", "equipment" } },
			{ "SwordSilver", new[] { "swords", "weapon", "equipment" } },
			{ "SwordBlackmetal", new[] { "swords", "weapon", "equipment" } },
			{ "Bow", new[] { "bows", "weapon", "equipment" } },
			{ "BowFineWood", new[] { "bows", "weapon", "equipment" } },
			{ "BowHuntsman", new[] { "bows", "weapon", "equipment" } },
			{ "BowDraugrFang", new[] { "bows", "weapon", "equipment" } },
			{ "ArrowWood", new[] { "arrows", "weapon", "equipment" } },
			{ "ArrowFire", new[] { "arrows", "weapon", "equipment" } },
			{ "ArrowFlint", new[] { "arrows", "weapon", "equipment" } },
			{ "ArrowBronze", new[] { "arrows", "weapon", "equipment" } },
			{ "ArrowIron", new[] { "arrows", "weapon", "equipment" } },
			{ "ArrowSilver", new[] { "arrows", "weapon", "equipment" } },
			{ "ArrowObsidian", new[] { "arrows", "weapon", "equipment" } },
			{ "ArrowPoison", new[] { "arrows", "weapon", "equipment" } },
			{ "ArrowFrost", new[] { "arrows", "weapon", "equipment" } },
			{ "ArrowNeedle", new[] { "arrows", "weapon", "equipment" } },

			{ "ShieldWood", new[] { "round shield", "shield", "equipment" } },
			{ "ShieldBronzeBuckler", new[] { "round shield", "shield", "equipment" } },
			{ "ShieldBanded", new[] { "round shield", "shield", "equipment" } },
			{ "ShieldSilver", new[] { "round shield", "shield", "equipment" } },
			{ "ShieldBlackmetal", new[] { "round shield", "shield", "equipment" } },
			{ "ShieldWoodTower", new[] { "tower shield", "shield", "equipment" } },
			{ "ShieldIronTower", new[] { "tower shield", "shield", "equipment" } },
			{ "ShieldSerpentscale", new[] { "tower shield", "shield", "equipment" } },
			{ "ShieldBlackmetalTower", new[] { "tower shield", "shield", "equipment" } },

			{ "BeltStrength", new[] { "special", "equipment" } },
			{ "FishingRod", new[] { "special", "equipment" } },
			{ "Hammer", new[] { "tool", "equipment" } },
			{ "Hoe", new[] { "tool", "equipment" } },
			{ "Cultivator", new[] { "tool", "equipment" } },
		};

		/// <summary>
		/// Returns four names a section can use for an item, all lowercased: the prefab name, the
		/// raw shared name token, that token translated into the current game language, and the
		/// same token translated through the English localization. For example, sections keyed
		/// "Wood" and "wood" both reach the prefab named Wood through the first entry.
		/// </summary>
		private static List<string> prefabLocalizations(ItemDrop prefab) => new()
			{ prefab.name.ToLower(), prefab.m_itemData.m_shared.m_name.ToLower(), Localization.instance.Localize(prefab.m_itemData.m_shared.m_name).ToLower(), CreatureLevelControl.englishLocalization.Localize(prefab.m_itemData.m_shared.m_name).ToLower() };

		/// <summary>
		/// Needs ObjectDB.instance and Localization.instance to be ready, because it reads every
		/// registered item prefab and translates its name. The result has entries only for prefabs
		/// matched by at least one section.
		/// </summary>
		public Dictionary<string, ItemConfig> Process()
		{
			Dictionary<string, ItemConfig> finalConfigs = new();
			// Entries in m_items that have no ItemDrop component are skipped.
			foreach (ItemDrop prefab in ObjectDB.instance.m_items.Select(p => p.GetComponent<ItemDrop>()).Where(c => c != null))
			{
				List<string> prefabTerms = prefabLocalizations(prefab);
				// Enumerates a copy because prefabTerms itself is passed to resolveGroupsForName,
				// and a List changed while a foreach runs over it throws.
				foreach (string prefabTerm in prefabTerms.ToArray())
				{
					resolveGroupsForName(prefabTerms, prefabTerm);
				}
				// Uses the exact prefab name, not a lowercased term, because the predefinedGroups
				// keys keep their original case.
				if (predefinedGroups.TryGetValue(prefab.name, out string[] groups))
				{
					prefabTerms.AddRange(groups);
				}
				// "all" is appended last, so a section named "all" matches every item prefab.
				prefabTerms.Add("all");

				// Terms are visited in list order: the name forms, then any terms
				// resolveGroupsForName appended, then predefined groups, then "all". Which section
				// decides a field depends on how AssignConfig combines the existing value with the
				// new one.
				foreach (string term in prefabTerms)
				{
					if (configs.TryGetValue(term, out ItemConfig localConfig))
					{
						// The per-prefab ItemConfig is created on the first matching term. This is
						// why prefabs with no matching section are absent from the result.
						if (!finalConfigs.TryGetValue(prefab.name, out ItemConfig itemConfig))
						{
							itemConfig = finalConfigs[prefab.name] = new ItemConfig();
						}

						// Every field goes through AssignConfig against the same accumulated
						// itemConfig. Each field is therefore settled separately across all
						// matching sections rather than taken whole from one section.
						AssignConfig(ref itemConfig.itemWeight, localConfig.itemWeight);
						AssignConfig(ref itemConfig.itemWeightFactor, localConfig.itemWeightFactor);
						AssignConfig(ref itemConfig.worldLevelToLootAmount, localConfig.worldLevelToLootAmount);
						AssignConfig(ref itemConfig.itemStack, localConfig.itemStack);
						AssignConfig(ref itemConfig.itemStackFactor, localConfig.itemStackFactor);
						AssignConfig(ref itemConfig.worldLevelToLootPickup, localConfig.worldLevelToLootPickup);
						AssignConfig(ref itemConfig.worldLevelToItemTeleportable, localConfig.worldLevelToItemTeleportable);
						AssignConfig(ref itemConfig.itemFloating, localConfig.itemFloating);
						AssignConfig(ref itemConfig.worldLevelToItemLoss, localConfig.worldLevelToItemLoss);
					}
				}

				// Runs only after all terms are merged, once per configured prefab, on the four
				// world-level maps. A map may still be null here if no matching section set it.
				if (finalConfigs.TryGetValue(prefab.name, out ItemConfig prefabConfig))
				{
					fillWorldLevels(prefabConfig.worldLevelToLootAmount);
					fillWorldLevels(prefabConfig.worldLevelToLootPickup);
					fillWorldLevels(prefabConfig.worldLevelToItemTeleportable);
					fillWorldLevels(prefabConfig.worldLevelToItemLoss);
				}
			}

			// Keys are the original-case prefab names, not any lowercased term.
			return finalConfigs;
		}

		/// <summary>
		/// Each call handles one section. Sections with the same key, ignoring case, parse into the
		/// same ItemConfig, so a key repeated in another ItemConfig*.yml file parses into the
		/// existing entry.
		/// </summary>
		protected override void ParsePrimarySection(Section section)
		{
			// Lowercasing here pairs with the lowercased terms in Process, so "Wood", "WOOD" and
			// "wood" all name the same entry.
			string key = section.dictKey.ToLower();
			if (!configs.TryGetValue(key, out ItemConfig config))
			{
				configs[key] = config = new ItemConfig();
			}

			// The quoted strings are the YAML keys read from the section. The ref arguments let
			// the helpers write straight into the entry stored in configs.
			ParseScalarFromObject(ref config.itemWeight, section, "weight");
			ParseScalarFromObject(ref config.itemWeightFactor, section, "weight factor");
			// World-level settings go through ParseWorldlevelToSingleScalar into the int-keyed
			// maps, while plain values use ParseScalarFromObject.
			ParseWorldlevelToSingleScalar(ref config.worldLevelToLootAmount, section, "amount");
			ParseScalarFromObject(ref config.itemStack, section, "stack");
			ParseScalarFromObject(ref config.itemStackFactor, section, "stack factor");
			ParseWorldlevelToSingleScalar(ref config.worldLevelToLootPickup, section, "pickup");
			ParseWorldlevelToSingleScalar(ref config.worldLevelToItemTeleportable, section, "teleportable");
			ParseScalarFromObject(ref config.itemFloating, section, "floating");
			ParseWorldlevelToSingleScalar(ref config.worldLevelToItemLoss, section, "loss");
		}
	}

	/// <summary>
	/// Connects the item config to the generic loading code: it creates the file object, gives the
	/// file name pattern and the synced file data, and reports whether the feature is switched on.
	/// </summary>
	public class Loader : global::CreatureLevelControl.ConfigFile.Loader
	{
		/// <summary>
		/// Returns a new, empty ConfigFile, so sections parsed into an earlier instance are not
		/// carried over.
		/// </summary>
		public global::CreatureLevelControl.ConfigFile InstantiateConfig() => new ConfigFile();
		/// <summary>
		/// Reads CreatureLevelControl.itemConfigFile, so a parsed instance must already be stored
		/// through the property below. The merged result replaces CreatureLevelControl.ItemConfig
		/// as a whole.
		/// </summary>
		public void ProcessConfig() => CreatureLevelControl.ItemConfig = CreatureLevelControl.itemConfigFile.Process();
		/// <summary>
		/// The setter casts to ItemConfig.ConfigFile. Null passes through, but a ConfigFile of
		/// another type throws InvalidCastException.
		/// </summary>
		public global::CreatureLevelControl.ConfigFile? ConfigFile { get => CreatureLevelControl.itemConfigFile; set => CreatureLevelControl.itemConfigFile = (ItemConfig.ConfigFile)value; }
		/// <summary>
		/// Every YAML file whose name starts with ItemConfig is loaded, which is how one key can
		/// appear in several files.
		/// </summary>
		public string FilePattern => "ItemConfig*.yml";
		public string EditButtonName => LocalizationWrapper.getTranslation("Edit Item YAML config");
		/// <summary>
		/// The ServerSync value that carries the file data is held on CreatureLevelControl, not in
		/// this class.
		/// </summary>
		public ServerSync.CustomSyncedValue<List<string>> FileData => CreatureLevelControl.itemConfigFileData;
		/// <summary>
		/// The on or off state comes from the itemConfigFileActive setting, read through
		/// Utils.GetToggle.
		/// </summary>
		public bool Enabled => Utils.GetToggle(CreatureLevelControl.itemConfigFileActive);
	}
}
