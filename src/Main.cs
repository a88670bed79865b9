using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using BelleFen.DigitalDispalySignage.Shared;

namespace BelleFen.DigitalDispalySignage
{
    /// <summary>
    /// The root component that MainPage's BlazorWebView puts at #app: the player has no pages, so
    /// it shows MainLayout, which is the whole UI.
    /// </summary>
    public class Main : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<LayoutView>(0);
            builder.AddAttribute(1, "Layout", typeof(MainLayout));
            builder.CloseComponent();
        }
    }
}
