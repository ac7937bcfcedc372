// Stand-in for BepInEx, the plug-in loader: settings live in memory, the log goes to the console.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public BepInPlugin(string GUID, string Name, string Version)
		{
		}
	}

	public static class Paths
	{
		public static string ConfigPath = "";
	}

	public class BaseUnityPlugin : MonoBehaviour
	{
		public Configuration.ConfigFile Config { get; } = new();
		public Logging.ManualLogSource Logger => new(GetType().Name);
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource(string sourceName)
	{
		public void LogWarning(object data) => Console.WriteLine($"[Warning:{sourceName}] {data}");
	}
}

namespace BepInEx.Configuration
{
	public class ConfigFile
	{
		/// <summary>
		/// This stub ignores section and key and saves nothing. BepInEx itself writes bound
		/// settings to the plug-in's .cfg file and returns the existing entry for a repeated key.
		/// </summary>
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description) => new(defaultValue, description);
	}

	public class ConfigDescription
	{
		public ConfigDescription(string description, object? acceptableValues, params object[] tags) => Tags = tags;

		public object[] Tags { get; }
	}

	public abstract class ConfigEntryBase(ConfigDescription description)
	{
		public ConfigDescription Description { get; } = description;
		public abstract object BoxedValue { get; set; }
	}

	public class ConfigEntry<T>(T value, ConfigDescription description) : ConfigEntryBase(description)
	{
		private T value = value;
		public event EventHandler? SettingChanged;

		public T Value
		{
			get => value;
			set
			{
				if (!EqualityComparer<T>.Default.Equals(this.value, value))
				{
					this.value = value;
					SettingChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public override object BoxedValue { get => Value!; set => Value = (T)value; }
	}
}
