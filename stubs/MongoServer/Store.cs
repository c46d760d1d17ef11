// Part of the MongoDB server stand-in: the databases and collections it holds in memory, and the
// CRUD, cursor and index commands answered from them.
using MongoDB.Bson;

namespace MongoServer;

/// <summary>
/// Holds each namespace's documents and index specs in memory and answers find, getMore,
/// killCursors, insert, update, delete, listIndexes and createIndexes from them. A query whose
/// results do not fit one batch keeps the rest in a cursor under a new id until getMore drains it
/// or killCursors drops it.
/// </summary>
internal sealed class Store
{
    private sealed class Collection
    {
        public List<BsonDocument> Documents { get; } = new();
        public List<BsonDocument> Indexes { get; } = new() { new BsonDocument { { "v", 2 }, { "key", new BsonDocument("_id", 1) }, { "name", "_id_" } } };
    }

    private readonly Dictionary<string, Collection> _collections = new();
    private readonly Dictionary<long, (string Namespace, Queue<BsonDocument> Documents)> _cursors = new();
    private long _lastCursorId;

    public BsonDocument Execute(string database, string name, BsonDocument command)
    {
        var ns = $"{database}.{command[0]}";
        return name switch
        {
            "find" => Find(ns, command),
            "getMore" => GetMore(command),
            "killCursors" => KillCursors(command),
            "insert" => Insert(ns, command),
            "update" => Update(ns, command),
            "delete" => Delete(ns, command),
            "listIndexes" => ListIndexes(ns),
            "createIndexes" => CreateIndexes(ns, command),
            _ => throw new CommandException(59, "CommandNotFound", $"no such command: '{name}'")
        };
    }

    private Collection Get(string ns, bool create = false)
    {
        if (!_collections.TryGetValue(ns, out var collection) && create)
            _collections[ns] = collection = new Collection();
        return collection;
    }

    private BsonDocument Find(string ns, BsonDocument command)
    {
        var filter = command.GetValue("filter", new BsonDocument()).AsBsonDocument;
        IEnumerable<BsonDocument> found = (Get(ns)?.Documents ?? new List<BsonDocument>())
            .Where(d => Filter.Matches(d, filter));
        if (command.GetValue("sort", null) is BsonDocument sort && sort.ElementCount > 0)
            found = found.OrderBy(d => d, Comparer<BsonDocument>.Create((x, y) => Filter.CompareBySort(x, y, sort)));
        found = found.Skip(command.GetValue("skip", 0).ToInt32());
        var limit = Math.Abs(command.GetValue("limit", 0).ToInt32());
        if (limit > 0)
            found = found.Take(limit);
        if (command.GetValue("projection", null) is BsonDocument projection && projection.ElementCount > 0)
            found = found.Select(d => Filter.Project(d, projection));

        var documents = new Queue<BsonDocument>(found.Select(d => d.DeepClone().AsBsonDocument));
        var singleBatch = command.GetValue("singleBatch", false).ToBoolean();
        return Batch(ns, documents, command.GetValue("batchSize", 0).ToInt32(), singleBatch, "firstBatch", 0);
    }

    private BsonDocument GetMore(BsonDocument command)
    {
        var id = command["getMore"].ToInt64();
        if (!_cursors.Remove(id, out var cursor))
            throw new CommandException(43, "CursorNotFound", $"cursor id {id} not found");
        return Batch(cursor.Namespace, cursor.Documents, command.GetValue("batchSize", 0).ToInt32(), false, "nextBatch", id);
    }

    private BsonDocument Batch(string ns, Queue<BsonDocument> documents, int batchSize, bool singleBatch, string batchName, long id)
    {
        var batch = new BsonArray();
        while (documents.Count > 0 && (batchSize <= 0 || batch.Count < batchSize))
            batch.Add(documents.Dequeue());
        var cursorId = 0L;
        if (documents.Count > 0 && !singleBatch)
        {
            cursorId = id != 0 ? id : ++_lastCursorId;
            _cursors[cursorId] = (ns, documents);
        }
        return InMemoryMongoServer.Ok(new BsonDocument
        {
            { "cursor", new BsonDocument { { batchName, batch }, { "id", cursorId }, { "ns", ns } } }
        });
    }

    private BsonDocument KillCursors(BsonDocument command)
    {
        var killed = new BsonArray();
        var notFound = new BsonArray();
        foreach (var id in command["cursors"].AsBsonArray)
            (_cursors.Remove(id.ToInt64()) ? killed : notFound).Add(id);
        return InMemoryMongoServer.Ok(new BsonDocument
        {
            { "cursorsKilled", killed }, { "cursorsNotFound", notFound }, { "cursorsAlive", new BsonArray() }, { "cursorsUnknown", new BsonArray() }
        });
    }

    private BsonDocument Insert(string ns, BsonDocument command)
    {
        var collection = Get(ns, true);
        var documents = command["documents"].AsBsonArray;
        // No duplicate _id check is made, so a repeated _id is stored twice, unlike MongoDB, which
        // rejects it with a duplicate key error.
        foreach (BsonDocument document in documents)
        {
            if (!document.Contains("_id"))
                document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
            collection.Documents.Add(document);
        }
        return InMemoryMongoServer.Ok(new BsonDocument("n", documents.Count));
    }

    private BsonDocument Update(string ns, BsonDocument command)
    {
        var collection = Get(ns, true);
        int matched = 0, modified = 0;
        var upserted = new BsonArray();
        var writeErrors = new BsonArray();
        var updates = command["updates"].AsBsonArray;
        for (var i = 0; i < updates.Count; i++)
        {
            var update = updates[i].AsBsonDocument;
            var replacement = update["u"].AsBsonDocument;
            // This stub refuses update operators such as $set, which MongoDB applies; only whole
            // replacement documents are accepted.
            if (replacement.Names.Any(n => n.StartsWith('$')))
                throw new CommandException(9, "FailedToParse", "update operators are not supported, only replacement documents");
            var index = collection.Documents.FindIndex(d => Filter.Matches(d, update["q"].AsBsonDocument));
            if (index < 0)
            {
                if (update.GetValue("upsert", false).ToBoolean())
                {
                    var inserted = replacement.DeepClone().AsBsonDocument;
                    if (!inserted.Contains("_id"))
                        inserted.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
                    collection.Documents.Add(inserted);
                    upserted.Add(new BsonDocument { { "index", i }, { "_id", inserted["_id"] } });
                }
                continue;
            }
            var current = collection.Documents[index];
            if (replacement.Contains("_id") && !replacement["_id"].Equals(current["_id"]))
            {
                writeErrors.Add(new BsonDocument
                {
                    { "index", i }, { "code", 66 }, { "codeName", "ImmutableField" },
                    { "errmsg", "After applying the update, the (immutable) field '_id' was found to have been altered" }
                });
                if (command.GetValue("ordered", true).ToBoolean())
                    break;
                continue;
            }
            var next = replacement.DeepClone().AsBsonDocument;
            next.Remove("_id");
            next.InsertAt(0, new BsonElement("_id", current["_id"]));
            matched++;
            if (!next.Equals(current))
                modified++;
            collection.Documents[index] = next;
        }
        var reply = new BsonDocument { { "n", matched + upserted.Count }, { "nModified", modified } };
        if (upserted.Count > 0)
            reply["upserted"] = upserted;
        if (writeErrors.Count > 0)
            reply["writeErrors"] = writeErrors;
        return InMemoryMongoServer.Ok(reply);
    }

    private BsonDocument Delete(string ns, BsonDocument command)
    {
        var collection = Get(ns);
        var removed = 0;
        foreach (BsonDocument delete in command["deletes"].AsBsonArray)
        {
            if (collection == null)
                break;
            var matching = collection.Documents.Where(d => Filter.Matches(d, delete["q"].AsBsonDocument)).ToList();
            if (delete.GetValue("limit", 0).ToInt32() == 1)
                matching = matching.Take(1).ToList();
            foreach (var document in matching)
                collection.Documents.Remove(document);
            removed += matching.Count;
        }
        return InMemoryMongoServer.Ok(new BsonDocument("n", removed));
    }

    private BsonDocument ListIndexes(string ns)
    {
        var collection = Get(ns) ?? throw new CommandException(26, "NamespaceNotFound", $"ns does not exist: {ns}");
        var database = ns.Substring(0, ns.IndexOf('.'));
        return Batch($"{database}.$cmd.listIndexes.{ns.Substring(database.Length + 1)}",
            new Queue<BsonDocument>(collection.Indexes.Select(i => i.DeepClone().AsBsonDocument)), 0, true, "firstBatch", 0);
    }

    private BsonDocument CreateIndexes(string ns, BsonDocument command)
    {
        var created = Get(ns) == null;
        var collection = Get(ns, true);
        var before = collection.Indexes.Count;
        foreach (BsonDocument index in command["indexes"].AsBsonArray)
        {
            // Only names are compared: a spec reusing an existing name is skipped whatever its
            // key, unlike MongoDB, which reports a conflict when the keys differ, and unique
            // options are never enforced on writes here.
            if (collection.Indexes.All(i => i["name"] != index["name"]))
                collection.Indexes.Add(new BsonDocument("v", 2).AddRange(index));
        }
        return InMemoryMongoServer.Ok(new BsonDocument
        {
            { "createdCollectionAutomatically", created }, { "numIndexesBefore", before }, { "numIndexesAfter", collection.Indexes.Count }
        });
    }
}
