// Stand-ins for Google Cloud Messaging (Gcm.Client) and the Azure Notification Hub client
// (WindowsAzure.Messaging). No message leaves the machine: registering hands the app's GCM service
// a new registration id, the hub keeps its registrations with their tags, and the launcher's
// `push` command delivers a message to the service as GCM would.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;

namespace Gcm.Client
{
	public abstract class GcmServiceBase : Service
	{
		protected GcmServiceBase(string[] senderIds) { SenderIds = senderIds; }
		public string[] SenderIds { get; }
		protected abstract void OnMessage(Context context, Intent intent);
		protected abstract void OnRegistered(Context context, string registrationId);
		protected abstract void OnUnRegistered(Context context, string registrationId);
		protected abstract void OnError(Context context, string errorId);

		internal void Message(Intent intent) => OnMessage(this, intent);
		internal void Registered(string id) => OnRegistered(this, id);
		internal void UnRegistered(string id) => OnUnRegistered(this, id);
	}

	/// <summary>The app's receiver names the service GCM hands its messages to.</summary>
	public abstract class GcmBroadcastReceiverBase<TService> where TService : GcmServiceBase, new()
	{
		internal static GcmServiceBase CreateService() => new TService();
	}

	public static class GcmClient
	{
		static GcmServiceBase service;
		static int next;
		public static string RegistrationId { get; private set; }

		public static void CheckDevice(Context context) { }
		public static void CheckManifest(Context context) { }

		public static void Register(Context context, params string[] senderIds)
		{
			RegistrationId = $"gcm-{Environment.ProcessId}-{++next}";
			Service().Registered(RegistrationId);
		}

		public static void UnRegister(Context context)
		{
			if (RegistrationId == null) return;
			var id = RegistrationId;
			RegistrationId = null;
			Service().UnRegistered(id);
		}

		/// <summary>A GCM message reaches the app's service as an intent with the message's extras.</summary>
		public static void Deliver(IDictionary<string, string> extras)
		{
			var intent = new Intent();
			foreach (var kv in extras) intent.PutExtra(kv.Key, kv.Value);
			Service().Message(intent);
		}

		static GcmServiceBase Service()
		{
			if (service != null) return service;
			var receiver = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
				.First(t => !t.IsAbstract && t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(GcmBroadcastReceiverBase<>));
			return service = (GcmServiceBase)receiver.BaseType.GetMethod("CreateService", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, null);
		}
	}
}

namespace WindowsAzure.Messaging
{
	public class Registration
	{
		public string PNSHandle { get; set; }
		public string[] Tags { get; set; }
	}

	public class NotificationHub
	{
		/// <summary>The hub's registrations, by hub name.</summary>
		public static readonly Dictionary<string, List<Registration>> Registrations = new Dictionary<string, List<Registration>>();
		readonly string name;

		public NotificationHub(string notificationHubName, string connectionString, Context context)
		{
			name = notificationHubName;
			lock (Registrations) if (!Registrations.ContainsKey(name)) Registrations[name] = new List<Registration>();
		}

		public void UnregisterAll(string pnsHandle)
		{
			lock (Registrations) Registrations[name].RemoveAll(r => r.PNSHandle == pnsHandle);
		}

		public Registration Register(string pnsHandle, params string[] tags)
		{
			var registration = new Registration { PNSHandle = pnsHandle, Tags = tags };
			lock (Registrations) Registrations[name].Add(registration);
			DeviceScreen.Print($"[hub {name}] registered {pnsHandle} tags: {string.Join(",", tags)}");
			return registration;
		}
	}
}
