/*
 * Keeps image indexes for the default new-renderer mod and for the current mod, and rebuilds them
 * whenever the current mod changes. The new index objects are swapped in at once, and their
 * directory scans run in the background. GetAsset waits for any pending scan, then asks the
 * current mod's index first and falls back to the default one.
 */
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RacingLeagueTools.SharedLibrary.Models;

namespace RacingLeagueTools.SharedLibrary.Utils;

internal class ImageAssetIndexator
{
    public ImageAssetIndexator()
    {
        ObjectManager.ModManager.CurrentModChanged += (sender, args) => UpdateIndex();
    }

    public void UpdateIndex()
    {
        bool isUpdateDefaultTheme = false;
        if (_indexDefault == null || IsUpdateDefaultTheme)
        {
            _indexDefault = new ImageThemeIndex(
                ObjectManager.ModManager.DefaultNewRendererMod.Directory,
                ObjectManager.ModManager.DefaultNewRendererMod.Layouts.Select(l => l.DirectoryName).ToArray()
                );
            isUpdateDefaultTheme = true;
        }

        var currentMod = ObjectManager.ModManager.CurrentMod;
        // A default theme, or a mod that is not for the new renderer, gets no index of its own, so
        // every lookup goes to the default index.
        if (currentMod.IsDefaultTheme || !currentMod.IsNewRenderer)
        {
            _indexCurrentTheme = null;
        }
        else
        {
            _indexCurrentTheme = new ImageThemeIndex(
                ObjectManager.ModManager.CurrentMod.Directory,
                ObjectManager.ModManager.CurrentMod.Layouts.Select(l => l.DirectoryName).ToArray()
                );
        }

        UpdateOperation = Task.Run(() =>
        {
            if (isUpdateDefaultTheme)
                _indexDefault?.UpdateIndex();

            _indexCurrentTheme?.UpdateIndex();
        });
    }

    public string GetAsset(string assetName, string layoutDirectoryName)
    {
        // This blocks until the scan finishes, so a lookup does not read dictionaries that are
        // still being refilled.
        if (UpdateOperation != null && !UpdateOperation.IsCompleted)
        {
            UpdateOperation.Wait();
        }

        // A null from the current mod's index, meaning no match, falls through to the default
        // index.
        return _indexCurrentTheme?.GetAssetFullPath(assetName, layoutDirectoryName) ?? _indexDefault?.GetAssetFullPath(assetName, layoutDirectoryName);
    }

    private Task UpdateOperation { get; set; }
    private ImageThemeIndex _indexDefault;
    private ImageThemeIndex _indexCurrentTheme;
    private bool IsUpdateDefaultTheme { get; set; } = true;
}
