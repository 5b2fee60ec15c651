// Stand-in for Mirror networking: only whether this process runs a server and a client.
namespace Mirror
{
    public static class NetworkServer
    {
        public static bool active { get; set; }
    }

    public static class NetworkClient
    {
        public static bool active { get; set; }
    }
}
