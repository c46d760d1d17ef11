/*
 * Packs and unpacks data with SharpCompress: a single file into an in-memory GZip stream, a folder
 * tree into a Deflate zip written to disk, and archive streams back into a directory. Each
 * synchronous method has an async wrapper that runs it on the thread pool. Extraction creates the
 * target directory when it is missing, and full-archive extraction checks each entry's path
 * against the target root before writing it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SharpCompress.Archives;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using SharpCompress.Readers;
using SharpCompress.Writers;

namespace RacingLeagueTools.MainApp.Utils;
public static class Compressor {


    public static Stream CompressFile(string fileFullPath) {
        var resStream = new MemoryStream();
        using (var writer = WriterFactory.Open(resStream, ArchiveType.GZip, new SharpCompress.Writers.GZip.GZipWriterOptions())) {
            writer.Write(Path.GetFileName(fileFullPath), fileFullPath);
        }

        // The stream is rewound after the writer is disposed, so callers read the finished archive
        // from its first byte.
        resStream.Position = 0;
        return resStream;
    }

    private static Stream CompressFolder(string folderFullPath) {
        var resStream = new MemoryStream();

        using (var archive = ZipArchive.Create()) {
            archive.AddAllFromDirectory(folderFullPath, "*.*", SearchOption.AllDirectories);
            // LeaveStreamOpen keeps the memory stream usable after the archive is disposed.
            archive.SaveTo(resStream, new WriterOptions(CompressionType.Deflate) { LeaveStreamOpen = true });
        }
        resStream.Position = 0;
        return resStream;
    }

    public static string DecompressFile(Stream fileStream, string directoryPath) {
        if (!Directory.Exists(directoryPath))
            Directory.CreateDirectory(directoryPath);
        fileStream.Position = 0;
        using (var reader = ReaderFactory.Open(fileStream)) {

            // Only the first entry is read: if it is a directory, nothing is written and null is
            // returned; otherwise its name is returned.
            reader.MoveToNextEntry();
            if (!reader.Entry.IsDirectory) {
                reader.WriteEntryToDirectory(directoryPath, new ExtractionOptions { ExtractFullPath = false, Overwrite = true });
                return reader.Entry.Key;
            }

        }
        return null;
    }

    public static void DecompressArchive(Stream fileStream, string directoryPath) {
        if (!Directory.Exists(directoryPath))
            Directory.CreateDirectory(directoryPath);
        var rootPath = Path.GetFullPath(directoryPath);
        // The trailing separator makes the prefix test exact: with root C:\out\, a target of
        // C:\out2\a.txt fails StartsWith, whereas a bare C:\out would match it.
        if (!Path.EndsInDirectorySeparator(rootPath))
            rootPath += Path.DirectorySeparatorChar;
        using (var archive = ZipArchive.Open(fileStream)) {
            foreach (var entry in archive.Entries.Where(entry => !entry.IsDirectory)) {
                EnsureInsideDirectory(rootPath, entry.Key);
                entry.WriteToDirectory(directoryPath, new ExtractionOptions {
                    ExtractFullPath = true,
                    Overwrite = true
                });
            }
        }
    }

    private static void EnsureInsideDirectory(string rootPath, string entryKey) {
        // For example, entry ../x.txt under C:\out\ resolves to C:\x.txt, which lacks the root
        // prefix and throws. A null key resolves to the root itself and passes.
        var targetPath = Path.GetFullPath(Path.Combine(rootPath, entryKey ?? string.Empty));
        if (!targetPath.StartsWith(rootPath, StringComparison.Ordinal))
            throw new ExtractionException($"Entry '{entryKey}' is outside of the destination directory.");
    }

    public async static Task<Stream> CompressFileAsync(string fileFullPath) {
        var res = await Task.Run(() => {
            return CompressFile(fileFullPath);
        });
        return res;
    }

    public async static Task DecompressFileAsync(Stream fileStream, string directoryPath) {
        await Task.Run(() => {
            // The extracted entry's name that DecompressFile returns is dropped here.
            DecompressFile(fileStream, directoryPath);
        });

    }

    public async static Task DecompressArchiveAsync(Stream fileStream, string directoryPath) {
        await Task.Run(() => {
            DecompressArchive(fileStream, directoryPath);
        });
    }

    public async static Task<bool> CompressFolderAsync(string folderFullPath, string outputFileFullPath) {
        try {
            await Task.Run(() => {
                var stream = CompressFolder(folderFullPath);
                using (FileStream fileStream = File.Create(outputFileFullPath)) {
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.CopyTo(fileStream);
                }
            });
        }
        catch (Exception) {
            return false;
        }



        // Returns false if any step throws, such as reading the folder or creating the file.
        // Otherwise it reports whether the output file now exists.
        return File.Exists(outputFileFullPath);
    }
}
