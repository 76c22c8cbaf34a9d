// Stand-in for the Commerce Server: area H of CONTRACTS.md.
namespace CommerceServer;

public static class ProcurementEndpoints
{
    public static void MapProcurementEndpoints(this WebApplication app)
    {
    }
}
