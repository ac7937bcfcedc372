/*
 * Test helpers that stand in for the game and the config folder. Process builds a fresh ObjectDB,
 * parses the given texts and requires no parse errors; ConfigFolder writes texts as numbered item
 * files.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CreatureLevelControl.Tests;

// Plays Valheim's part: languages and an ObjectDB holding items, each named by its prefab and its $token.
public static class Game
{
	public static void SetupLanguages()
	{
		Localization.languages["English"] = new() { { "item_copperore", "Copper ore" }, { "item_wood", "Wood" }, { "item_bread", "Bread" } };
		Localization.languages["German"] = new() { { "item_copperore", "Kupfererz" }, { "item_wood", "Holz" }, { "item_bread", "Brot" } };
		Localization.instance = new();
		// German is the game language, so tests can name items by German words, while the
		// plug-in's English localization still resolves English names.
		Localization.instance.SetupLanguage("German");
		CreatureLevelControl.englishLocalization.SetupLanguage("English");
	}

	public static void AwakeObjectDB()
	{
		ObjectDB objectDB = new GameObject("_GameMain").AddComponent<ObjectDB>();
		foreach (string prefab in new[] { "CopperOre", "Wood", "Bread", "Stone" })
		{
			GameObject item = new(prefab);
			item.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = "$item_" + prefab.ToLower();
			objectDB.m_items.Add(item);
		}
		// This object has no ItemDrop, so processing meets an object that is not an item.
		objectDB.m_items.Add(new GameObject("NoItem"));
		objectDB.Awake();
	}

	public static Dictionary<string, ItemConfig> Process(params string[] files)
	{
		SetupLanguages();
		AwakeObjectDB();
		ItemConfig.ConfigFile config = new();
		foreach (string file in files)
		{
			Assert.Empty(config.Parse(file));
		}
		return config.Process();
	}

	public static string ConfigFolder(params string[] files)
	{
		string folder = Directory.CreateTempSubdirectory().FullName;
		for (int i = 0; i < files.Length; ++i)
		{
			// Ordinal order matches i only while there are at most ten files, since ItemConfig10
			// sorts before ItemConfig2.
			File.WriteAllText(Path.Combine(folder, $"ItemConfig{i}.yml"), files[i]);
		}
		return folder;
	}
}
