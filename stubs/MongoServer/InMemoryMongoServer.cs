// Stand-in for a MongoDB server, which no registry here serves: a small in-memory server on a
// loopback port speaking MongoDB's wire protocol (OP_QUERY handshake, OP_MSG commands) with
// SCRAM-SHA-256 authentication, answering the commands MongoDB.Driver sends for the cloud
// storage's calls from the documents it holds. MongoDB.Bson does the BSON.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoServer;

/// <summary>
/// Accepts loopback TCP connections and serves each one in its own loop, which reads a message,
/// runs its command and writes the reply. Handshake, SCRAM and ping commands run before
/// authentication; every other command goes to the shared Store under a lock.
/// </summary>
public sealed class InMemoryMongoServer : IDisposable
{
    private const int OpReply = 1;
    private const int OpQuery = 2004;
    private const int OpMsg = 2013;

    private readonly TcpListener _listener;
    private readonly string _user;
    private readonly string _password;
    private readonly Store _store = new();
    private readonly CancellationTokenSource _stop = new();
    private int _connectionId;
    private int _requestId;

    public InMemoryMongoServer(int port, string user, string password)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _user = user;
        _password = password;
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public void Start()
    {
        _listener.Start();
        _ = AcceptAsync();
    }

    public void Dispose()
    {
        _stop.Cancel();
        _listener.Stop();
    }

    private async Task AcceptAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync(_stop.Token);
            }
            catch
            {
                return;
            }
            _ = ServeAsync(client, Interlocked.Increment(ref _connectionId));
        }
    }

    private async Task ServeAsync(TcpClient client, int connectionId)
    {
        using (client)
        {
            var stream = client.GetStream();
            var auth = new ScramConversation(_user, _password);
            try
            {
                while (!_stop.IsCancellationRequested)
                {
                    var header = new byte[16];
                    await stream.ReadExactlyAsync(header, _stop.Token);
                    var length = BinaryPrimitives.ReadInt32LittleEndian(header);
                    var requestId = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4));
                    var opCode = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(12));
                    var body = new byte[length - 16];
                    await stream.ReadExactlyAsync(body, _stop.Token);

                    byte[] reply;
                    if (opCode == OpQuery)
                    {
                        var reader = new BodyReader(body);
                        reader.Int32(); // flags
                        var collection = reader.CString();
                        reader.Int32(); // numberToSkip
                        reader.Int32(); // numberToReturn
                        var query = reader.Document();
                        if (query.ElementCount > 0 && query.GetElement(0).Name == "$query")
                            query = query[0].AsBsonDocument;
                        var database = collection.Split('.')[0];
                        reply = Reply(requestId, Execute(database, query, auth, connectionId));
                    }
                    else if (opCode == OpMsg)
                    {
                        var (flags, command) = ReadMessage(body);
                        var response = Execute(command.GetValue("$db", "admin").AsString, command, auth, connectionId);
                        if ((flags & 2) != 0) // moreToCome: no reply is expected
                            continue;
                        reply = Message(requestId, response);
                    }
                    else
                    {
                        return;
                    }
                    await stream.WriteAsync(reply, _stop.Token);
                }
            }
            catch
            {
                // the client closed the connection or the server stopped
            }
        }
    }

    private static (uint flags, BsonDocument command) ReadMessage(byte[] body)
    {
        var reader = new BodyReader(body);
        var flags = (uint)reader.Int32();
        var end = (flags & 1) != 0 ? body.Length - 4 : body.Length; // checksum present
        BsonDocument command = null;
        var sequences = new List<(string, BsonArray)>();
        while (reader.Position < end)
        {
            var kind = reader.Byte();
            if (kind == 0)
            {
                command = reader.Document();
                continue;
            }
            var sectionEnd = reader.Position + reader.Int32();
            var identifier = reader.CString();
            var documents = new BsonArray();
            while (reader.Position < sectionEnd)
                documents.Add(reader.Document());
            sequences.Add((identifier, documents));
        }
        foreach (var (identifier, documents) in sequences)
            command[identifier] = documents;
        return (flags, command);
    }

    private byte[] Reply(int responseTo, BsonDocument document)
    {
        var bson = document.ToBson();
        var message = new byte[16 + 20 + bson.Length];
        WriteHeader(message, responseTo, OpReply);
        BinaryPrimitives.WriteInt32LittleEndian(message.AsSpan(32), 1); // numberReturned
        bson.CopyTo(message, 36);
        return message;
    }

    private byte[] Message(int responseTo, BsonDocument document)
    {
        var bson = document.ToBson();
        var message = new byte[16 + 5 + bson.Length];
        WriteHeader(message, responseTo, OpMsg);
        bson.CopyTo(message, 21);
        return message;
    }

    private void WriteHeader(byte[] message, int responseTo, int opCode)
    {
        BinaryPrimitives.WriteInt32LittleEndian(message, message.Length);
        BinaryPrimitives.WriteInt32LittleEndian(message.AsSpan(4), Interlocked.Increment(ref _requestId));
        BinaryPrimitives.WriteInt32LittleEndian(message.AsSpan(8), responseTo);
        BinaryPrimitives.WriteInt32LittleEndian(message.AsSpan(12), opCode);
    }

    private BsonDocument Execute(string database, BsonDocument command, ScramConversation auth, int connectionId)
    {
        var name = command.GetElement(0).Name;
        try
        {
            switch (name)
            {
                case "isMaster":
                case "ismaster":
                case "hello":
                    return Hello(command, name, connectionId);
                case "saslStart":
                    return auth.Start(command);
                case "saslContinue":
                    return auth.Continue(command);
                case "ping":
                case "endSessions":
                    // endSessions is only acknowledged here, because this server keeps no sessions
                    // to end.
                    return Ok();
                case "buildInfo":
                case "buildinfo":
                    // The version is fixed at 7.0.0 here; a real server reports its own build.
                    return Ok(new BsonDocument { { "version", "7.0.0" }, { "versionArray", new BsonArray { 7, 0, 0, 0 } } });
            }
            // Once a connection is authenticated, it may run any command on any database; MongoDB
            // would also check the user's roles.
            if (!auth.IsAuthenticated)
                return Error(13, "Unauthorized", $"command {name} requires authentication");
            lock (_store)
            {
                return _store.Execute(database, name, command);
            }
        }
        catch (CommandException e)
        {
            return Error(e.Code, e.CodeName, e.Message);
        }
    }

    private static BsonDocument Hello(BsonDocument command, string name, int connectionId)
    {
        var reply = new BsonDocument
        {
            { name == "hello" ? "isWritablePrimary" : "ismaster", true },
            { "helloOk", true },
            { "maxBsonObjectSize", 16 * 1024 * 1024 },
            { "maxMessageSizeBytes", 48000000 },
            { "maxWriteBatchSize", 100000 },
            { "localTime", DateTime.UtcNow },
            { "logicalSessionTimeoutMinutes", 30 },
            { "connectionId", connectionId },
            { "minWireVersion", 0 },
            { "maxWireVersion", 21 },
            { "readOnly", false }
        };
        if (command.Contains("saslSupportedMechs"))
            reply["saslSupportedMechs"] = new BsonArray { "SCRAM-SHA-256" };
        return Ok(reply);
    }

    internal static BsonDocument Ok(BsonDocument reply = null)
    {
        reply ??= new BsonDocument();
        reply["ok"] = 1.0;
        return reply;
    }

    internal static BsonDocument Error(int code, string codeName, string message) => new()
    {
        { "ok", 0.0 }, { "errmsg", message }, { "code", code }, { "codeName", codeName }
    };

    private sealed class BodyReader(byte[] buffer)
    {
        public int Position { get; private set; }

        public byte Byte() => buffer[Position++];

        public int Int32()
        {
            var value = BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(Position));
            Position += 4;
            return value;
        }

        public string CString()
        {
            var end = Array.IndexOf(buffer, (byte)0, Position);
            var value = System.Text.Encoding.UTF8.GetString(buffer, Position, end - Position);
            Position = end + 1;
            return value;
        }

        public BsonDocument Document()
        {
            var size = BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(Position));
            var document = BsonSerializer.Deserialize<BsonDocument>(buffer.AsSpan(Position, size).ToArray());
            Position += size;
            return document;
        }
    }
}

internal sealed class CommandException(int code, string codeName, string message) : Exception(message)
{
    public int Code { get; } = code;
    public string CodeName { get; } = codeName;
}
