// Stand-in for the Commerce Server: area F of CONTRACTS.md.
namespace CommerceServer;

public static class MarketingEndpoints
{
    public static void MapMarketingEndpoints(this WebApplication app)
    {
    }
}
