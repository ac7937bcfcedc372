using System;
using BepInEx.Configuration;

namespace CreatureLevelControl;

// Read by BepInEx's configuration manager from a setting's tags.
public sealed class ConfigurationManagerAttributes
{
	/// <summary>
	/// Draws the setting in place of the manager's control; it gets the entry to read and set.
	/// </summary>
	public Action<ConfigEntryBase>? CustomDrawer;
}
