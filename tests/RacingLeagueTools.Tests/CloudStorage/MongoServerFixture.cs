using MongoServer;
using RacingLeagueTools.WEB.Shared.Models;

namespace RacingLeagueTools.Tests.CloudStorage;

/// <summary>
/// The MongoDB server stand-in on a free loopback port, with the server info that points at it.
/// </summary>
public sealed class MongoServerFixture : IDisposable
{
    private readonly InMemoryMongoServer _server = new(0, "league", "s3cret-pass");

    public MongoServerFixture()
    {
        _server.Start();
        ServerInfo = Info("s3cret-pass");
    }

    public CloudServerInfo ServerInfo { get; }

    public CloudServerInfo Info(string password) => new()
    {
        Prefix = "mongodb", Host = $"127.0.0.1:{_server.Port}", UserName = "league", Password = password
    };

    public void Dispose() => _server.Dispose();
}
