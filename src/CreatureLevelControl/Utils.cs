/*
 * Toggle is the on/off value of a setting; GetToggle tells whether an entry is On.
 */
using BepInEx.Configuration;

namespace CreatureLevelControl;

public enum Toggle
{
	On = 1,
	Off = 0,
}

public static class Utils
{
	public static bool GetToggle(ConfigEntry<Toggle> toggle) => toggle.Value == Toggle.On;
}
