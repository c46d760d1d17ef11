/*
 * Stores and looks up metadata documents for shared league databases in a MongoDB collection,
 * while each database's file lives in GridFS through the helpers of the partial class. Every
 * public method takes an optional CloudServerInfo. When one is given, a new client is built for
 * that call; when it is null, the client created by Init is used, so Init must have succeeded
 * first. Add, update and remove find a record by the pair CloudId and DatabaseId before writing.
 * Reads filter by CloudId, or by PublicCloudId for public access.
 */
using System.Linq.Expressions;
using System.Security.Cryptography;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.GridFS;
using RacingLeagueTools.CloudStorage.Models;
using RacingLeagueTools.WEB.Shared;
using RacingLeagueTools.WEB.Shared.Models;

namespace RacingLeagueTools.CloudStorage;

public partial class MongoCloudService
{
    private const string DatabaseName = "RLT-SHARED";
    private const string CollectionMetadataName = "db_metadata";

    /// <summary>
    /// Set together with _mongoClient by Init; both are reset to null when Init gets no host.
    /// </summary>
    private CloudServerInfo _serverInfo = null!;
    private IMongoClient _mongoClient = null!;
    private bool _isInit;

    /// <summary>
    /// Prefix becomes the URI scheme before "://", and the retryWrites and w=majority options apply
    /// to every client built here.
    /// </summary>
    private string BuildMongoAtlasConnectionString(CloudServerInfo serverInfo)
    {
        return $"{serverInfo.Prefix}://{serverInfo.UserName}:{serverInfo.Password}@{serverInfo.Host}" +
               $"/?retryWrites=true&w=majority";
    }

    private IMongoClient GetMongoClient(CloudServerInfo serverInfo)
    {
        var connectionString = BuildMongoAtlasConnectionString(serverInfo);

        var client = new MongoClient(connectionString);

        return client;
    }

    private IMongoDatabase GetMongoDatabase(IMongoClient mongoClient)
    {
        return mongoClient.GetDatabase(DatabaseName);
    }
    
    /// <summary>
    /// A non-null serverInfo takes precedence and yields a new, uncached client on each call. With
    /// null, the client from Init is required, and its absence throws InvalidOperationException.
    /// </summary>
    private IMongoDatabase GetMongoDatabase(CloudServerInfo? serverInfo =null)
    {
        if (serverInfo is null)
        {
            if (_mongoClient is null)
            {
                throw new InvalidOperationException("Mongo client is was not initialized");
            }
            return _mongoClient.GetDatabase(DatabaseName);
        }
        var mongoClient = GetMongoClient(serverInfo);

        return mongoClient.GetDatabase(DatabaseName);
    }

    private IMongoCollection<CloudDbMetadata> GetDbMetadataCollection(IMongoDatabase mongoDatabase)
    {
        return mongoDatabase.GetCollection<CloudDbMetadata>(CollectionMetadataName);
    }

    public void Init(CloudServerInfo serverInfo)
    {
        // A missing server or host clears the stored client, so later calls without serverInfo
        // throw from GetMongoDatabase. _isInit is left as it was.
        if (serverInfo is null || serverInfo.Host is null)
        {
            _serverInfo = null!;
            _mongoClient = null!;
            return;
        }
        
        _serverInfo = serverInfo;
        _mongoClient = GetMongoClient(serverInfo);

        _isInit = true;
    }

    /// <summary>
    /// Try to connect the client to server and read. When connection fail raise exception.
    /// </summary>
    public async Task<bool> IsConnectionCheck(CloudServerInfo? serverInfo=null)
    {
        // Reading one document forces the driver to connect, so the method returns true or throws,
        // never false.
        var mongoDatabase = GetMongoDatabase(serverInfo);
        var metaColl = GetDbMetadataCollection(mongoDatabase);
        await metaColl.Find(m => true).FirstOrDefaultAsync();
        return true;
    }

    /// <summary>
    /// Stores metadata of a new database. Fails when metadata with the same CloudId and DatabaseId already exists.
    /// </summary>
    public async Task<CloudDbMetadata> AddDatabaseAsync(CloudDbMetadata metadata, CloudServerInfo? serverInfo=null)
    {
        if (string.IsNullOrEmpty(metadata.CloudId) || string.IsNullOrEmpty(metadata.DatabaseId))
        {
            throw new ArgumentException(nameof(metadata));
        }

        var mongoDatabase = GetMongoDatabase(serverInfo);
        var metaColl = GetDbMetadataCollection(mongoDatabase);

        // Rejects a second record with the same CloudId and DatabaseId pair.
        var existsMeta =
            await metaColl.Find(m => m.CloudId.Equals(metadata.CloudId) && m.DatabaseId.Equals(metadata.DatabaseId))
                .FirstOrDefaultAsync();
        if (existsMeta is not null)
        {
            throw new InvalidOperationException("cannot create new database, already has one");
        }

        await metaColl.InsertOneAsync(metadata);
        return metadata;
    }

    public Task<CloudDbMetadata> UpdateDatabaseAsync(CloudDbMetadata metadata, CloudServerInfo? serverInfo=null)
    {
        // Passes no stream, so only the metadata is replaced and DatabaseFileId is whatever the
        // caller's metadata holds.
        return UpdateDatabaseAsync(metadata, null, null, serverInfo);
    }
    
    public async Task<CloudDbMetadata> UpdateDatabaseAsync(CloudDbMetadata metadata, Stream? fileStream, string? fileName, CloudServerInfo? serverInfo=null)
    {
        if (string.IsNullOrEmpty(metadata.CloudId) || string.IsNullOrEmpty(metadata.DatabaseId))
        {
            throw new ArgumentException(nameof(metadata));
        }

        var mongoDatabase = GetMongoDatabase(serverInfo);
        var metaColl = GetDbMetadataCollection(mongoDatabase);

        var existsMeta = await metaColl
            .Find(m =>
                m.CloudId.Equals(metadata.CloudId) &&
                m.DatabaseId.Equals(metadata.DatabaseId))
            .FirstOrDefaultAsync();

        if (existsMeta is null)
        {
            throw new InvalidOperationException("required database is not found in the cloud storage");
        }
        
        // If new file provided remove existing file and replace
        if (fileStream is not null)
        {
            // The old file is deleted before the new one is uploaded.
            if (existsMeta.DatabaseFileSize > 0 || existsMeta.DatabaseFileId != ObjectId.Empty)
            {
                await RemoveFileAsync(existsMeta.DatabaseFileId, mongoDatabase);
            }
            // fileName may be null here; UploadFileAsync substitutes a placeholder name and closes
            // fileStream after the upload.
            var newDbFileId = await UploadFileAsync(fileStream, fileName!, mongoDatabase);

            // Only the file id is set here; DatabaseFileSize and every other field come from the
            // caller's metadata as they are.
            metadata.DatabaseFileId = newDbFileId;
        } 
        
        // Matches on the stored document's Id and gives the metadata that Id, since MongoDB
        // refuses a replacement that changes _id; the caller's metadata need not carry it.
        metadata.Id = existsMeta.Id;
        await metaColl.ReplaceOneAsync(m => m.Id ==  existsMeta.Id, metadata);
        
        return metadata;
    }
    
    public async Task<Stream> DownloadDatabseAsync(CloudDbMetadata metadata, CloudServerInfo? serverInfo=null)
    {
        if (string.IsNullOrEmpty(metadata.CloudId) || string.IsNullOrEmpty(metadata.DatabaseId))
        {
            throw new ArgumentException(nameof(metadata));
        }

        var mongoDatabase = GetMongoDatabase(serverInfo);
        var metaColl = GetDbMetadataCollection(mongoDatabase);

        // Unlike the other lookups, this one uses the synchronous FirstOrDefault.
        var existsMeta =
            metaColl.Find(m => m.CloudId.Equals(metadata.CloudId) && m.DatabaseId.Equals(metadata.DatabaseId))
                .FirstOrDefault();
        if (existsMeta is null)
        {
            throw new FileNotFoundException();
        }

        return await DownloadFile(existsMeta.DatabaseFileId, mongoDatabase);
    }

    public async Task<CloudDbMetadata?> GetFreshestMetadataAsync(string cloudId, bool isPublic, CloudServerInfo? serverInfo=null)
    {
        var mongoDatabase = GetMongoDatabase(serverInfo);
        var metaColl = GetDbMetadataCollection(mongoDatabase);

        // isPublic picks whether PublicCloudId or CloudId is matched. Records with no positive
        // file size are then dropped in memory. The rest are ordered by alt version, then version,
        // then owner records before others, then last-modified, all descending. For example, with
        // two records of equal alt version and versions 3 and 5, the version 5 record is returned.
        var specificDbs = (await metaColl.Find(m => isPublic ? (m.PublicCloudId != null && m.PublicCloudId.Equals(cloudId)) : m.CloudId.Equals(cloudId))
            .ToListAsync())?
            .Where(m => m.DatabaseFileSize > 0)
            .OrderByDescending(m => m.DatabaseLastModifiedAltVersion)
            .ThenByDescending(m => m.DatabaseLastModifiedVersion)
            .ThenByDescending(m => m.IsOwner)
            .ThenByDescending(m => m.DatabaseLastModified);

        // Null when no matching record has a file.
        var freshest = specificDbs?.FirstOrDefault();

        return freshest;
    }
    
    public async Task<CloudDbMetadata?> GetSpecificMetadataAsync(string cloudId, string databaseId, string originPassword, CloudServerInfo? serverInfo=null)
    {
        var metaColl = GetDbMetadataCollection(GetMongoDatabase(serverInfo));

        // The plain password is hashed with WebHelpers.HashPassword and compared to the stored
        // DatabasePassword, so stored records must hold the same hash form.
        var pwd = WebHelpers.HashPassword(originPassword);

        // SingleOrDefaultAsync throws if more than one record matches all three fields; no match
        // gives null.
        var specDb = await metaColl.Find(m => m.CloudId == cloudId && m.DatabaseId == databaseId && m.DatabasePassword == pwd)
            .SingleOrDefaultAsync();

        return specDb;
    }

    public async Task<ICollection<CloudDbMetadata>> GetAllDatabasesAsync(string cloudId, CloudServerInfo? serverInfo=null)
    {
        var mongoDatabase = GetMongoDatabase(serverInfo);
        var metaColl = GetDbMetadataCollection(mongoDatabase);

        var specificDbs = await metaColl.Find(m => m.CloudId.Equals(cloudId)).ToListAsync();

        return specificDbs;
    }
    
    public async Task<ICollection<CloudDbMetadata>> GetAllPublicDatabasesAsync(string publicCloudId, CloudServerInfo? serverInfo=null)
    {
        var mongoDatabase = GetMongoDatabase(serverInfo);
        var metaColl = GetDbMetadataCollection(mongoDatabase);

        var specificDbs = await metaColl.Find(m => m.PublicCloudId != null && m.PublicCloudId.Equals(publicCloudId)).ToListAsync();

        return specificDbs;
    }

    public async Task<bool> IsCheckExistsCloudIdAsync(string cloudId, CloudServerInfo? serverInfo=null)
    {
        var mongoDatabase = GetMongoDatabase(serverInfo);
        var metaColl = GetDbMetadataCollection(mongoDatabase);

        // True when the id appears as either a CloudId or a PublicCloudId.
        if (await (await metaColl.FindAsync(m => m.CloudId == cloudId || (m.PublicCloudId != null && m.PublicCloudId == cloudId))).AnyAsync())
        {
            return true;
        }

        return false;
    }

    public async Task<CloudDbMetadata?> GetDatabaseOwnerAsync(string cloudId, CloudServerInfo? serverInfo=null)
    {
        var mongoDatabase = GetMongoDatabase(serverInfo);
        var metaColl = GetDbMetadataCollection(mongoDatabase);

        // If several records carry IsOwner, whichever the server returns first is used.
        var dbOwner =
            await (await metaColl.FindAsync(m => m.CloudId == cloudId && m.IsOwner)).FirstOrDefaultAsync();
        
        return dbOwner;
    }

    public async Task<int> RemoveWholeCloudStorage(string cloudId, CloudServerInfo? serverInfo=null)
    {
        var mongoDatabase = GetMongoDatabase(serverInfo);
        var metaColl = GetDbMetadataCollection(mongoDatabase);

        // Documents are loaded first, then each file and its document are deleted one at a time.
        // The count returned is the number of documents found: for example, 3 records give 3 even
        // if some had no file.
        var meta = await metaColl.Find(m => m.CloudId.Equals(cloudId)).ToListAsync();
        if (!meta.Any())
        {
            return 0;
        }

        foreach (var m in meta)
        {
            // File delete failures are swallowed, so the document is still deleted.
            if (m.DatabaseFileSize > 0 || m.DatabaseFileId != ObjectId.Empty)
            {
                await RemoveFileAsync(m.DatabaseFileId, mongoDatabase);
            }

            await metaColl.DeleteOneAsync(mt => mt.Id == m.Id);
        }

        return meta.Count;
    }

    public async Task<bool> RemoveDatabaseAsync(CloudDbMetadata metadata, CloudServerInfo? serverInfo=null)
    {
        var mongoDatabase = GetMongoDatabase(serverInfo);
        var metaColl = GetDbMetadataCollection(mongoDatabase);

        var existsMeta = await metaColl
            .Find(m =>
                m.CloudId.Equals(metadata.CloudId) &&
                m.DatabaseId.Equals(metadata.DatabaseId))
            .FirstOrDefaultAsync();
        
        // Returns false when no record has the pair; otherwise the file is deleted before the
        // metadata document.
        if (existsMeta is null)
        {
            return false;
        }        
        
        if (existsMeta.DatabaseFileSize > 0 || existsMeta.DatabaseFileId != ObjectId.Empty)
        {
            await RemoveFileAsync(existsMeta.DatabaseFileId, mongoDatabase);
        }
        
        await metaColl.DeleteOneAsync(m=>m.Id == existsMeta.Id);

        return true;
    }
}
