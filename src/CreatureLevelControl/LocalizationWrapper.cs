namespace CreatureLevelControl;

public static class LocalizationWrapper
{
	// The game's word for the English text, found under the token of its words in lower case joined by '_'.
	public static string getTranslation(string text)
	{
		// "Copper Ore" becomes "$copper_ore". An unknown token comes back unchanged, so the input
		// is returned.
		string token = "$" + text.ToLower().Replace(' ', '_');
		string translation = Localization.instance.Localize(token);
		return translation == token ? text : translation;
	}
}
