// Stand-in for the ServerSync library: no network, a synced value is this process's own.
using System;

namespace ServerSync;

public class ConfigSync(string name)
{
	public readonly string Name = name;
}

public class CustomSyncedValue<T>(ConfigSync configSync, string identifier, T value)
{
	public readonly string Identifier = $"{configSync.Name}/{identifier}";
	private T value = value;
	public event Action? ValueChanged;

	public T Value
	{
		get => value;
		set
		{
			this.value = value;
			ValueChanged?.Invoke();
		}
	}
}
