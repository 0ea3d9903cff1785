/*
 * Android GCM service that registers the device with an Azure notification hub and turns incoming
 * pushes into in-app handling or a system notification. OnRegistered keeps the registration id,
 * clears hub registrations for the stored and new ids, and registers under the receiver tag,
 * saving the id in Settings.PNSId on success. OnMessage acts only on messages whose tag matches
 * that receiver tag and that carry both msg and param, where param is JSON for a PushParam. While
 * App.IsAppRunning is true the push goes to App.MasterDetailPage.HandlePush; otherwise
 * CreateNotification posts a notification that opens MainActivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Gcm.Client;
using TorteTix.Droid;
using WindowsAzure.Messaging;
using Xamarin;
using Newtonsoft.Json;

namespace TorteTix.Droid
{
	[Service]
	public class PushHandlerService : GcmServiceBase
	{
		#region Constructor
		public PushHandlerService() : base(new string[] { "YOUR_GCM_SENDER_ID" }) 
		{
		}
		#endregion

		public static string RegistrationID { get; private set; }
		NotificationHub Hub { get; set; }

		protected override void OnError(Context context, string errorId)
		{
			Insights.Report(new Exception(string.Format("Hub Register exception: OnError - ErrorId {0}", errorId)));
		}

		protected override void OnMessage(Context context, Intent intent) 
		{
			var message = new StringBuilder();
			if (intent != null && intent.Extras != null)
			{
				foreach (var key in intent.Extras.KeySet()) {
					message.AppendLine(key + "=" + intent.Extras.Get(key).ToString());
				}
			}
			string msg = intent.Extras.GetString("msg");
			// Missing or empty extras become empty strings, and the title falls back to "New
			// Notification".
			string parameters = string.IsNullOrEmpty(intent.Extras.GetString("param")) ? string.Empty : intent.Extras.GetString("param");
			string tickerText = string.IsNullOrEmpty(intent.Extras.GetString("tickerText")) ? string.Empty : intent.Extras.GetString("tickerText");
			string title = string.IsNullOrEmpty(intent.Extras.GetString("title")) ? "New Notification" : intent.Extras.GetString("title");
			string tag = string.IsNullOrEmpty(intent.Extras.GetString("tag")) ? string.Empty : intent.Extras.GetString("tag");
			// The comparison ignores case, so messages without a tag or with any other tag are
			// dropped.
			if (string.IsNullOrEmpty(tag) || !tag.ToLower().Equals(MyBroadcastReceiver.TAG.ToLower())) return;
			if (!string.IsNullOrEmpty(msg) && !string.IsNullOrEmpty(parameters))
			{
				var pp = Newtonsoft.Json.JsonConvert.DeserializeObject<PushParam>(parameters);
				if (App.IsAppRunning)
				{
					// App.MasterDetailPage is set only after a profile loads in App.Init, and the
					// same path registers for pushes.
					App.MasterDetailPage.HandlePush(pp);
				}
				else
				{
					CreateNotification(title, msg, tickerText, parameters);
				}
			}
		}

		protected override void OnRegistered(Context context, string registrationId)
		{
			RegistrationID = registrationId;
			// Built from the global configuration, so Settings.GlobalConfigs must already be
			// loaded.
			Hub = new NotificationHub(Settings.GlobalConfigs.NotificationHubName, Settings.GlobalConfigs.NotificationHubConnectionString, context);
			try
			{
				// Removes earlier registrations for the last stored id and for the new id before
				// registering again; a failure here is reported and registration still goes ahead.
				if (!string.IsNullOrEmpty(Settings.PNSId))
					Hub.UnregisterAll(Settings.PNSId);
				Hub.UnregisterAll(registrationId);
			}
			catch (Exception ex)
			{
				Insights.Report(new Exception(string.Format("Hub Unregister All exception: {0}", ex.Message)));
			}
			List<string> tags = new List<string>() { MyBroadcastReceiver.TAG };
			try
			{
				var hubRegistration = Hub.Register(registrationId, tags.ToArray());
				// PNSId changes only when Register does not throw, so the next OnRegistered can
				// unregister the id that actually succeeded.
				Settings.PNSId = registrationId;
			}
			catch (Exception ex)
			{
				Insights.Report(new Exception(string.Format("Hub Register exception: {0}", ex.Message)));
			}
		}

		protected override void OnUnRegistered(Context context, string registrationId) 
		{
			// Hub is set in OnRegistered; if that never ran in this instance, it is made here.
			if (Hub == null)
				Hub = new NotificationHub(Settings.GlobalConfigs.NotificationHubName, Settings.GlobalConfigs.NotificationHubConnectionString, context);
			Hub.UnregisterAll(registrationId);
		}

		void CreateNotification(string title, string desc, string tickerText, string parameters = null) 
		{
			//Create notification
			var notificationIntent = new Intent(this, typeof(MainActivity));
			// The param extra is always present, holding the literal "param" when no parameters
			// were given.
			notificationIntent.PutExtra("param", !string.IsNullOrEmpty(parameters) ? parameters : "param");
			var stackBuilder = global::Android.App.TaskStackBuilder.Create(this);
			stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(MainActivity)));
			stackBuilder.AddNextIntent(notificationIntent);
			// Request code 0 with OneShot lets the pending intent fire only once.
			var pendingIntent = stackBuilder.GetPendingIntent(0, global::Android.App.PendingIntentFlags.OneShot);                                        
			var builder = new Notification.Builder(this)
				.SetContentIntent(pendingIntent)
				.SetContentTitle(title)
				.SetContentText(desc)
				.SetSmallIcon(Resource.Drawable.ic_launcher)
					.SetVibrate(new long[]{ 1000, 1000 })
					.SetVisibility(NotificationVisibility.Public)
					.SetTicker(tickerText);
			var notification = builder.Build();
			// Assigning AutoCancel dismisses the notification when the user taps it.
			notification.Flags = NotificationFlags.AutoCancel;
			//Show notification
			var manager = GetSystemService(Context.NotificationService) as NotificationManager;
			// The fixed id 0 makes each new notification replace the one this service posted
			// before.
			manager.Notify(0, notification);                                
		}
	}
}
