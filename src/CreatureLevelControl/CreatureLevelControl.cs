/*
 * Plug-in entry point. Awake binds an on/off setting that has an edit button, hooks Reload to
 * changes of that setting and of the synced file texts, loads the matching files from the config
 * folder into those texts, and then patches ObjectDB.Awake. Reload builds a fresh config, parses
 * every file text into it while the setting is enabled, and installs the config on the loader. The
 * loader's ProcessConfig runs at once if ObjectDB already exists; otherwise it runs from the
 * Harmony postfix when ObjectDB awakes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using ServerSync;
using UnityEngine;

namespace CreatureLevelControl;

[BepInPlugin(ModGUID, ModName, ModVersion)]
public class CreatureLevelControl : BaseUnityPlugin
{
	private const string ModName = "CreatureLevelControl";
	private const string ModVersion = "1.0.0";
	private const string ModGUID = "org.bepinex.plugins.creaturelevelcontrol";

	private static readonly ConfigSync configSync = new(ModGUID);

	public static readonly CustomSyncedValue<List<string>> itemConfigFileData = new(configSync, "item yaml config", new List<string>());
	public static readonly Localization englishLocalization = new();
	public static ConfigEntry<Toggle> itemConfigFileActive = null!;
	public static ItemConfig.ConfigFile? itemConfigFile;
	public static Dictionary<string, ItemConfig> ItemConfig = new();

	private static readonly ConfigFile.Loader itemConfigLoader = new ItemConfig.Loader();

	public void Awake()
	{
		englishLocalization.SetupLanguage("English");

		itemConfigFileActive = Config.Bind("1 - General", "Use item YAML config", Toggle.On, new ConfigDescription("Applies the ItemConfig*.yml files.", null, new ConfigurationManagerAttributes { CustomDrawer = DrawToggleWithEditButton(itemConfigLoader) }));
		itemConfigFileActive.SettingChanged += (_, _) => Reload(itemConfigLoader);
		// This is subscribed before the assignment below, so loading the files runs Reload.
		itemConfigLoader.FileData.ValueChanged += () => Reload(itemConfigLoader);
		itemConfigLoader.FileData.Value = FilesOf(itemConfigLoader).Select(File.ReadAllText).ToList();

		new Harmony(ModGUID).PatchAll(Assembly.GetExecutingAssembly());
	}

	private void Reload(ConfigFile.Loader loader)
	{
		ConfigFile config = loader.InstantiateConfig();
		// When the setting is disabled, the empty config is still installed, so processing finds
		// no settings.
		if (loader.Enabled)
		{
			foreach (string error in loader.FileData.Value.SelectMany(config.Parse))
			{
				Logger.LogWarning(error);
			}
		}
		loader.ConfigFile = config;

		if (ObjectDB.instance != null)
		{
			loader.ProcessConfig();
		}
	}

	/// <summary>
	/// Files come in ordinal name order, which is the order Reload layers them in, so
	/// ItemConfig0.yml parses before ItemConfig1.yml.
	/// </summary>
	private static IEnumerable<string> FilesOf(ConfigFile.Loader loader) => Directory.GetFiles(Paths.ConfigPath, loader.FilePattern).OrderBy(f => f, StringComparer.Ordinal);

	private static Action<ConfigEntryBase> DrawToggleWithEditButton(ConfigFile.Loader loader) => entry =>
	{
		entry.BoxedValue = GUILayout.Toggle((Toggle)entry.BoxedValue == Toggle.On, "") ? Toggle.On : Toggle.Off;
		if (GUILayout.Button(loader.EditButtonName))
		{
			string? path = FilesOf(loader).FirstOrDefault();
			if (path == null)
			{
				// When no file matches, an empty file is created, named by the pattern with '*'
				// removed.
				File.WriteAllText(path = Path.Combine(Paths.ConfigPath, loader.FilePattern.Replace("*", "")), "");
			}
			Application.OpenURL(new Uri(path).AbsoluteUri);
		}
	};

	[HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake))]
	private static class ProcessConfigsWhenObjectDBHasItems
	{
		private static void Postfix() => itemConfigLoader.ProcessConfig();
	}
}
