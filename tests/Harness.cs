using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Plugin.Settings;
using TorteTix.Device;
using TorteTix.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorteTix.Tests
{
	/// <summary>A phone with the app, on a fresh copy of the replacement service's seed data.</summary>
	public sealed class Harness : IDisposable
	{
		readonly string dir = Directory.CreateTempSubdirectory("tortetix-test").FullName;
		public readonly WebApplication Service;
		public readonly Phone Phone = new Phone();

		public Harness()
		{
			// The app's continuations run on the thread pool, as on the launcher, not on the test runner's context.
			SynchronizationContext.SetSynchronizationContext(null);
			// The app blocks on some of its own calls (Task.Run(...).Result), as it would on a phone's UI thread.
			ThreadPool.SetMinThreads(32, 32);
			var data = Path.Combine(dir, "service.json");
			File.Copy(Path.Combine(AppContext.BaseDirectory, "seed.json"), data);
			Service = MobileApi.StartAsync(data).GetAwaiter().GetResult();
			Settings.ServiceUrl = Service.Address();
			Settings.ChatHubUrl = Settings.ServiceUrl + "/";
			CrossSettings.FilePath = Path.Combine(dir, "settings.json");
			Plugin.Connectivity.CrossConnectivity.RadioOff = false;
			Android.Locations.LocationManager.Fix = null;
			lock (DeviceScreen.Lines) DeviceScreen.Lines.Clear();
		}

		public Data Data => Service.Services.GetRequiredService<Data>();

		public string Start()
		{
			Phone.Launch();
			return Settle();
		}

		/// <summary>Runs the commands as typed on the launcher; returns the screen after the last.</summary>
		public string Do(params string[] commands)
		{
			string screen = null;
			foreach (var c in commands)
			{
				Phone.Run(c);
				screen = Settle();
			}
			return screen;
		}

		/// <summary>The number of the element on screen whose line holds the text (the skip-th such line).</summary>
		public int N(string text, int skip = 0)
		{
			var line = Phone.Screen().Split('\n').Where(l => l.Contains(text) && char.IsDigit(l[0])).Skip(skip).First();
			return int.Parse(line.Substring(0, line.IndexOf('.')));
		}

		public string Tap(string text, int skip = 0) => Do($"tap {N(text, skip)}");

		public string SignIn(string email, string password) =>
			Do("tap 2", "type 1 " + email, "type 2 " + password, "tap 3");

		/// <summary>Waits for the service to answer what the app asked, then for the screen to settle.</summary>
		public string Settle()
		{
			var end = Environment.TickCount64 + 5000;
			do Thread.Sleep(50); while (Data.Requests > 0 && Environment.TickCount64 < end);
			return Phone.Settle(400);
		}

		public List<string> Printed
		{
			get { lock (DeviceScreen.Lines) return DeviceScreen.Lines.ToList(); }
		}

		public static void Until(Func<bool> condition, int ms = 10000)
		{
			var end = Environment.TickCount64 + ms;
			while (!condition() && Environment.TickCount64 < end) Thread.Sleep(25);
			Assert.True(condition());
		}

		public void Dispose()
		{
			ActivityManager.Home();
			Settle();
			Service.StopAsync(new CancellationTokenSource(500).Token).GetAwaiter().GetResult();
			Service.DisposeAsync().AsTask().GetAwaiter().GetResult();
			try { Directory.Delete(dir, true); } catch (IOException) { }
		}
	}
}
