/*
 * Round-trips data through Compressor in three ways. A single file is gzipped into a stream and
 * written back under its stored name. A folder is zipped with its subfolders and unpacked by both
 * the sync and async paths. An archive holds an entry that points outside the target folder. xUnit
 * builds a new instance per test, so each test gets its own temporary root, which Dispose deletes
 * with everything in it.
 */
using System.IO.Compression;
using RacingLeagueTools.MainApp.Utils;
using SharpCompress.Common;
using Xunit;

namespace RacingLeagueTools.Tests.SharedLibrary;

public class CompressorTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("compressor").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task FileIsGzippedAndWrittenBackUnderItsName()
    {
        var file = Path.Combine(_root, "league.db");
        File.WriteAllText(file, "league database content");

        using var compressed = Compressor.CompressFile(file);
        // The stream must open with the two-byte gzip signature.
        Assert.Equal(new byte[] { 0x1f, 0x8b }, new[] { (byte)compressed.ReadByte(), (byte)compressed.ReadByte() });
        // Returns the name stored with the data and writes the file under that name in the given
        // folder.
        var name = Compressor.DecompressFile(compressed, Path.Combine(_root, "out"));

        Assert.Equal("league.db", name);
        Assert.Equal("league database content", File.ReadAllText(Path.Combine(_root, "out", name)));

        using var compressedAsync = await Compressor.CompressFileAsync(file);
        await Compressor.DecompressFileAsync(compressedAsync, Path.Combine(_root, "out-async"));
        Assert.Equal("league database content", File.ReadAllText(Path.Combine(_root, "out-async", "league.db")));
    }

    [Fact]
    public async Task FolderIsZippedWithItsSubfoldersAndUnpacked()
    {
        var folder = Path.Combine(_root, "mod");
        Directory.CreateDirectory(Path.Combine(folder, "assets", "common"));
        File.WriteAllText(Path.Combine(folder, "mod_description.json"), "{}");
        File.WriteAllText(Path.Combine(folder, "assets", "common", "bg.png"), "png");
        var archive = Path.Combine(_root, "mod.zip");

        Assert.True(await Compressor.CompressFolderAsync(folder, archive));
        using (var stream = File.OpenRead(archive))
            Compressor.DecompressArchive(stream, Path.Combine(_root, "unpacked"));
        await using (var stream = File.OpenRead(archive))
            await Compressor.DecompressArchiveAsync(stream, Path.Combine(_root, "unpacked-async"));

        Assert.Equal("png", File.ReadAllText(Path.Combine(_root, "unpacked", "assets", "common", "bg.png")));
        Assert.Equal("{}", File.ReadAllText(Path.Combine(_root, "unpacked-async", "mod_description.json")));
        // A folder that does not exist gives false instead of an exception.
        Assert.False(await Compressor.CompressFolderAsync(Path.Combine(_root, "missing"), Path.Combine(_root, "missing.zip")));
    }

    [Fact]
    public void EntryClimbingOutOfTheTargetFolderThrows()
    {
        var archive = new MemoryStream();
        // leaveOpen is true so the MemoryStream survives disposing the archive and can be rewound
        // for reading.
        using (var zip = new ZipArchive(archive, ZipArchiveMode.Create, true))
        {
            using var writer = new StreamWriter(zip.CreateEntry("../escaped.txt").Open());
            writer.Write("outside");
        }
        archive.Position = 0;

        Assert.Throws<ExtractionException>(() => Compressor.DecompressArchive(archive, Path.Combine(_root, "target")));
        // From _root/target, the entry "../escaped.txt" would land in _root, so no file may appear
        // there.
        Assert.False(File.Exists(Path.Combine(_root, "escaped.txt")));
    }
}
