// Stand-in for the Commerce Server: area C of CONTRACTS.md.
namespace CommerceServer;

public static class SalesEndpoints
{
    public static void MapSalesEndpoints(this WebApplication app)
    {
    }
}
