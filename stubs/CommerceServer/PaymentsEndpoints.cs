// Stand-in for the Commerce Server: area E of CONTRACTS.md.
namespace CommerceServer;

public static class PaymentsEndpoints
{
    public static void MapPaymentsEndpoints(this WebApplication app)
    {
    }
}
