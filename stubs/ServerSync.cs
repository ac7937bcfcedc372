// Stand-in for the ServerSync library: no network, a synced value is this process's own.
using System;

namespace ServerSync;

public class ConfigSync
{
	public ConfigSync(string name)
	{
	}
}

public class CustomSyncedValue<T>
{
	private T value;
	public event Action? ValueChanged;

	public CustomSyncedValue(ConfigSync configSync, string identifier, T value) => this.value = value;

	public T Value
	{
		get => value;
		set
		{
			// Sent to no peer, unlike ServerSync.
			this.value = value;
			ValueChanged?.Invoke();
		}
	}
}
