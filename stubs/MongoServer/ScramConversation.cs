// Part of the MongoDB server stand-in: the server side of SCRAM-SHA-256 (saslStart and
// saslContinue) for the one user and password the stand-in was started with.
using System.Security.Cryptography;
using System.Text;
using MongoDB.Bson;

namespace MongoServer;

/// <summary>
/// Runs one SCRAM exchange per connection. Start answers the client's first message with a combined
/// nonce, a fresh salt and the iteration count. Continue checks the client proof, then marks the
/// connection authenticated and returns the server signature.
/// </summary>
internal sealed class ScramConversation(string user, string password)
{
    /// <summary>
    /// Fixed at 4096 here; MongoDB's default count for SCRAM-SHA-256 is 15000.
    /// </summary>
    private const int Iterations = 4096;
    private string _clientFirstBare;
    private string _serverFirst;
    private string _nonce;
    private byte[] _salt;
    private string _serverSignature;

    public bool IsAuthenticated { get; private set; }

    public BsonDocument Start(BsonDocument command)
    {
        if (command.GetValue("mechanism", "").AsString != "SCRAM-SHA-256")
            throw new CommandException(2, "BadValue", "only SCRAM-SHA-256 is supported");
        var clientFirst = Payload(command);
        // "n,,n=user,r=nonce": the part after the gs2 header is kept for the auth message
        _clientFirstBare = clientFirst.Substring(clientFirst.IndexOf(",,", StringComparison.Ordinal) + 2);
        var fields = Fields(_clientFirstBare);
        _nonce = fields["r"] + Convert.ToBase64String(RandomNumberGenerator.GetBytes(18));
        _salt = RandomNumberGenerator.GetBytes(16);
        _serverFirst = $"r={_nonce},s={Convert.ToBase64String(_salt)},i={Iterations}";
        return Step(_serverFirst, false);
    }

    public BsonDocument Continue(BsonDocument command)
    {
        if (_serverSignature != null)
            return Step("", true);
        if (_serverFirst == null)
            throw new CommandException(17, "ProtocolError", "no SASL conversation in progress");
        var clientFinal = Payload(command);
        var withoutProof = clientFinal.Substring(0, clientFinal.LastIndexOf(",p=", StringComparison.Ordinal));
        var fields = Fields(clientFinal);
        var authMessage = Encoding.UTF8.GetBytes($"{_clientFirstBare},{_serverFirst},{withoutProof}");

        var saltedPassword = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), _salt, Iterations, HashAlgorithmName.SHA256, 32);
        var clientKey = HMACSHA256.HashData(saltedPassword, Encoding.UTF8.GetBytes("Client Key"));
        var clientSignature = HMACSHA256.HashData(SHA256.HashData(clientKey), authMessage);
        var proof = Convert.FromBase64String(fields["p"]);
        var expected = clientKey.Select((b, i) => (byte)(b ^ clientSignature[i])).ToArray();
        if (Fields(_clientFirstBare)["n"] != user || fields["r"] != _nonce || !CryptographicOperations.FixedTimeEquals(proof, expected))
            throw new CommandException(18, "AuthenticationFailed", "Authentication failed.");

        var serverKey = HMACSHA256.HashData(saltedPassword, Encoding.UTF8.GetBytes("Server Key"));
        _serverSignature = Convert.ToBase64String(HMACSHA256.HashData(serverKey, authMessage));
        IsAuthenticated = true;
        var skipEmptyExchange = command.GetValue("options", new BsonDocument()).AsBsonDocument.GetValue("skipEmptyExchange", false).ToBoolean();
        return Step($"v={_serverSignature}", skipEmptyExchange);
    }

    private static BsonDocument Step(string payload, bool done) => InMemoryMongoServer.Ok(new BsonDocument
    {
        { "conversationId", 1 },
        { "done", done },
        { "payload", new BsonBinaryData(Encoding.UTF8.GetBytes(payload)) }
    });

    private static string Payload(BsonDocument command) => Encoding.UTF8.GetString(command["payload"].AsByteArray);

    private static Dictionary<string, string> Fields(string message) => message.Split(',')
        .Where(p => p.Length > 1 && p[1] == '=')
        .ToDictionary(p => p.Substring(0, 1), p => p.Substring(2));
}
