/*
 * Reads YAML text into a derived config. Parse keeps the top-level 'groups' mapping as lower-case
 * group names mapped to lower-case member names, and hands every other mapping section to
 * ParsePrimarySection. The derived class reads its settings through ParseScalarFromObject and
 * ParseWorldlevelToSingleScalar, which add unreadable values to the error list that Parse returns.
 * Groups persist across Parse calls but errors start fresh with each call, so one instance can
 * take several files in turn, and a later file can use groups from an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;

namespace CreatureLevelControl;

public abstract class ConfigFile
{
	public interface Loader
	{
		ConfigFile InstantiateConfig();
		void ProcessConfig();
		ConfigFile? ConfigFile { get; set; }
		string FilePattern { get; }
		string EditButtonName { get; }
		ServerSync.CustomSyncedValue<List<string>> FileData { get; }
		bool Enabled { get; }
	}

	public class Section
	{
		public string dictKey = "";
		public YamlMappingNode map = new();
	}

	// custom group name to its members, both in lower case
	private readonly Dictionary<string, HashSet<string>> groups = new();
	private List<string> errors = new();

	protected abstract void ParsePrimarySection(Section section);

	// Parses one file's text into this config; returns what could not be read.
	public List<string> Parse(string yaml)
	{
		errors = new();
		YamlStream stream = new();
		try
		{
			stream.Load(new StringReader(yaml));
		}
		catch (YamlException e)
		{
			errors.Add($"Invalid YAML: {e.Message}");
			return errors;
		}

		// An empty document, or one whose root is a list or a scalar, gives no settings and no
		// error.
		if (stream.Documents.FirstOrDefault()?.RootNode is not YamlMappingNode root)
		{
			return errors;
		}

		foreach (KeyValuePair<YamlNode, YamlNode> entry in root.Children)
		{
			string key = entry.Key.ToString();
			// The key is matched without regard to case. A 'groups' key whose value is not a
			// mapping falls through to the branches below and is reported as a section.
			if (key.Equals("groups", StringComparison.OrdinalIgnoreCase) && entry.Value is YamlMappingNode groupMap)
			{
				foreach (KeyValuePair<YamlNode, YamlNode> group in groupMap.Children)
				{
					if (group.Value is YamlSequenceNode members)
					{
						// A repeated group name replaces the earlier members instead of adding to
						// them.
						groups[group.Key.ToString().ToLower()] = new HashSet<string>(members.Select(m => m.ToString().ToLower()));
					}
					else
					{
						errors.Add($"Section 'groups', key '{group.Key}': a group is a list of names");
					}
				}
			}
			else if (entry.Value is YamlMappingNode map)
			{
				ParsePrimarySection(new Section { dictKey = key, map = map });
			}
			else
			{
				errors.Add($"Section '{key}': its settings are a mapping");
			}
		}

		return errors;
	}

	/// <summary>
	/// Keys match without regard to case and the first match wins; when no key matches, the default
	/// pair's null Value comes back.
	/// </summary>
	private static YamlNode? FindKey(Section section, string key) => section.map.Children.FirstOrDefault(e => string.Equals(e.Key.ToString(), key, StringComparison.OrdinalIgnoreCase)).Value;

	private T? ReadScalar<T>(YamlNode node, Section section, string key) where T : struct
	{
		try
		{
			// A mapping or list node fails the cast with InvalidCastException and is reported like
			// an unparsable scalar. The invariant culture makes '3.5' read as a float under any
			// system locale.
			return (T)Convert.ChangeType(((YamlScalarNode)node).Value, typeof(T), CultureInfo.InvariantCulture)!;
		}
		catch (Exception e) when (e is InvalidCastException or FormatException or OverflowException)
		{
			errors.Add($"Section '{section.dictKey}', key '{key}': '{node}' is not a {typeof(T).Name}, skipped");
			return null;
		}
	}

	protected void ParseScalarFromObject<T>(ref T? field, Section section, string key) where T : struct
	{
		if (FindKey(section, key) is { } node && ReadScalar<T>(node, section, key) is { } value)
		{
			field = value;
		}
	}

	protected void ParseWorldlevelToSingleScalar<T>(ref Dictionary<int, T?>? dict, Section section, string key) where T : struct
	{
		YamlNode? node = FindKey(section, key);
		if (node is YamlMappingNode levelMap)
		{
			Dictionary<int, T?> levels = new();
			foreach (KeyValuePair<YamlNode, YamlNode> level in levelMap.Children)
			{
				// One unreadable level or value drops the whole mapping and leaves dict as it was.
				// Only that first failure is reported, because reading stops there.
				if (ReadScalar<int>(level.Key, section, key) is not { } worldLevel || ReadScalar<T>(level.Value, section, key) is not { } value)
				{
					return;
				}
				levels[worldLevel] = value;
			}
			dict = levels;
		}
		else if (node is not null && ReadScalar<T>(node, section, key) is { } value)
		{
			// A plain scalar becomes the value for world level 0 alone.
			dict = new() { { 0, value } };
		}
	}

	protected static void AssignConfig<T>(ref T? target, T? source)
	{
		// Keeps the first non-null value, so callers must assign from the most specific source to
		// the least specific.
		target ??= source;
	}

	protected static void fillWorldLevels<T>(Dictionary<int, T?>? dict) where T : struct
	{
		if (dict is not { Count: > 0 })
		{
			return;
		}

		T? value = null;
		// Each missing level from 0 up to the highest given level takes the nearest given level
		// below it, or null when there is none below. For example, {2: 3.5, 4: 5} becomes {0:
		// null, 1: null, 2: 3.5, 3: 3.5, 4: 5}. Negative keys are kept but never carried upward.
		for (int level = 0; level <= dict.Keys.Max(); ++level)
		{
			if (dict.TryGetValue(level, out T? given))
			{
				value = given;
			}
			else
			{
				dict[level] = value;
			}
		}
	}

	protected void resolveGroupsForName(List<string> terms, string name)
	{
		foreach (KeyValuePair<string, HashSet<string>> group in groups)
		{
			// Adds each group that holds the name, then the groups that hold that group. The
			// Contains check stops cycles, such as a group listing a group that lists it back.
			if (group.Value.Contains(name.ToLower()) && !terms.Contains(group.Key))
			{
				terms.Add(group.Key);
				resolveGroupsForName(terms, group.Key);
			}
		}
	}
}
