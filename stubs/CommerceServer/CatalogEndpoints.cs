// Stand-in for the Commerce Server: area B of CONTRACTS.md.
namespace CommerceServer;

public static class CatalogEndpoints
{
    public static void MapCatalogEndpoints(this WebApplication app)
    {
    }
}
