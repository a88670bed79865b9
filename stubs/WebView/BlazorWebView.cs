// Stand-in for Microsoft.AspNetCore.Components.WebView.Maui (BlazorWebView, RootComponent and their service
// registration): the same public names, with a handler that serves the UI to a browser (BlazorWebViewHandler.cs).
using System.Collections.ObjectModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui", "Microsoft.AspNetCore.Components.WebView.Maui")]

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public class BlazorWebView : View
{
    /// <summary>The host page, relative to the program's folder, e.g. wwwroot/index.html.</summary>
    public string? HostPage { get; set; }
    public RootComponentsCollection RootComponents { get; } = new();
}

public class RootComponentsCollection : ObservableCollection<RootComponent> { }

public class RootComponent
{
    public string? Selector { get; set; }
    public Type? ComponentType { get; set; }
    public IDictionary<string, object?>? Parameters { get; set; }
}

public static class BlazorWebViewServiceCollectionExtensions
{
    public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
    {
        services.AddBlazorWebView();
        return services.ConfigureMauiHandlers(h => h.AddHandler<BlazorWebView, BlazorWebViewHandler>());
    }

    // The browser's own developer tools serve instead.
    public static IServiceCollection AddBlazorWebViewDeveloperTools(this IServiceCollection services) => services;
}
