// Stand-in for the app's REST server: the command-line start.
//   dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:5080 [--seed file]
namespace Albelio.Solrimex.ApiStandIn
{
    public static class Program
    {
        public static void Main(string[] args) => ApiServer.Create(args).Run();
    }
}
