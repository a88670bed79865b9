/*
 * Builds the MAUI app. Serilog file logging is set up first, and the signage service is registered
 * as a singleton. On Windows, each created window becomes a borderless, always-on-top, maximized
 * display. Blazor WebView support, its developer tools and debug logging are also added.
 */
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.LifecycleEvents;
using BelleFen.DigitalDispalySignage.Services;
using Serilog;
using Microsoft.UI.Windowing;
using WinRT.Interop;

namespace BelleFen.DigitalDispalySignage;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		MauiAppBuilder builder = MauiApp.CreateBuilder();

		// Log.Logger is set before the app is built, so MainPage's startup messages reach the
		// file.
		SetupSerilog();

		builder.Services.AddSingleton<ISignageService, SignageService>();

		builder.UseMauiApp<App>()
			.ConfigureFonts(fonts =>
			{
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
			})
			.ConfigureLifecycleEvents(events =>
			{
				events.AddWindows(wndLifeCycleBuilder =>
				{
					wndLifeCycleBuilder.OnWindowCreated(window =>
					{
						// Goes from the MAUI window to its native handle and then to a WinUI
						// AppWindow, whose presenter controls the border and size.
						IntPtr nativeWindowHandle = WindowNative.GetWindowHandle(window);
						Microsoft.UI.WindowId win32WindowsId = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(nativeWindowHandle);
						AppWindow winuiAppWindow = AppWindow.GetFromWindowId(win32WindowsId);
						OverlappedPresenter p = winuiAppWindow.Presenter as OverlappedPresenter;
						window.ExtendsContentIntoTitleBar = false;
						p.SetBorderAndTitleBar(false, false);
						p.IsAlwaysOnTop = true;
						p.Maximize();
					});
				});
			});			

		builder.Services.AddMauiBlazorWebView();
		builder.Services.AddBlazorWebViewDeveloperTools();
		builder.Logging.AddDebug();

		return builder.Build();
	}

	private static void SetupSerilog()
	{
		TimeSpan flushInterval = new TimeSpan(0, 0, 1);
		var logFilePath = Path.Combine(FileSystem.AppDataDirectory, "Log.log");
		// Writes a daily rolling file in app data with 1 GiB per file and at most 22 files kept;
		// Microsoft sources log only Warning and above.
		Log.Logger = new LoggerConfiguration()
			.MinimumLevel.Verbose()
			.MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Warning)
			.Enrich.FromLogContext()
			.WriteTo.File(logFilePath, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", flushToDiskInterval: flushInterval, fileSizeLimitBytes: 1073741824, rollingInterval: RollingInterval.Day, encoding: System.Text.Encoding.UTF8, retainedFileCountLimit: 22)
			.CreateLogger();
	}
}
