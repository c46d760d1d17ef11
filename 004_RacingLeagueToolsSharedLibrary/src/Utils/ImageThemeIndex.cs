using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RacingLeagueTools.SharedLibrary.Utils
{
    internal class ImageThemeIndex
    {
        private readonly string _directoryFullPath;
        private readonly string[] _layoutDirectories;
        private Dictionary<string, string> SharedIndex { get; set; } = new();
        private Dictionary<string, Dictionary<string, string>> LayoutsIndex { get; set; } = new();

        public ImageThemeIndex(string directoryFullPath, string[] layoutDirectories)
        {
            _directoryFullPath = directoryFullPath;
            _layoutDirectories = layoutDirectories;
        }
        public void UpdateIndex()
        {
            // Shared images live under "images". Each layout's own images live under
            // "layouts/<layout>/images".
            SharedIndex = UpdateImageDirectory(Path.Combine(_directoryFullPath, "images"));

            LayoutsIndex.Clear();
            foreach (var layoutDirectory in _layoutDirectories)
            {
                var index = UpdateImageDirectory(Path.Combine(_directoryFullPath, "layouts", layoutDirectory, "images"));
                // Keys are lower-cased to match the lower-cased lookup in GetAssetFullPath.
                LayoutsIndex[layoutDirectory.ToLower()] = index;
            }
        }

        public string GetAssetFullPath(string assetName, string layoutDirectory)
        {
            // Возможно в будущем индексирование будет не только за расширением. Но пока поддерживаем только картинки.
            assetName = Path.GetFileNameWithoutExtension(assetName).ToLower();

            // Lookup uses the file name only and ignores case, so "Car.PNG" asks for key "car". A
            // layout image beats a shared one. A null layoutDirectory looks in the shared images
            // only.
            if (layoutDirectory != null && LayoutsIndex.TryGetValue(layoutDirectory.ToLower(), out var index))
            {
                if (index.TryGetValue(assetName, out var path))
                {
                    return path;
                }
            }

            if (SharedIndex.TryGetValue(assetName, out var returnPath))
                return returnPath;

            return null;

        }

        private Dictionary<string, string> UpdateImageDirectory(string imageDirectoryFullPath)
        {
            Dictionary<string, string> index = new();

            // Detect all images in directory
            if (!Directory.Exists(imageDirectoryFullPath))
                return index;

            // All subfolders are scanned. The extension match ignores case, so ".PNG" or ".JPG"
            // files are indexed too.
            var filePathes = Directory.EnumerateFiles(imageDirectoryFullPath, "*.*", SearchOption.AllDirectories)
                .Where(s => s.EndsWith(".png", StringComparison.OrdinalIgnoreCase) || s.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || s.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase));

            foreach (var fileFilePath in filePathes)
            {
                string name = Path.GetFileNameWithoutExtension(fileFilePath).ToLower();
                // When the same name occurs in several subfolders or with several extensions, the
                // last file enumerated wins. Only the key is lower-cased; the path is stored as
                // found, so it exists on a case-sensitive file system.
                index[name] = fileFilePath;
            }

            return index;
        }
    }
}
