// Stand-in for the Windows BlazorWebViewHandler (WebView2): when the view gets its handler, the real WebViewManager
// starts and Kestrel serves its host page and files on SIGNAGE_VIEW (unset: http://127.0.0.1:5000/) to any browser;
// the IPC messages go over one WebSocket (/_webview) that a script put into the host page opens (AttachPage: a POST).
using System.Net.WebSockets;
using System.Text;
using System.Threading.Channels;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Handlers;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public class BlazorWebViewHandler : ViewHandler<BlazorWebView, object>
{
    public static readonly PropertyMapper<BlazorWebView, BlazorWebViewHandler> Mapper = new(ViewMapper);

    public BlazorWebViewHandler() : base(Mapper) { }

    protected override object CreatePlatformView() => new();

    protected override void ConnectHandler(object platformView)
    {
        base.ConnectHandler(platformView);
        var view = VirtualView;
        var uri = new Uri(Environment.GetEnvironmentVariable("SIGNAGE_VIEW") ?? "http://127.0.0.1:5000/");
        var page = Path.Combine(AppContext.BaseDirectory, view.HostPage ?? "wwwroot/index.html");
        var root = Path.GetDirectoryName(page)!;
        // The entry program's static web assets manifest (Sdk.Razor) is put in front of these files by the manager.
        IFileProvider files = Directory.Exists(root) ? new PhysicalFileProvider(root) : new NullFileProvider();
        var manager = new BrowserWebViewManager(MauiContext!.Services, uri, files, Path.GetFileName(page));
        foreach (var c in view.RootComponents)
            _ = manager.AddRootComponentAsync(c.ComponentType!, c.Selector!,
                c.Parameters is null ? ParameterView.Empty : ParameterView.FromDictionary(c.Parameters));
        manager.Serve();
        Console.WriteLine($"BlazorWebView serving {uri}");
    }
}

class BrowserWebViewManager(IServiceProvider services, Uri uri, IFileProvider files, string hostPage)
    : WebViewManager(services, Dispatcher.CreateDefault(), uri, files, new JSComponentConfigurationStore(), hostPage)
{
    readonly Uri baseUri = uri;
    // Defines the IPC that blazor.webview.js expects from WebView2 over the WebSocket, then starts Blazor. AttachPage
    // goes as a POST that is answered once the first render went out: a pending request holds a headless browser's
    // virtual time (--virtual-time-budget screenshots), which a WebSocket does not.
    const string Script = """
        <script>(()=>{let q=[],r=[],s=new WebSocket(location.origin.replace('http','ws')+'/_webview');
        s.onopen=()=>{q.forEach(m=>s.send(m));q=null};s.onmessage=e=>r.forEach(f=>f(e.data));
        window.external.sendMessage=m=>m.startsWith('__bwv:["AttachPage"')?fetch('_webview',{method:'POST',body:m}):q?q.push(m):s.send(m);
        window.external.receiveMessage=f=>r.push(f);Blazor.start()})()</script>
        """;
    Channel<string>? outgoing;
    TaskCompletionSource connected = new(), rendered = new();

    public void Serve()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(baseUri.GetLeftPart(UriPartial.Authority));
        builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
        builder.Services.AddSingleton<IHostLifetime, Lifetime>();
        var app = builder.Build();
        app.UseWebSockets();
        app.Map("/_webview", Connect);
        app.Map("/", File);
        app.Map("/{**path}", File);
        app.StartAsync().GetAwaiter().GetResult();
    }

    async Task File(HttpContext ctx)
    {
        var path = ctx.Request.Path.Value!.TrimStart('/');
        TryGetResponseContent(new Uri(baseUri, path).AbsoluteUri, !Path.HasExtension(path), out var status, out _, out var content, out var headers);
        using var stream = content;
        // No JS initializers: an empty module list (the WebView package's build puts one in the static web assets).
        if (status == 404 && path == "_framework/blazor.modules.json") { await ctx.Response.WriteAsJsonAsync(Array.Empty<string>()); return; }
        ctx.Response.StatusCode = status;
        foreach (var (k, v) in headers) ctx.Response.Headers[k] = v;
        if (!headers["Content-Type"].StartsWith("text/html")) { await stream.CopyToAsync(ctx.Response.Body); return; }
        var html = await new StreamReader(stream).ReadToEndAsync();
        if (html.Contains("blazor.webview.js"))
        {
            connected = new(TaskCreationOptions.RunContinuationsAsynchronously);
            html = html.Contains("</body>") ? html.Replace("</body>", Script + "</body>") : html + Script;
        }
        await ctx.Response.WriteAsync(html);
    }

    // One socket per page load; the page's AttachPage gives the manager a fresh page on it.
    async Task Connect(HttpContext ctx)
    {
        if (!ctx.WebSockets.IsWebSocketRequest)
        {
            var attach = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            await Task.WhenAny(connected.Task, Task.Delay(10000));
            MessageReceived(baseUri, attach);
            await Task.WhenAny(rendered.Task, Task.Delay(10000));
            return;
        }
        using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
        rendered = new(TaskCreationOptions.RunContinuationsAsynchronously);
        var queue = outgoing = Channel.CreateUnbounded<string>(new() { SingleReader = true });
        connected.TrySetResult();
        _ = Task.Run(async () =>
        {
            try
            {
                await foreach (var m in queue.Reader.ReadAllAsync())
                {
                    await socket.SendAsync(Encoding.UTF8.GetBytes(m), WebSocketMessageType.Text, true, default);
                    if (m.Contains("\"RenderBatch\"")) rendered.TrySetResult();
                }
            }
            catch { }
        });
        var buffer = new byte[16384];
        var message = new MemoryStream();
        try
        {
            while (true)
            {
                var r = await socket.ReceiveAsync(buffer, ctx.RequestAborted);
                if (r.MessageType == WebSocketMessageType.Close) break;
                message.Write(buffer, 0, r.Count);
                if (!r.EndOfMessage) continue;
                MessageReceived(baseUri, Encoding.UTF8.GetString(message.ToArray()));
                message.SetLength(0);
            }
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException) { }
        finally { queue.Writer.TryComplete(); }
    }

    // Sends keep their order: one queue per socket, drained by one task.
    protected override void SendMessage(string message) => outgoing?.Writer.TryWrite(message);

    // The browser opens the address itself.
    protected override void NavigateCore(Uri absoluteUri) { }

    // Leaves Ctrl+C and SIGTERM to the program instead of stopping only the server.
    class Lifetime : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken token) => Task.CompletedTask;
        public Task StopAsync(CancellationToken token) => Task.CompletedTask;
    }
}
