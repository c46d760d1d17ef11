/*
 * Exercises the MongoDB-backed cloud service against the in-memory server fixture shared by the
 * class: connection checks, adding and updating database copies with attached files, choosing the
 * freshest copy, lookups, and removals. Each test instance gets its own random cloud id, so copies
 * made by other tests on the same server stay out of per-cloud queries. File counts span the whole
 * server, so they are compared with a count taken at the start of the test. Service calls are made
 * both ways: on an instance set up by Init, and on a fresh instance given the server info with the
 * call.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using RacingLeagueTools.CloudStorage;
using RacingLeagueTools.CloudStorage.Models;
using RacingLeagueTools.WEB.Shared;
using Xunit;

namespace RacingLeagueTools.Tests.CloudStorage;

public class MongoCloudServiceTests : IClassFixture<MongoServerFixture>
{
    private readonly MongoServerFixture _fixture;
    private readonly MongoCloudService _service = new();
    /// <summary>
    /// xUnit builds a new instance for each test, so every test works under a different cloud id.
    /// </summary>
    private readonly string _cloudId = Guid.NewGuid().ToString("N");

    public MongoCloudServiceTests(MongoServerFixture fixture)
    {
        _fixture = fixture;
        _service.Init(fixture.ServerInfo);
    }

    /// <summary>
    /// Builds a metadata copy under this test's cloud id; fill adjusts fields before the copy is
    /// used, and a null fill leaves LeagueName and the ids as set here.
    /// </summary>
    private CloudDbMetadata Copy(string databaseId, Action<CloudDbMetadata> fill = null)
    {
        var metadata = new CloudDbMetadata { CloudId = _cloudId, DatabaseId = databaseId, LeagueName = "Test League" };
        fill?.Invoke(metadata);
        return metadata;
    }

    private static MemoryStream File(string text) => new(System.Text.Encoding.UTF8.GetBytes(text));

    private async Task<int> StoredFilesCount()
    {
        // Reads the fs.files collection directly with the fixture's credentials, bypassing the
        // service. The count therefore covers files from every test, which is why callers compare
        // it with an earlier count; test parallelization is off for the assembly, so no other test
        // changes it in between.
        var database = new MongoClient($"mongodb://league:s3cret-pass@{_fixture.ServerInfo.Host}").GetDatabase("RLT-SHARED");
        return (await database.GetCollection<BsonDocument>("fs.files").Find(FilterDefinition<BsonDocument>.Empty).ToListAsync()).Count;
    }

    [Fact]
    public async Task ConnectionCheckWithInitOrAGivenServer()
    {
        Assert.True(await _service.IsConnectionCheck());
        Assert.True(await new MongoCloudService().IsConnectionCheck(_fixture.ServerInfo));

        // A wrong password must surface as a driver exception, while a service never given server
        // info, or cleared by Init(null), must fail with InvalidOperationException before reaching
        // the server.
        await Assert.ThrowsAnyAsync<MongoException>(() => new MongoCloudService().IsConnectionCheck(_fixture.Info("wrong")));
        await Assert.ThrowsAsync<InvalidOperationException>(() => new MongoCloudService().IsConnectionCheck());
        var cleared = new MongoCloudService();
        cleared.Init(null);
        await Assert.ThrowsAsync<InvalidOperationException>(() => cleared.GetAllDatabasesAsync(_cloudId));
    }

    [Fact]
    public async Task AddDatabaseStoresOneCopyPerCloudAndDatabaseId()
    {
        await _service.AddDatabaseAsync(Copy("db1"));
        await new MongoCloudService().AddDatabaseAsync(Copy("db2"), _fixture.ServerInfo);

        var all = await _service.GetAllDatabasesAsync(_cloudId);
        Assert.Equal(new[] { "db1", "db2" }, all.Select(m => m.DatabaseId).OrderBy(d => d));
        // A second copy with the same cloud and database ids is refused, and so is a copy missing
        // either id.
        await Assert.ThrowsAsync<InvalidOperationException>(() => _service.AddDatabaseAsync(Copy("db1")));
        await Assert.ThrowsAsync<ArgumentException>(() => _service.AddDatabaseAsync(Copy(null)));
        await Assert.ThrowsAsync<ArgumentException>(() => _service.AddDatabaseAsync(new CloudDbMetadata { DatabaseId = "db3" }));
    }

    [Fact]
    public async Task UploadedFileDownloadsAndANewUploadRemovesTheOld()
    {
        await _service.AddDatabaseAsync(Copy("db1"));
        var before = await StoredFilesCount();

        // The cast wraps modulo 256, so the bytes form a repeating pattern rather than zeros; for
        // example, i = 37 gives 259, stored as 3. The byte-for-byte comparison below would
        // therefore catch dropped or reordered data.
        var bytes = Enumerable.Range(0, 600_000).Select(i => (byte)(i * 7)).ToArray();
        var updated = await _service.UpdateDatabaseAsync(Copy("db1", m => m.DatabaseFileSize = bytes.Length), new MemoryStream(bytes), "league.db");
        Assert.NotEqual(ObjectId.Empty, updated.DatabaseFileId);
        var download = (MemoryStream)await _service.DownloadDatabseAsync(Copy("db1"));
        Assert.Equal(bytes, download.ToArray());

        // Uploading a second file for db1 must leave only one more file than at the start, so the
        // first upload's file has to have been removed.
        await new MongoCloudService().UpdateDatabaseAsync(Copy("db1", m => m.DatabaseFileSize = 3), File("new"), "league.db", _fixture.ServerInfo);
        Assert.Equal(before + 1, await StoredFilesCount());
        Assert.Equal("new", System.Text.Encoding.UTF8.GetString(((MemoryStream)await _service.DownloadDatabseAsync(Copy("db1"))).ToArray()));

        // With no stream, the update still rewrites the stored metadata, as the changed league
        // name shows.
        await _service.UpdateDatabaseAsync(Copy("db1", m => m.LeagueName = "Renamed"));
        Assert.Equal("Renamed", (await _service.GetAllDatabasesAsync(_cloudId)).Single().LeagueName);
        await Assert.ThrowsAsync<InvalidOperationException>(() => _service.UpdateDatabaseAsync(Copy("missing")));
        await Assert.ThrowsAsync<FileNotFoundException>(() => _service.DownloadDatabseAsync(Copy("missing")));
    }

    [Fact]
    public async Task FreshestCopyIsChosenByVersionsThenOwnerThenLastModified()
    {
        var now = new DateTime(2026, 5, 1, 12, 0, 0, DateTimeKind.Utc);
        await _service.AddDatabaseAsync(Copy("no-file", m => { m.DatabaseLastModifiedAltVersion = 9; }));
        await _service.AddDatabaseAsync(Copy("old-alt", m => { m.DatabaseFileSize = 1; m.DatabaseLastModifiedAltVersion = 1; m.DatabaseLastModifiedVersion = 50; }));
        await _service.AddDatabaseAsync(Copy("member-late", m => { m.DatabaseFileSize = 1; m.DatabaseLastModifiedAltVersion = 2; m.DatabaseLastModifiedVersion = 5; m.DatabaseLastModified = now.AddHours(1); }));
        await _service.AddDatabaseAsync(Copy("owner", m => { m.DatabaseFileSize = 1; m.DatabaseLastModifiedAltVersion = 2; m.DatabaseLastModifiedVersion = 5; m.IsOwner = true; m.DatabaseLastModified = now; }));
        await _service.AddDatabaseAsync(Copy("member-early", m => { m.DatabaseFileSize = 1; m.DatabaseLastModifiedAltVersion = 2; m.DatabaseLastModifiedVersion = 4; }));

        // Copies with a file are compared by alt version first: old-alt loses with alt version 1
        // despite version 50. Among alt version 2, version 5 beats member-early's 4. Owner and
        // member-late then tie, and owner wins even though member-late was modified an hour later.
        // no-file is never chosen despite alt version 9, because it has no file size.
        Assert.Equal("owner", (await _service.GetFreshestMetadataAsync(_cloudId, false)).DatabaseId);
        var owner = (await _service.GetAllDatabasesAsync(_cloudId)).Single(m => m.DatabaseId == "owner");
        // Once the owner flag is cleared and saved, the tie falls to the later
        // DatabaseLastModified, so member-late wins.
        owner.IsOwner = false;
        await _service.UpdateDatabaseAsync(owner);
        Assert.Equal("member-late", (await _service.GetFreshestMetadataAsync(_cloudId, false)).DatabaseId);

        var publicId = Guid.NewGuid().ToString("N");
        await _service.AddDatabaseAsync(Copy("public", m => { m.PublicCloudId = publicId; m.DatabaseFileSize = 1; }));
        Assert.Equal("public", (await new MongoCloudService().GetFreshestMetadataAsync(publicId, true, _fixture.ServerInfo)).DatabaseId);
        // With the public flag set, the lookup goes by public id only: the private cloud id finds
        // nothing, although the "public" copy belongs to that cloud.
        Assert.Null(await _service.GetFreshestMetadataAsync(_cloudId, true));
    }

    [Fact]
    public async Task LookupsByPasswordIdAndOwner()
    {
        var publicId = Guid.NewGuid().ToString("N");
        await _service.AddDatabaseAsync(Copy("db1", m => { m.DatabasePassword = WebHelpers.HashPassword("plain"); m.IsOwner = true; m.PublicCloudId = publicId; }));
        await _service.AddDatabaseAsync(Copy("db2", m => m.DatabasePassword = WebHelpers.HashPassword("other")));

        Assert.Equal("db1", (await _service.GetSpecificMetadataAsync(_cloudId, "db1", "plain")).DatabaseId);
        Assert.Null(await _service.GetSpecificMetadataAsync(_cloudId, "db1", "wrong"));
        // The stored hash itself must not work as a password, so the given text is not compared as
        // it stands with what is stored.
        Assert.Null(await _service.GetSpecificMetadataAsync(_cloudId, "db1", WebHelpers.HashPassword("plain")));

        Assert.True(await _service.IsCheckExistsCloudIdAsync(_cloudId));
        // The existence check accepts a public id as well as the private cloud id.
        Assert.True(await _service.IsCheckExistsCloudIdAsync(publicId));
        Assert.False(await _service.IsCheckExistsCloudIdAsync(Guid.NewGuid().ToString("N")));

        Assert.Equal("db1", (await _service.GetDatabaseOwnerAsync(_cloudId)).DatabaseId);
        Assert.Equal("db1", (await _service.GetAllPublicDatabasesAsync(publicId)).Single().DatabaseId);
        Assert.Empty(await _service.GetAllPublicDatabasesAsync(_cloudId));
    }

    [Fact]
    public async Task RemovalsTakeTheirFilesWithThem()
    {
        var filesBefore = await StoredFilesCount();
        foreach (var id in new[] { "db1", "db2", "db3" })
        {
            await _service.AddDatabaseAsync(Copy(id));
            await _service.UpdateDatabaseAsync(Copy(id, m => m.DatabaseFileSize = 4), File(id), id + ".db");
        }
        Assert.Equal(filesBefore + 3, await StoredFilesCount());

        // Removing the file resets the stored DatabaseFileSize to 0 and deletes one stored file.
        Assert.True(await _service.RemoveAttachedFile(Copy("db1", m => m.DatabaseFileSize = 4)));
        var detached = (await _service.GetAllDatabasesAsync(_cloudId)).Single(m => m.DatabaseId == "db1");
        Assert.Equal(0, detached.DatabaseFileSize);
        Assert.Equal(filesBefore + 2, await StoredFilesCount());
        // the caller's copy says nothing of the file; the stored one still has it
        Assert.True(await _service.RemoveAttachedFile(Copy("db3")));
        Assert.Equal(filesBefore + 1, await StoredFilesCount());

        // Removing a copy also deletes its file; a second removal of the same copy, or a file
        // removal on it, then reports false.
        Assert.True(await _service.RemoveDatabaseAsync(Copy("db2")));
        Assert.Equal(filesBefore, await StoredFilesCount());
        Assert.False(await _service.RemoveDatabaseAsync(Copy("db2")));
        Assert.False(await _service.RemoveAttachedFile(Copy("db2")));

        // Only db1 and db3 remain, so two copies are removed. Both files are already gone, so the
        // file count stays at the starting value, and a repeat removal finds nothing.
        Assert.Equal(2, await new MongoCloudService().RemoveWholeCloudStorage(_cloudId, _fixture.ServerInfo));
        Assert.Equal(filesBefore, await StoredFilesCount());
        Assert.Empty(await _service.GetAllDatabasesAsync(_cloudId));
        Assert.Equal(0, await _service.RemoveWholeCloudStorage(_cloudId));
    }
}
