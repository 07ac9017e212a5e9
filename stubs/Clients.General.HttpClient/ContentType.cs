// Stand-in for the HTTP client's content types.
namespace Clients.General.HttpClient;

public static class ContentType
{
    public const string Json = "application/json";
}
