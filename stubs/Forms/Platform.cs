// Stand-in for the Xamarin.Forms Android platform (Xamarin.Forms.Platform.Android): what a real
// platform does, headless. Forms.Init installs the platform services; LoadApplication shows the
// app's MainPage: every page that comes to the top of the navigation or modal stack, or becomes a
// master-detail's Detail, is marked shown, gets Appearing (the page it covers Disappearing), gets
// the renderers the app exports, and its alerts reach the device's screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { Element = handler; Renderer = target; }
		public Type Element { get; }
		public Type Renderer { get; }
	}
}

namespace Xamarin.Forms.Platform.Android
{
	using global::Android.App;
	using global::Android.Content;
	using global::Android.OS;

	public static class Forms
	{
		public static Context Context { get; private set; }
		public static bool IsInitialized { get; private set; }

		public static void Init(Context activity, Bundle bundle)
		{
			Context = activity;
			if (IsInitialized) return;
			IsInitialized = true;
			Device.PlatformServices = new HeadlessPlatformServices();
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, SystemResources>();
		}

		class SystemResources : ISystemResourcesProvider
		{
			public IResourceDictionary GetSystemResources() => new ResourceDictionary();
		}

		class HeadlessPlatformServices : IPlatformServices
		{
			public bool IsInvokeRequired => false;
			public string RuntimePlatform => Device.Android;
			public OSAppTheme RequestedTheme => OSAppTheme.Light;
			/// <summary>
			/// IsInvokeRequired is always false and the action runs at once on the caller's thread,
			/// while Android posts it to the main looper. Code that expects the UI thread here runs
			/// on whatever thread calls it.
			/// </summary>
			public void BeginInvokeOnMainThread(Action action) => action();
			public Ticker CreateTicker() => new TimerTicker();
			public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
			public string GetHash(string input) => GetMD5Hash(input);
			public string GetMD5Hash(string input) => Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
			/// <summary>
			/// Uses fixed sizes for every element type and ignores targetElementType and
			/// useOldSizes, which Android's platform takes into account.
			/// </summary>
			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
				size == NamedSize.Micro ? 10 : size == NamedSize.Small ? 12 : size == NamedSize.Medium ? 16 : size == NamedSize.Large ? 20 : 14;
			public Color GetNamedColor(string name) => Color.Default;
			public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri, cancellationToken);
			public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();
			/// <summary>
			/// Only prints the address, whereas Android opens it in another app through an intent.
			/// </summary>
			public void OpenUriAction(Uri uri) => DeviceScreen.Print($"[browser] opened {uri}");
			public void StartTimer(TimeSpan interval, Func<bool> callback)
			{
				Timer timer = null;
				// The callback runs on a thread-pool timer thread, not on the main thread as on
				// Android, and the timer stops the first time the callback returns false.
				timer = new Timer(_ => { if (!callback()) timer.Dispose(); }, null, interval, interval);
			}
			public void QuitApplication() { }
			/// <summary>
			/// Every view measures as 100 by 40 whatever the constraints, whereas Android measures
			/// the native view.
			/// </summary>
			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
		}

		/// <summary>The app's private storage (image cache), in a folder of the temp directory.</summary>
		class AppStore : IIsolatedStorageFile
		{
			static readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tortetix-store")).FullName;
			static string Full(string path) => Path.Combine(root, path);
			public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
			public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
			public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
		}

		class TimerTicker : Ticker
		{
			Timer timer;
			protected override void EnableTimer() => timer = new Timer(_ => SendSignals(), null, 16, 16);
			protected override void DisableTimer() => timer?.Dispose();
		}
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
		public TElement OldElement { get; }
		public TElement NewElement { get; }
	}

	public interface IVisualElementRenderer
	{
		VisualElement Element { get; }
		void SetElement(VisualElement element);
	}

	public class VisualElementRenderer<TElement> : IVisualElementRenderer where TElement : VisualElement
	{
		public TElement Element { get; private set; }
		VisualElement IVisualElementRenderer.Element => Element;
		protected Context Context => Forms.Context;

		public void SetElement(VisualElement element)
		{
			var old = Element;
			Element = (TElement)element;
			OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
	}

	public class PageRenderer : VisualElementRenderer<Page> { }

	public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View
	{
		public TNativeView Control { get; private set; }
		protected void SetNativeControl(TNativeView control) => Control = control;
	}

	public class FormsApplicationActivity : Activity
	{
		Application application;

		protected void LoadApplication(Application application)
		{
			this.application = application;
			HeadlessPlatform.Load(application);
		}

		protected override void OnStart() { base.OnStart(); application?.SendStart(); }
		protected override void OnStop() { base.OnStop(); application?.SendSleep(); }
		protected override void OnResume() { base.OnResume(); if (started) application?.SendResume(); started = true; }
		bool started;
	}

	/// <summary>The headless platform: keeps track of what is on screen.</summary>
	public static class HeadlessPlatform
	{
		static Application app;
		static List<Page> shown = new List<Page>();
		static readonly HashSet<Page> hooked = new HashSet<Page>();
		static readonly ConditionalWeakTable<Element, IVisualElementRenderer> renderers = new ConditionalWeakTable<Element, IVisualElementRenderer>();
		static Dictionary<Type, Type> registry;
		static readonly object gate = new object();

		/// <summary>The alert on screen, with the page that shows it; null when there is none.</summary>
		public static AlertArguments PendingAlert { get; private set; }

		/// <summary>The page on top, and the master-detail page it is the Detail of (or null).</summary>
		public static Page TopPage => shown.LastOrDefault();
		public static MasterDetailPage ShownMasterDetail => shown.OfType<MasterDetailPage>().LastOrDefault();

		public static void Load(Application application)
		{
			if (app != null)
			{
				foreach (var p in shown) p.SendDisappearing();
				MessagingCenter.Unsubscribe<Page, AlertArguments>(typeof(HeadlessPlatform), Page.AlertSignalName);
			}
			app = application;
			shown = new List<Page>();
			hooked.Clear();
			PendingAlert = null;
			MessagingCenter.Subscribe<Page, AlertArguments>(typeof(HeadlessPlatform), Page.AlertSignalName, (page, args) =>
			{
				PendingAlert = args;
				args.Result.Task.ContinueWith(_ => { if (PendingAlert == args) PendingAlert = null; });
			});
			app.ModalPushed += (s, e) => Refresh();
			app.ModalPopped += (s, e) => Refresh();
			app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Refresh(); };
			Refresh();
		}

		/// <summary>The user answers the alert on screen.</summary>
		public static bool AnswerAlert(bool accept)
		{
			var alert = PendingAlert;
			if (alert == null) return false;
			PendingAlert = null;
			alert.SetResult(accept || alert.Cancel == null);
			return true;
		}

		static void Hook(Page page)
		{
			if (!hooked.Add(page)) return;
			if (page is NavigationPage nav)
			{
				nav.Pushed += (s, e) => Refresh();
				nav.Popped += (s, e) => Refresh();
				nav.PoppedToRoot += (s, e) => Refresh();
			}
			page.PropertyChanged += (s, e) => { if (e.PropertyName == "Detail" || e.PropertyName == "CurrentPage") Refresh(); };
		}

		static IEnumerable<Page> Chain(Page page)
		{
			while (page != null)
			{
				Hook(page);
				yield return page;
				if (page is NavigationPage nav) page = nav.CurrentPage;
				else if (page is MasterDetailPage md) { if (md.Master != null) { Hook(md.Master); } page = md.Detail; }
				else page = null;
			}
		}

		/// <summary>Works out what is on screen now and tells the pages that came and went.</summary>
		public static void Refresh()
		{
			List<Page> now, gone, came;
			lock (gate)
			{
				var modal = app.MainPage?.Navigation.ModalStack.LastOrDefault();
				now = Chain(modal ?? app.MainPage).ToList();
				gone = shown.Where(p => !now.Contains(p)).ToList();
				came = now.Where(p => !shown.Contains(p)).ToList();
				shown = now;
			}
			foreach (var p in gone) p.SendDisappearing();
			foreach (var p in came)
			{
				Enable(p);
				if (p is MasterDetailPage md && md.Master != null) Enable(md.Master);
			}
			foreach (var p in came) p.SendAppearing();
			foreach (var p in came) CreateRenderers(p);
		}

		static void Enable(Element e)
		{
			if (e is VisualElement v) v.IsPlatformEnabled = true;
			foreach (var child in ((IElementController)e).LogicalChildren.ToList()) if (!(child is Page)) Enable(child);
		}

		/// <summary>Creates the renderers the app exports for a page and the views on it, as Android's platform does.</summary>
		public static void CreateRenderers(Element e)
		{
			if (registry == null)
			{
				registry = new Dictionary<Type, Type>();
				foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
					foreach (var attr in a.GetCustomAttributes<ExportRendererAttribute>())
						registry[attr.Element] = attr.Renderer;
			}
			// Only element types named by the app's ExportRenderer attributes get a renderer, and
			// the nearest exported base type wins because of the break. Android's platform gives
			// every element a renderer and falls back to built-in defaults.
			for (var t = e.GetType(); t != null; t = t.BaseType)
			{
				if (registry.TryGetValue(t, out var rendererType))
				{
					if (!renderers.TryGetValue(e, out _))
					{
						var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType);
						renderers.Add(e, renderer);
						renderer.SetElement((VisualElement)e);
					}
					break;
				}
			}
			foreach (var child in ((IElementController)e).LogicalChildren.ToList()) if (!(child is Page)) CreateRenderers(child);
		}
	}
}
