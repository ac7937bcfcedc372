/*
 * Drives the plug-in as BepInEx and the game would: start over a folder of files, awake ObjectDB,
 * change synced texts and the toggle, and press the edit button in the drawer.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

namespace CreatureLevelControl.Tests;

public class PluginTests
{
	// Does BepInEx's part: the plug-in created on a GameObject over a config folder, then Awake.
	private static void Start(string configFolder)
	{
		Paths.ConfigPath = configFolder;
		// With no ObjectDB, the Reload run during Start only parses; processing waits for the
		// ObjectDB.Awake postfix.
		ObjectDB.instance = null;
		Game.SetupLanguages();
		new GameObject("BepInEx_Manager").AddComponent<CreatureLevelControl>().Awake();
	}

	[Fact]
	public void StartLoadsTheFilesAndProcessesThemWhenObjectDBAwakes()
	{
		string folder = Game.ConfigFolder("Wood: {weight: 1}", "Holz: {weight: 2, stack: 3}");
		// This name does not match the item file pattern, so its stack 4 never applies.
		File.WriteAllText(Path.Combine(folder, "Other.yml"), "Wood: {stack: 4}");
		Start(folder);
		// The map is cleared after Start, so the asserted values can only come from the postfix.
		CreatureLevelControl.ItemConfig = new();

		Game.AwakeObjectDB();

		Assert.Equal((1f, 3), (CreatureLevelControl.ItemConfig["Wood"].itemWeight, CreatureLevelControl.ItemConfig["Wood"].itemStack));
	}

	[Fact]
	public void SyncedFilesChangedAfterTheStartAreProcessedAgain()
	{
		Start(Game.ConfigFolder("Wood: {weight: 1}"));
		Game.AwakeObjectDB();

		// Assigning the synced texts reloads. Wood's file is no longer among them, and the second
		// text's bad weight is logged and skipped, leaving 5.
		CreatureLevelControl.itemConfigFileData.Value = new List<string> { "Bread: {weight: 5}", "Bread: {weight: wrong}" };

		Assert.Equal(5, Assert.Single(CreatureLevelControl.ItemConfig).Value.itemWeight);
	}

	[Fact]
	public void ToggleOffAppliesNothingAndOnBringsItBack()
	{
		Start(Game.ConfigFolder("all: {stack: 7}"));
		Game.AwakeObjectDB();

		// Turning the toggle off reloads with nothing parsed.
		CreatureLevelControl.itemConfigFileActive.Value = Toggle.Off;
		Assert.Empty(CreatureLevelControl.ItemConfig);

		CreatureLevelControl.itemConfigFileActive.Value = Toggle.On;
		Assert.Equal(7, CreatureLevelControl.ItemConfig["Stone"].itemStack);
	}

	[Fact]
	public void EditButtonOpensTheItemYamlFileAndCreatesItWhereThereIsNone()
	{
		string existing = Path.Combine(Game.ConfigFolder("Wood: {weight: 1}"), "ItemConfig0.yml");
		Start(Path.GetDirectoryName(existing)!);
		ConfigEntry<Toggle> toggle = CreatureLevelControl.itemConfigFileActive;
		System.Action<ConfigEntryBase> drawer = toggle.Description.Tags.OfType<ConfigurationManagerAttributes>().Single().CustomDrawer!;
		// The stub GUILayout reports this button as pressed at each draw.
		GUILayout.pressedButton = "Edit Item YAML config";

		drawer(toggle);
		// The second draw runs against an empty folder, so it creates ItemConfig.yml.
		Paths.ConfigPath = Game.ConfigFolder();
		drawer(toggle);

		string created = Path.Combine(Paths.ConfigPath, "ItemConfig.yml");
		Assert.Equal("", File.ReadAllText(created));
		// OpenURL received file URIs; LocalPath turns them back into paths.
		Assert.Equal(new[] { existing, created }, Application.openedURLs.TakeLast(2).Select(url => new System.Uri(url).LocalPath));
	}
}
