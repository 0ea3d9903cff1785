// Stand-in for Xamarin.Android (Mono.Android): only the members that the app's Droid code calls.
// Nothing here runs on a device: what Android would show (toasts, notifications, opened URLs,
// started activities) is printed on the launcher's screen through DeviceScreen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.App
{
	/// <summary>The launcher's screen: every line Android would show the user.</summary>
	public static class DeviceScreen
	{
		public static readonly List<string> Lines = new List<string>();
		public static event Action<string> Printed;

		public static void Print(string line)
		{
			lock (Lines) Lines.Add(line);
			Printed?.Invoke(line);
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public bool MainLauncher { get; set; }
		public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
		public string Theme { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ServiceAttribute : Attribute { }

	public class Activity : Content.Context
	{
		public Content.Intent Intent { get; set; }
		protected virtual void OnCreate(OS.Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }

		internal void Create() => OnCreate(null);
		internal void Start() => OnStart();
		internal void Resume() => OnResume();
		internal void Pause() => OnPause();
		internal void Stop() => OnStop();
	}

	public class Service : Content.Context { }

	/// <summary>Plays the activity manager: starts activities from intents, sends the foreground one home and back.</summary>
	public static class ActivityManager
	{
		public static Activity Current { get; private set; }
		public static bool InForeground { get; private set; }

		public static void Start(Content.Intent intent)
		{
			if (intent.Component == null)
			{
				DeviceScreen.Print(intent.Data != null ? $"[browser] opened {intent.Data}" : $"[system] opened {intent.Action}");
				return;
			}
			if (Current != null)
			{
				if (InForeground) { Current.Pause(); }
				Current.Stop();
			}
			var activity = (Activity)System.Activator.CreateInstance(intent.Component);
			activity.Intent = intent;
			Current = activity;
			activity.Create();
			activity.Start();
			activity.Resume();
			InForeground = true;
		}

		/// <summary>The home button: the activity goes to the background.</summary>
		public static void Home()
		{
			if (Current == null || !InForeground) return;
			Current.Pause();
			Current.Stop();
			InForeground = false;
		}

		/// <summary>Brings the activity in the background back.</summary>
		public static void Resume()
		{
			if (Current == null || InForeground) return;
			Current.Start();
			Current.Resume();
			InForeground = true;
		}
	}

	public enum NotificationFlags { AutoCancel = 16 }
	public enum NotificationVisibility { Public = 1 }
	[Flags] public enum PendingIntentFlags { OneShot = 1073741824 }

	public class Notification
	{
		public NotificationFlags Flags { get; set; }
		public string Title { get; private set; }
		public string Text { get; private set; }
		public PendingIntent ContentIntent { get; private set; }

		public class Builder
		{
			readonly Notification n = new Notification();
			public Builder(Content.Context context) { }
			public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
			public Builder SetContentTitle(string title) { n.Title = title; return this; }
			public Builder SetContentText(string text) { n.Text = text; return this; }
			/// <summary>
			/// This stub ignores these four setters, while Android applies the icon, vibration,
			/// visibility and ticker to the notification.
			/// </summary>
			public Builder SetSmallIcon(int icon) => this;
			public Builder SetVibrate(long[] pattern) => this;
			public Builder SetVisibility(NotificationVisibility visibility) => this;
			public Builder SetTicker(string ticker) => this;
			public Notification Build() => n;
		}
	}

	public class NotificationManager
	{
		public static readonly NotificationManager Instance = new NotificationManager();
		public Notification Last { get; private set; }

		/// <summary>
		/// This stub ignores the id and keeps only the last notification, whereas Android keeps one
		/// per id and replaces a repeat.
		/// </summary>
		public void Notify(int id, Notification notification)
		{
			Last = notification;
			DeviceScreen.Print($"[notification] {notification.Title}: {notification.Text}");
		}

		/// <summary>The user taps the last notification: its pending intent fires, an auto-cancel one goes away.</summary>
		public bool OpenLast()
		{
			var n = Last;
			if (n == null) return false;
			if (n.Flags.HasFlag(NotificationFlags.AutoCancel)) Last = null;
			n.ContentIntent?.Send();
			return true;
		}
	}

	public class PendingIntent
	{
		readonly Content.Intent intent;
		readonly PendingIntentFlags flags;
		bool sent;
		internal PendingIntent(Content.Intent intent, PendingIntentFlags flags) { this.intent = intent; this.flags = flags; }

		public void Send()
		{
			// Here a sent one-shot intent is skipped silently; Android cancels it after use, so a
			// second send throws.
			if (sent && flags.HasFlag(PendingIntentFlags.OneShot)) return;
			sent = true;
			ActivityManager.Start(intent);
		}
	}

	public class TaskStackBuilder
	{
		readonly List<Content.Intent> intents = new List<Content.Intent>();
		public static TaskStackBuilder Create(Content.Context context) => new TaskStackBuilder();
		public TaskStackBuilder AddParentStack(Java.Lang.Class activity) => this;
		public TaskStackBuilder AddNextIntent(Content.Intent intent) { intents.Add(intent); return this; }
		/// <summary>
		/// Only the last intent is kept, and the request code is ignored, unlike Android, which
		/// builds the whole back stack.
		/// </summary>
		public PendingIntent GetPendingIntent(int requestCode, PendingIntentFlags flags) => new PendingIntent(intents.Last(), flags);
	}
}

namespace Android.Content
{
	public class Context
	{
		public const string NotificationService = "notification";
		public const string LocationService = "location";

		/// <summary>
		/// Only the notification and location services are known here; any other name gives null,
		/// where Android returns that system service.
		/// </summary>
		public virtual object GetSystemService(string name)
		{
			switch (name)
			{
				case NotificationService: return App.NotificationManager.Instance;
				case LocationService: return Locations.LocationManager.Instance;
				default: return null;
			}
		}

		public virtual void StartActivity(Intent intent) => App.ActivityManager.Start(intent);
		public string PackageName => "com.bluebirdlabs.tortetix";
		public PM.PackageManager PackageManager => new PM.PackageManager();
	}

	public class Intent
	{
		public const string ActionView = "android.intent.action.VIEW";
		public Intent() { }
		public Intent(Context context, Type type) { Component = type; }
		public Intent(string action) { Action = action; }
		public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }

		public Type Component { get; set; }
		public string Action { get; set; }
		public Net.Uri Data { get; set; }
		public OS.Bundle Extras { get; set; }

		public Intent PutExtra(string key, string value)
		{
			(Extras = Extras ?? new OS.Bundle()).PutString(key, value);
			return this;
		}

		public string GetStringExtra(string key) => Extras?.GetString(key);
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

	public class PackageInfo
	{
		public string VersionName { get; set; }
	}

	/// <summary>Reads the installed package's version from the app's AndroidManifest.xml.</summary>
	public class PackageManager
	{
		/// <summary>
		/// Both arguments are ignored, and the version is read from a manifest file beside the
		/// program; Android looks up the named installed package.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, int flags)
		{
			var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
			XNamespace android = "http://schemas.android.com/apk/res/android";
			return new PackageInfo { VersionName = (string)manifest.Root.Attribute(android + "versionName") };
		}
	}
}

namespace Android.Net
{
	public class Uri
	{
		readonly string text;
		Uri(string text) { this.text = text; }
		public static Uri Parse(string text) => new Uri(text);
		public override string ToString() => text;
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
	}
}

namespace Android.OS
{
	public class Bundle
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public void PutString(string key, string value) => values[key] = value;
		public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
		public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
		public ICollection<string> KeySet() => values.Keys;
	}
}

namespace Android.Widget
{
	public enum ToastLength { Short, Long }

	public class Toast
	{
		readonly string text;
		Toast(string text) { this.text = text; }
		public static Toast MakeText(Content.Context context, string text, ToastLength duration) => new Toast(text);
		public void Show() => App.DeviceScreen.Print($"[toast] {text}");
	}
}

namespace Java.Lang
{
	public class Class
	{
		public Type Type { get; private set; }
		public static Class FromType(Type type) => new Class { Type = type };
	}
}
