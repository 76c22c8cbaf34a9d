// Stand-in for the Commerce Server and for the host's local API ("LocalApi"): a minimal-API app
// that keeps its data in memory and computes every figure from it.
using CommerceServer;

var builder = WebApplication.CreateBuilder(args);
var seedFile = builder.Configuration["SeedFile"];
builder.Services.AddSingleton(Store.Load(string.IsNullOrEmpty(seedFile) ? null : Path.Combine(builder.Environment.ContentRootPath, seedFile)));

var app = builder.Build();

app.MapGet("/api/health", () => Results.Ok(new { status = "ok" }));
app.MapAnalyticsEndpoints();

app.MapCatalogEndpoints();
app.MapSalesEndpoints();
app.MapLocalSettingsEndpoints();
app.MapPaymentsEndpoints();
app.MapMarketingEndpoints();
app.MapCampaignEndpoints();
app.MapEngagementEndpoints();
app.MapProcurementEndpoints();

app.Run();

public partial class Program
{
}
