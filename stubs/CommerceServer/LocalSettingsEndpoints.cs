// Stand-in for the Commerce Server: area D of CONTRACTS.md.
namespace CommerceServer;

public static class LocalSettingsEndpoints
{
    public static void MapLocalSettingsEndpoints(this WebApplication app)
    {
    }
}
