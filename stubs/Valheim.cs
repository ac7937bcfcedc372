// Stand-in for the Valheim game's classes that this mod reads; the host fills them as the game would.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
	public ItemData m_itemData = new();

	public class ItemData
	{
		public SharedData m_shared = new();

		public class SharedData
		{
			public string m_name = "";
		}
	}
}

public class ObjectDB : MonoBehaviour
{
	public static ObjectDB? instance;
	public List<GameObject> m_items = new();

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Awake() => instance = this;
}

public class Localization
{
	public static Localization instance = new();

	// language name to token (without $) to word; the host fills it as the game's language files would
	public static readonly Dictionary<string, Dictionary<string, string>> languages = new();
	private Dictionary<string, string> words = new();

	public void SetupLanguage(string language) => words = languages.TryGetValue(language, out Dictionary<string, string>? table) ? table : new();

	public string Localize(string text) => Regex.Replace(text, @"\$(\w+)", m => words.TryGetValue(m.Groups[1].Value, out string? word) ? word : m.Value);
}
