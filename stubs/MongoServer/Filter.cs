// Part of the MongoDB server stand-in: query filters (field equality, $eq, $ne, $gt, $gte, $lt,
// $lte, $in, $and, $or), sort order and the projection of find.
using MongoDB.Bson;

namespace MongoServer;

/// <summary>
/// Tests one document against a filter, orders two documents by a sort document, or copies one
/// through a projection; all three read fields through Lookup.
/// </summary>
internal static class Filter
{
    public static bool Matches(BsonDocument document, BsonDocument filter)
    {
        foreach (var element in filter)
        {
            var matches = element.Name switch
            {
                "$and" => element.Value.AsBsonArray.All(f => Matches(document, f.AsBsonDocument)),
                "$or" => element.Value.AsBsonArray.Any(f => Matches(document, f.AsBsonDocument)),
                _ => MatchesField(Lookup(document, element.Name), element.Value)
            };
            if (!matches)
                return false;
        }
        return true;
    }

    private static bool MatchesField(BsonValue value, BsonValue condition)
    {
        if (condition is not BsonDocument operators || operators.ElementCount == 0 || !operators.GetElement(0).Name.StartsWith('$'))
            return AreEqual(value, condition);

        foreach (var op in operators)
        {
            var matches = op.Name switch
            {
                "$eq" => AreEqual(value, op.Value),
                "$ne" => !AreEqual(value, op.Value),
                "$gt" => Compare(value, op.Value, c => c > 0),
                "$gte" => Compare(value, op.Value, c => c >= 0),
                "$lt" => Compare(value, op.Value, c => c < 0),
                "$lte" => Compare(value, op.Value, c => c <= 0),
                "$in" => op.Value.AsBsonArray.Any(v => AreEqual(value, v)),
                _ => throw new CommandException(2, "BadValue", $"unknown operator: {op.Name}")
            };
            if (!matches)
                return false;
        }
        return true;
    }

    /// <summary>
    /// A missing field equals null; an array field equals a value that one of its elements equals.
    /// </summary>
    private static bool AreEqual(BsonValue value, BsonValue expected)
    {
        if (expected.IsBsonNull)
            return value == null || value.IsBsonNull;
        if (value == null)
            return false;
        if (value is BsonArray array && expected is not BsonArray)
            return array.Any(v => AreEqual(v, expected));
        return value.Equals(expected) || (value.IsNumeric && expected.IsNumeric && value.CompareTo(expected) == 0);
    }

    /// <summary>
    /// Like MongoDB, comparisons only match values of the same kind (numbers with numbers).
    /// </summary>
    private static bool Compare(BsonValue value, BsonValue bound, Func<int, bool> test)
    {
        if (value == null || (value.BsonType != bound.BsonType && !(value.IsNumeric && bound.IsNumeric)))
            return false;
        return test(value.CompareTo(bound));
    }

    private static BsonValue Lookup(BsonDocument document, string path)
    {
        BsonValue current = document;
        foreach (var part in path.Split('.'))
        {
            // A path through an array gives null here, while MongoDB looks into the documents
            // inside the array.
            if (current is not BsonDocument nested || !nested.TryGetValue(part, out current))
                return null;
        }
        return current;
    }

    public static int CompareBySort(BsonDocument x, BsonDocument y, BsonDocument sort)
    {
        foreach (var key in sort)
        {
            var left = Lookup(x, key.Name) ?? BsonNull.Value;
            var right = Lookup(y, key.Name) ?? BsonNull.Value;
            var result = left.CompareTo(right) * (key.Value.ToInt32() < 0 ? -1 : 1);
            if (result != 0)
                return result;
        }
        return 0;
    }

    public static BsonDocument Project(BsonDocument document, BsonDocument projection)
    {
        var including = projection.Any(p => p.Name != "_id" && p.Value.ToBoolean());
        var result = new BsonDocument();
        foreach (var element in document)
        {
            var listed = projection.TryGetValue(element.Name, out var flag);
            var keep = element.Name == "_id"
                ? !listed || flag.ToBoolean()
                : including ? listed && flag.ToBoolean() : !listed || flag.ToBoolean();
            if (keep)
                result.Add(element);
        }
        return result;
    }
}
