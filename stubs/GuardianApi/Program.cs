// Stands in for the Guardian REST API (the real server can't be had here).
// Start: dotnet run --project stubs/GuardianApi --urls http://127.0.0.1:5080
namespace GuardianApi
{
    public static class Program
    {
        public static void Main(string[] args) => GuardianApiServer.Build(args).Run();
    }
}
