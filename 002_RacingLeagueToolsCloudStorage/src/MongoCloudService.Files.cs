/*
 * Manages the GridFS files behind the metadata documents. It detaches a stored file from its
 * metadata, and private helpers upload, download and delete GridFS files. Each helper builds a
 * fresh GridFSBucket on the database it is given, so callers pass the same IMongoDatabase they
 * used for the metadata collection.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.GridFS;
using RacingLeagueTools.CloudStorage.Models;
using RacingLeagueTools.WEB.Shared.Models;

namespace RacingLeagueTools.CloudStorage;

partial class MongoCloudService
{
    /// <summary>
    /// Returns false when no metadata matches the caller's CloudId and DatabaseId. Otherwise it
    /// deletes the file and overwrites the stored document with the caller's metadata.
    /// </summary>
    public async Task<bool> RemoveAttachedFile(CloudDbMetadata metadata, CloudServerInfo? serverInfo=null)
    {
        var mongoDatabase = GetMongoDatabase(serverInfo);

        var metaColl = GetDbMetadataCollection(mongoDatabase);
        
        var existsMeta = await metaColl
            .Find(m =>
                m.CloudId.Equals(metadata.CloudId) &&
                m.DatabaseId.Equals(metadata.DatabaseId))
            .FirstOrDefaultAsync();
        
        if (existsMeta is null)
        {
            return false;
        }        
        
        // A non-empty file id or a positive size counts as a stored file. Delete errors are
        // swallowed by RemoveFileAsync, so the metadata is still replaced afterwards.
        if (existsMeta.DatabaseFileSize > 0 || existsMeta.DatabaseFileId != ObjectId.Empty)
        {
            await RemoveFileAsync(existsMeta.DatabaseFileId, mongoDatabase);
        }

        metadata.DatabaseFileSize = 0;
        metadata.Id = existsMeta.Id;
        await metaColl.ReplaceOneAsync(m => m.Id ==  existsMeta.Id, metadata);

        return true;
    }
    
    private async Task RemoveFileAsync(ObjectId idCloudFile, IMongoDatabase mongoDatabase)
    {
        /* required bucket to delete from */
        IGridFSBucket bucket = new GridFSBucket(mongoDatabase);

        // A missing file or any other delete failure goes unreported, so callers go on to update
        // or delete the metadata either way.
        try
        {
            await bucket.DeleteAsync(idCloudFile);
        }
        catch
        {
            // ignore
        }
    }
    
    private async Task<ObjectId> UploadFileAsync(Stream fileStream, string fileName, IMongoDatabase mongoDatabase)
    {
        ArgumentNullException.ThrowIfNull(fileStream, nameof(fileStream));

        // A null, empty or whitespace name is stored under this placeholder, including a null
        // passed on from UpdateDatabaseAsync.
        if (string.IsNullOrWhiteSpace(fileName)) fileName = "unknown_filename";

        /* required bucket to upload to */
        IGridFSBucket bucket = new GridFSBucket(mongoDatabase);

        /* open an upload stream */
        var id = await bucket.UploadFromStreamAsync(fileName, fileStream);

        /* this closes the input stream */
        fileStream.Close();

        return id;
    }
    
    private async Task<Stream> DownloadFile(ObjectId idCloudFile, IMongoDatabase mongoDatabase)
    {
        /* required bucket to download from */
        var bucket = new GridFSBucket(mongoDatabase);

        var stream = new MemoryStream();

        // The whole file is buffered in memory before the stream is returned.
        await bucket.DownloadToStreamAsync(idCloudFile, stream);
        return stream;
    }
}
