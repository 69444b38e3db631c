// The host stand-in's start: `dotnet run --project stubs/Host -- --server <url> --data <folder>`, then
// one command a line on standard input (see README).
using Albelio.Solrimex.Host;

string server = null, data = null;
for (int i = 0; i + 1 < args.Length; i++)
{
    if (args[i] == "--server") server = args[++i];
    else if (args[i] == "--data") data = args[++i];
}
if (server == null || data == null)
{
    Console.Error.WriteLine("usage: Host --server <url> --data <folder>");
    return 2;
}

var host = AppHost.Start(server, Path.GetFullPath(data), line => Console.WriteLine(line));
string command;
while ((command = Console.ReadLine()) != null)
{
    var output = host.Execute(command);
    if (output.Length > 0)
        Console.WriteLine(output);
    if (command.Trim() == "quit")
        break;
}
return 0;
