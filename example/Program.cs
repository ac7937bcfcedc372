// Does BepInEx's and Valheim's part: loads the plug-in over the config folder named on the command line, fills
// ObjectDB with a few items and prints the settings that the plug-in's YAML gives each of them.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using UnityEngine;

// The folder whose ItemConfig*.yml files the plug-in reads in Awake.
BepInEx.Paths.ConfigPath = args[0];
Localization.languages["English"] = new() { { "item_wood", "Wood" }, { "item_copperore", "Copper ore" }, { "item_bread", "Bread" }, { "item_coins", "Coins" }, { "item_stone", "Stone" } };
Localization.languages["German"] = new() { { "item_wood", "Holz" }, { "item_copperore", "Kupfererz" }, { "item_bread", "Brot" }, { "item_coins", "Münzen" }, { "item_stone", "Stein" } };
Localization.instance = new();
// The game runs in German, so sections may name items by their German words as well.
Localization.instance.SetupLanguage("German");

// Awake reads the files while ObjectDB.instance is still null, so no items are processed yet.
new GameObject("BepInEx_Manager").AddComponent<CreatureLevelControl.CreatureLevelControl>().Awake();

ObjectDB objectDB = new GameObject("_GameMain").AddComponent<ObjectDB>();
foreach (string prefab in new[] { "Wood", "CopperOre", "Bread", "Coins", "Stone" })
{
	GameObject item = new(prefab);
	item.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = "$item_" + prefab.ToLower();
	objectDB.m_items.Add(item);
}
// The Harmony postfix on this Awake processes the loaded files into ItemConfig.
objectDB.Awake();

foreach (KeyValuePair<string, CreatureLevelControl.ItemConfig> item in CreatureLevelControl.CreatureLevelControl.ItemConfig.OrderBy(i => i.Key))
{
	// Non-null fields only. World level maps print with keys in order, e.g. "0=, 1=, 2=3.5".
	IEnumerable<string> settings = typeof(CreatureLevelControl.ItemConfig).GetFields().Select(f => (f.Name, Value: f.GetValue(item.Value))).Where(s => s.Value != null).Select(s => $"{s.Name}: {(s.Value is System.Collections.IDictionary levels ? string.Join(", ", levels.Keys.Cast<int>().Order().Select(k => $"{k}={levels[k]}")) : s.Value)}");
	Console.WriteLine($"{item.Key}: {string.Join("; ", settings)}");
}
