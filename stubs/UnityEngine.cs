// Stand-in for Unity's UnityEngine: the few members this mod calls, with no engine behind them.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class Object
{
	public string name = "";
}

public class Component : Object
{
	public GameObject gameObject = null!;
	public T? GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
}

public class MonoBehaviour : Component
{
}

public class GameObject : Object
{
	private readonly List<Component> components = new();

	public GameObject(string name) => this.name = name;

	public T AddComponent<T>() where T : Component, new()
	{
		T component = new() { name = name, gameObject = this };
		components.Add(component);
		return component;
	}

	public T? GetComponent<T>() where T : Component => components.Find(c => c is T) as T;
}

public static class Application
{
	// what OpenURL was handed, for the host to see
	public static readonly List<string> openedURLs = new();
	public static void OpenURL(string url) => openedURLs.Add(url);
}

public static class GUILayout
{
	// the label of the button that the host presses at the next draw
	public static string? pressedButton;
	/// <summary>
	/// Never flips, unlike Unity, where a click returns the changed state.
	/// </summary>
	public static bool Toggle(bool value, string text) => value;
	public static bool Button(string text) => text == pressedButton;
}
