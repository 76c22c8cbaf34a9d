// Stand-in for the Commerce Server: area G of CONTRACTS.md.
namespace CommerceServer;

public static class EngagementEndpoints
{
    public static void MapEngagementEndpoints(this WebApplication app)
    {
    }
}
