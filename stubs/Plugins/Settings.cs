// Replacement for Xam.Plugins.Settings (Plugin.Settings): the app's settings are kept in a JSON
// file (CrossSettings.FilePath, set by the launcher), so the next start reads what this one wrote.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Plugin.Settings.Abstractions
{
	public interface ISettings
	{
		T GetValueOrDefault<T>(string key, T defaultValue);
		bool AddOrUpdateValue<T>(string key, T value);
	}
}

namespace Plugin.Settings
{
	using Plugin.Settings.Abstractions;

	public static class CrossSettings
	{
		public static string FilePath { get; set; } = Path.Combine(Path.GetTempPath(), "tortetix-settings.json");
		public static ISettings Current { get; } = new FileSettings();

		class FileSettings : ISettings
		{
			readonly object gate = new object();

			Dictionary<string, string> Read() => File.Exists(FilePath)
				? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
				: new Dictionary<string, string>();

			public T GetValueOrDefault<T>(string key, T defaultValue)
			{
				lock (gate)
				{
					return Read().TryGetValue(key, out var json) ? JsonConvert.DeserializeObject<T>(json) : defaultValue;
				}
			}

			public bool AddOrUpdateValue<T>(string key, T value)
			{
				lock (gate)
				{
					var values = Read();
					values[key] = JsonConvert.SerializeObject(value);
					File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
					return true;
				}
			}
		}
	}
}

namespace Plugin.Connectivity.Abstractions
{
	public interface IConnectivity
	{
		bool IsConnected { get; }
	}
}

namespace Plugin.Connectivity
{
	using Plugin.Connectivity.Abstractions;

	/// <summary>Replacement for Xam.Plugin.Connectivity: connected while a network interface is up, unless the launcher's `net off` says the radio is off.</summary>
	public static class CrossConnectivity
	{
		public static bool RadioOff { get; set; }
		public static IConnectivity Current { get; } = new Connectivity();

		class Connectivity : IConnectivity
		{
			public bool IsConnected => !RadioOff && System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
		}
	}
}
