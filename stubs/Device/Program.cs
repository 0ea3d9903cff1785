// The launcher: starts the replacement service on a free 127.0.0.1 port (or uses --service URL),
// points the app at it and starts MainActivity, then prints the screen after each typed command.
//   dotnet run --project stubs/Device [-- --service URL] [--phone DIR] [--reset] [--offline]
using System;
using System.IO;
using Android.App;
using Plugin.Settings;
using TorteTix.Server;

namespace TorteTix.Device
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string service = null, phoneDir = Path.Combine(Directory.GetCurrentDirectory(), "stubs", "Device", "phone");
			bool reset = false;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--service") service = args[++i];
				else if (args[i] == "--phone") phoneDir = Path.GetFullPath(args[++i]);
				else if (args[i] == "--reset") reset = true;
				else if (args[i] == "--offline") Plugin.Connectivity.CrossConnectivity.RadioOff = true;
			}
			if (reset && Directory.Exists(phoneDir)) Directory.Delete(phoneDir, true);
			Directory.CreateDirectory(phoneDir);
			CrossSettings.FilePath = Path.Combine(phoneDir, "settings.json");

			if (service == null)
			{
				var data = Path.Combine(phoneDir, "service.json");
				if (!File.Exists(data)) File.Copy(Path.Combine(AppContext.BaseDirectory, "seed.json"), data);
				service = MobileApi.StartAsync(data).GetAwaiter().GetResult().Address();
				Console.WriteLine($"service: {service} (data: {data})");
			}
			Settings.ServiceUrl = service.TrimEnd('/');
			Settings.ChatHubUrl = Settings.ServiceUrl + "/";
			Console.WriteLine($"phone: {phoneDir}");
			Console.WriteLine(Phone.Help);

			DeviceScreen.Printed += line => Console.WriteLine(line);
			var phone = new Phone();
			try { Phone.Launch(); }
			catch (Exception e) { Console.WriteLine($"[crash] {e.GetBaseException().Message}"); }
			Console.WriteLine(phone.Settle());
			string command;
			while ((command = Console.ReadLine()) != null)
			{
				Console.WriteLine("> " + command);
				try
				{
					if (!phone.Run(command)) break;
				}
				catch (Exception e)
				{
					Console.WriteLine($"! {e.GetBaseException().Message}");
				}
				Console.WriteLine(phone.Settle());
			}
			return 0;
		}
	}
}
