// Stand-in for WinUI 3 / the Windows App SDK and MAUI's Windows head (MauiWinUIApplication, the Windows
// lifecycle events): a console host that builds the MAUI app, creates its window and page handlers,
// keeps the window's state (border, title bar, always on top, maximized) and prints it, and runs until
// Application.Quit().
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;
using Microsoft.Maui.Platform;
using Microsoft.UI.Windowing;

namespace Microsoft.UI.Xaml
{
	public delegate void ApplicationInitializationCallback(ApplicationInitializationCallbackParams p);
	public class ApplicationInitializationCallbackParams { }
	public class LaunchActivatedEventArgs { public string Arguments { get; init; } = ""; }

	public class Application
	{
		readonly ManualResetEventSlim exited = new();
		public static Application Current { get; private set; } = null!;
		public Application() => Current = this;

		// Like WinUI, returns when the application exits (Exit()); the process then ends with code 0.
		public static void Start(ApplicationInitializationCallback callback)
		{
			Microsoft.Maui.WindowsStandIn.Install();
			callback(new ApplicationInitializationCallbackParams());
			Current.OnLaunched(new LaunchActivatedEventArgs { Arguments = string.Join(' ', Environment.GetCommandLineArgs().Skip(1)) });
			Current.exited.Wait();
			Console.WriteLine("Application exited.");
			Environment.Exit(0);
		}

		protected virtual void OnLaunched(LaunchActivatedEventArgs args) { }
		public void Exit() => exited.Set();
	}

	public class Window
	{
		static readonly Dictionary<IntPtr, Window> windows = new();
		public Window()
		{
			// Handles here are 1, 2, 3 and so on, in the order windows are built, and are kept in
			// a static table; WinUI windows have real Win32 window handles instead.
			lock (windows) { Handle = windows.Count + 1; windows[Handle] = this; }
			AppWindow = new AppWindow(new WindowId((ulong)Handle));
		}
		internal IntPtr Handle { get; }
		internal static Window FromHandle(IntPtr hwnd) { lock (windows) return windows[hwnd]; }
		public string Title { get; set; } = "";
		public bool ExtendsContentIntoTitleBar { get; set; }
		public AppWindow AppWindow { get; }
		/// <summary>
		/// Does nothing here; in WinUI, Activate shows the window and brings it to the foreground.
		/// </summary>
		public void Activate() { }
		public override string ToString()
		{
			var p = AppWindow.Presenter as OverlappedPresenter;
			return $"Window: borderless={!p?.HasBorder} titleBar={p?.HasTitleBar} alwaysOnTop={p?.IsAlwaysOnTop} maximized={p?.State == OverlappedPresenterState.Maximized} extendsContentIntoTitleBar={ExtendsContentIntoTitleBar}";
		}
	}
}

namespace Microsoft.UI
{
	public struct WindowId { public ulong Value; public WindowId(ulong value) => Value = value; }
	public static class Win32Interop { public static WindowId GetWindowIdFromWindow(IntPtr hwnd) => new((ulong)hwnd); }
}

namespace Microsoft.UI.Windowing
{
	public class AppWindowPresenter { }
	/// <summary>
	/// WinUI also has a Minimized state, which this enum lacks.
	/// </summary>
	public enum OverlappedPresenterState { Maximized, Restored }
	public class OverlappedPresenter : AppWindowPresenter
	{
		public bool HasBorder { get; private set; } = true;
		public bool HasTitleBar { get; private set; } = true;
		public bool IsAlwaysOnTop { get; set; }
		public OverlappedPresenterState State { get; private set; } = OverlappedPresenterState.Restored;
		public void SetBorderAndTitleBar(bool hasBorder, bool hasTitleBar) { HasBorder = hasBorder; HasTitleBar = hasTitleBar; }
		/// <summary>
		/// Only records the state here; WinUI's Maximize also resizes the window on screen.
		/// </summary>
		public void Maximize() => State = OverlappedPresenterState.Maximized;
	}
	public class AppWindow
	{
		internal AppWindow(WindowId id) => Id = id;
		public WindowId Id { get; }
		public AppWindowPresenter Presenter { get; } = new OverlappedPresenter();
		public static AppWindow GetFromWindowId(WindowId id) => Xaml.Window.FromHandle((IntPtr)id.Value).AppWindow;
	}
}

namespace WinRT.Interop
{
	public static class WindowNative { public static IntPtr GetWindowHandle(object window) => ((Microsoft.UI.Xaml.Window)window).Handle; }
}

namespace Microsoft.Maui.LifecycleEvents
{
	public interface IWindowsLifecycleBuilder : ILifecycleBuilder { }
	public static class WindowsLifecycle { public delegate void OnWindowCreated(Microsoft.UI.Xaml.Window window); }
	public static class WindowsLifecycleExtensions
	{
		public static ILifecycleBuilder AddWindows(this ILifecycleBuilder builder, Action<IWindowsLifecycleBuilder> configure)
		{
			configure(new Builder(builder));
			return builder;
		}
		public static IWindowsLifecycleBuilder OnWindowCreated(this IWindowsLifecycleBuilder builder, WindowsLifecycle.OnWindowCreated del)
		{
			builder.AddEvent(nameof(WindowsLifecycle.OnWindowCreated), del);
			return builder;
		}
		class Builder(ILifecycleBuilder inner) : IWindowsLifecycleBuilder
		{
			public void AddEvent<TDelegate>(string eventName, TDelegate action) where TDelegate : Delegate => inner.AddEvent(eventName, action);
		}
	}
}

namespace Microsoft.Maui
{
	public abstract class MauiWinUIApplication : Microsoft.UI.Xaml.Application, IPlatformApplication
	{
		public IServiceProvider Services { get; protected set; } = null!;
		public IApplication Application { get; protected set; } = null!;
		protected abstract MauiApp CreateMauiApp();

		protected override void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
		{
			IPlatformApplication.Current = this;
			Services = CreateMauiApp().Services;
			Application = Services.GetRequiredService<IApplication>(); // constructs the project's App
			var handler = new StandInApplicationHandler();
			handler.SetMauiContext(new MauiContext(Services));
			Application.Handler = handler;

			var context = new MauiContext(Services.CreateScope().ServiceProvider);
			var window = Application.CreateWindow(null);
			var platformWindow = new Microsoft.UI.Xaml.Window { Title = window.Title ?? "" };
			Services.GetService<ILifecycleEventService>()?.InvokeEvents<WindowsLifecycle.OnWindowCreated>(nameof(WindowsLifecycle.OnWindowCreated), del => del(platformWindow));
			platformWindow.Activate();
			Console.WriteLine(platformWindow);
			if (window is IVisualTreeElement tree) CreateHandlers(tree, context);
		}

		// Creates the handler of each view that has one (the BlazorWebView's starts its server); MAUI's own
		// handlers have no platform view on plain net10.0 (NotImplementedException) and are skipped.
		static void CreateHandlers(IVisualTreeElement element, IMauiContext context)
		{
			if (element is IView view && context.Handlers.GetHandlerType(view.GetType()) != null)
			{
				try { Console.WriteLine($"Handler: {view.GetType().Name} -> {view.ToHandler(context).GetType().Name}"); }
				catch (Exception e) { if (e is not NotImplementedException) Console.WriteLine($"Handler: {view.GetType().Name} failed: {e.Message}"); }
			}
			foreach (var child in element.GetVisualChildren()) CreateHandlers(child, context);
		}

		// Application.Quit() sends "Terminate", which exits as WinUI's Application.Exit() does.
		class StandInApplicationHandler() : ElementHandler<IApplication, Microsoft.UI.Xaml.Application>(
			new PropertyMapper<IApplication, StandInApplicationHandler>(ElementMapper),
			new CommandMapper<IApplication, StandInApplicationHandler>(ElementCommandMapper)
			{ ["Terminate"] = (h, _, _) => h.PlatformView.Exit() })
		{
			protected override Microsoft.UI.Xaml.Application CreatePlatformElement() => Current;
		}
	}
}
