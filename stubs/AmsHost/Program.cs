// Stand-in for the host program: it registers what the module's pages inject, signs in one user,
// loads the module, and serves its pages, menu and home-page widgets.
using System.Globalization;
using AmsHost;
using AmsHost.Components;
using MelnoLia.AMS.Models;
using MelnoLia.Commerce.Admin;
using MelnoLia.Commerce.Admin.Services;
using Microsoft.AspNetCore.Authentication;
using Radzen;

var builder = WebApplication.CreateBuilder(args);
// Serves the module's and Radzen's static files from the build output in any environment.
builder.WebHost.UseStaticWebAssets();
// The module's pages format money in the current culture; the store's is British by default.
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(builder.Configuration["Culture"] ?? "en-GB");

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddRadzenComponents();
builder.Services.AddAuthentication(SignedInUserHandler.SchemeName)
    .AddScheme<AuthenticationSchemeOptions, SignedInUserHandler>(SignedInUserHandler.SchemeName, null);
builder.Services.AddAuthorization();
builder.Services.AddCascadingAuthenticationState();

builder.Services.AddHttpClient();
builder.Services.AddSingleton(sp => new CommerceConfigurationService(
    sp.GetRequiredService<IHttpClientFactory>(), builder.Configuration["CommerceApiUrl"]));
builder.Services.AddHttpClient<CommerceApiClient>();
builder.Services.AddScoped<CurrencyService>();
builder.Services.AddHttpClient("LocalApi", client =>
    client.BaseAddress = new Uri(builder.Configuration["LocalApiBaseAddress"] ?? "http://127.0.0.1:5091"));

var module = new CommerceAdminModule();
builder.Services.AddSingleton(module);

var app = builder.Build();

await module.InitializeAsync(new ModuleContext { LoggerFactory = app.Services.GetRequiredService<ILoggerFactory>() });

app.UseStaticFiles();
app.UseAuthentication();
app.UseAuthorization();
app.UseAntiforgery();

app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(CommerceAdminModule).Assembly);

app.Run();
