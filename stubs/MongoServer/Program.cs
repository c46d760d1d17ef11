// Starts the MongoDB server stand-in: dotnet run --project stubs/MongoServer -- <port> <user> <password>
using MongoServer;

if (args.Length < 3 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: MongoServer <port> <user> <password>");
    return 2;
}

using var server = new InMemoryMongoServer(port, args[1], args[2]);
server.Start();
Console.WriteLine($"MongoDB stand-in listening on 127.0.0.1:{server.Port}");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
return 0;
