using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Radzen;

// Each test starts its own server; run them one at a time so that none starves another's renderer.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelnoLia.Commerce.Admin.Tests;

/// <summary>
/// A bUnit context registered as the host registers the module's services, talking to
/// stubs/CommerceServer started in process with an empty store. Both the Commerce API client and
/// the "LocalApi" client go to that server.
/// </summary>
public abstract class CommerceTestBase : BunitContext
{
    protected const string ServerUrl = "http://localhost/";

    protected WebApplicationFactory<Program> Server { get; }

    protected Store Store => Server.Services.GetRequiredService<Store>();

    /// <summary>The Commerce API URL saved before the test starts; null leaves it unset.</summary>
    protected virtual string? SavedApiUrl => ServerUrl;

    protected CommerceTestBase()
    {
        Server = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.UseSetting("SeedFile", ""));
        var handlerServer = Server.Server;

        // Loads go over HTTP to the in-process server; the first ones in a run take a while.
        DefaultWaitTimeout = TimeSpan.FromSeconds(30);
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddRadzenComponents();
        Services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => handlerServer.CreateHandler()));
        Services.AddSingleton(sp => new CommerceConfigurationService(sp.GetRequiredService<IHttpClientFactory>(), SavedApiUrl));
        Services.AddHttpClient<CommerceApiClient>();
        Services.AddScoped<CurrencyService>();
        Services.AddHttpClient("LocalApi", c => c.BaseAddress = new Uri(ServerUrl));
        AddAuthorization().SetAuthorized("admin").SetRoles("Admin");
    }

    /// <summary>Changes the server's data under its lock.</summary>
    protected void Seed(Action<Store> change)
    {
        lock (Store.Sync)
            change(Store);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            Server.Dispose();
        base.Dispose(disposing);
    }
}
