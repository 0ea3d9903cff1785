// The launcher's phone: plays Android's part for the app. It starts the activity marked
// MainLauncher, shows the screen as text (the top page's title and its elements numbered, the
// main screen's menu, a pending alert) and takes touches and device events as typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace TorteTix.Device
{
	public class Phone
	{
		readonly List<Element> numbered = new List<Element>();

		public const string Help = "tap N | type N TEXT | pick N INDEX | step N VALUE | select N ITEM | back | alert ok|cancel | map LAT LON | gps LAT LON | fb [ID] | push TITLE | MSG | PARAM-JSON [| TAG] | home | resume | notification | net on|off | quit";

		/// <summary>Starts the app as Android does: the activity marked MainLauncher, with OnCreate.</summary>
		public static void Launch()
		{
			// Takes the first loaded type whose Activity attribute has MainLauncher set, whereas
			// Android starts the activity that its manifest lists as the launcher, which Xamarin
			// builds from that flag.
			var main = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
				.First(t => t.GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().Any(a => a.MainLauncher));
			ActivityManager.Start(new Intent(null, main));
		}

		public static Page Top => HeadlessPlatform.TopPage;

		/// <summary>The screen as text.</summary>
		public string Screen()
		{
			for (int attempt = 0; ; attempt++)
			{
				try { return Render(); }
				catch (InvalidOperationException) when (attempt < 5) { Thread.Sleep(50); }
			}
		}

		string Render()
		{
			numbered.Clear();
			var sb = new StringBuilder();
			var page = Top;
			if (page == null) return "(nothing on screen)";
			sb.AppendLine($"== {page.Title} ==");
			var md = HeadlessPlatform.ShownMasterDetail;
			if (md?.Master != null) Walk(md.Master, sb);
			Walk(page, sb);
			var alert = HeadlessPlatform.PendingAlert;
			if (alert != null)
				sb.AppendLine($"ALERT {alert.Title}: {alert.Message} [ok: {alert.Accept ?? alert.Cancel}]" + (alert.Accept != null ? $" [cancel: {alert.Cancel}]" : ""));
			if (!ActivityManager.InForeground)
				sb.AppendLine("(the app is in the background)");
			return sb.ToString().TrimEnd();
		}

		void Walk(Element e, StringBuilder sb)
		{
			if (e is VisualElement v && !v.IsVisible) return;
			string line = Describe(e);
			if (line != null)
			{
				numbered.Add(e);
				sb.AppendLine($"{numbered.Count}. {line}");
			}
			if (e is ListView || e is Xamarin.Forms.Maps.Map) return;
			foreach (var child in ((IElementController)e).LogicalChildren.ToList())
				if (!(child is Page)) Walk(child, sb);
		}

		static string Describe(Element e)
		{
			switch (e)
			{
				case FontAwesomeIconLabel _:
					return null;
				case Label l:
					return string.IsNullOrEmpty(l.Text) ? null : $"label \"{l.Text}\"";
				case Entry en:
					var text = en.IsPassword && !string.IsNullOrEmpty(en.Text) ? new string('*', en.Text.Length) : en.Text;
					return $"entry [{en.Placeholder}] \"{text}\"" + (en.IsEnabled ? "" : " (disabled)");
				case Button b:
					return $"button \"{b.Text}\"" + (b.IsEnabled ? "" : " (disabled)");
				case Picker p:
					return $"picker [{string.Join("|", p.Items)}] selected: {(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "none")}";
				case Stepper s:
					return $"stepper {s.Value}";
				case ListView list:
					return "list: " + string.Join(" | ", Items(list));
				case Xamarin.Forms.Maps.Map map:
					return $"map centre {map.VisibleRegion?.Center.ToString() ?? "(not placed)"}";
				case LoadingOverlayAbsoluteLayout _:
				case ActivityIndicator a when a.IsRunning:
					return "(loading)";
				default:
					return null;
			}
		}

		static IEnumerable<string> Items(ListView list)
		{
			foreach (var item in (list.ItemsSource ?? new object[0]).Cast<object>().ToList())
			{
				var mark = Equals(item, list.SelectedItem) ? "*" : "";
				if (item is string s) { yield return s + mark; continue; }
				var cell = list.ItemTemplate?.CreateContent() as ViewCell;
				if (cell == null) { yield return item + mark; continue; }
				cell.BindingContext = item;
				var labels = Descendants(cell.View).OfType<Label>().Select(l => l.Text);
				yield return string.Concat(labels) + (cell.View.HorizontalOptions.Alignment == LayoutAlignment.End ? " [right]" : "");
			}
		}

		static IEnumerable<Element> Descendants(Element e) =>
			new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Descendants));

		/// <summary>Runs one typed command; returns false for quit.</summary>
		public bool Run(string command)
		{
			var words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) return true;
			if (numbered.Count == 0) Screen();
			Element At(int i) => i >= 1 && i <= numbered.Count ? numbered[i - 1] : throw new ArgumentException($"no element {i}");
			int N() => int.Parse(words[1]);
			string Rest() => words.Length > 2 ? words[2] : "";
			double D(string s) => double.Parse(s, CultureInfo.InvariantCulture);
			switch (words[0])
			{
				case "quit":
					return false;
				case "tap":
					var target = At(N());
					if (target is Button button && button.IsEnabled) ((IButtonController)button).SendClicked();
					else throw new ArgumentException("that is not an enabled button");
					break;
				case "type":
					var entry = (Entry)At(N());
					if (!entry.IsEnabled) throw new ArgumentException("that entry is disabled");
					entry.Text = Rest();
					break;
				case "pick":
					((Picker)At(N())).SelectedIndex = int.Parse(Rest());
					break;
				case "step":
					// Presses + or − one Increment at a time, as a user does: each press raises its own ValueChanged.
					var stepper = (Stepper)At(N());
					var goal = Math.Max(stepper.Minimum, Math.Min(stepper.Maximum, D(Rest())));
					while (Math.Abs(goal - stepper.Value) >= stepper.Increment)
						stepper.Value += Math.Sign(goal - stepper.Value) * stepper.Increment;
					break;
				case "select":
					var list = (ListView)At(N());
					var items = (list.ItemsSource ?? new object[0]).Cast<object>().ToList();
					list.SelectedItem = items.FirstOrDefault(i => string.Equals(i.ToString(), Rest(), StringComparison.OrdinalIgnoreCase))
						?? (int.TryParse(Rest(), out var index) ? items[index] : throw new ArgumentException("no such item"));
					break;
				// Pops the top modal page, or else the navigation stack, straight away. Android's
				// Forms platform first asks the page through its back-button handler, which can
				// keep the page open, and this path skips that.
				case "back":
					var nav = Application.Current.MainPage.Navigation;
					if (nav.ModalStack.Count > 0) nav.PopModalAsync();
					else nav.PopAsync();
					break;
				case "alert":
					HeadlessPlatform.AnswerAlert(words.Length > 1 && words[1] == "ok");
					break;
				case "map":
					var coords = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					Android.Gms.Maps.GoogleMap.Shown.Click(D(coords[1]), D(coords[2]));
					break;
				case "gps":
					var fix = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					Android.Locations.LocationManager.Fix = new Android.Locations.Location { Latitude = D(fix[1]), Longitude = D(fix[2]) };
					break;
				case "fb":
					(Xamarin.Auth.OAuth2Authenticator.Pending ?? throw new ArgumentException("no Facebook sign-in is open")).Answer(words.Length > 1 ? words[1] : null);
					break;
				case "push":
					var parts = command.Substring(4).Split('|').Select(p => p.Trim()).ToArray();
					Gcm.Client.GcmClient.Deliver(new Dictionary<string, string>
					{
						["title"] = parts[0], ["msg"] = parts.ElementAtOrDefault(1), ["param"] = parts.ElementAtOrDefault(2),
						["tag"] = parts.Length > 3 ? parts[3] : TorteTix.Droid.MyBroadcastReceiver.TAG
					});
					break;
				case "home":
					ActivityManager.Home();
					break;
				case "resume":
					ActivityManager.Resume();
					break;
				case "notification":
					if (!NotificationManager.Instance.OpenLast()) throw new ArgumentException("no notification");
					break;
				case "net":
					Plugin.Connectivity.CrossConnectivity.RadioOff = words.Length > 1 && words[1] == "off";
					break;
				default:
					throw new ArgumentException("unknown command; " + Help);
			}
			return true;
		}

		/// <summary>Waits until the screen has stopped changing and shows no spinner (the app's requests answered).</summary>
		public string Settle(int quietMs = 400, int maxMs = 10000)
		{
			var last = Screen();
			var quietSince = Environment.TickCount64;
			var start = quietSince;
			while (Environment.TickCount64 - start < maxMs)
			{
				Thread.Sleep(50);
				var now = Screen();
				if (now != last || now.Contains("(loading)")) { last = now; quietSince = Environment.TickCount64; }
				else if (Environment.TickCount64 - quietSince >= quietMs) break;
			}
			return last;
		}
	}
}
