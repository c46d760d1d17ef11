/*
 * The asset kinds IPathManager.GetRendererAssetPath takes: Image, the default, or Font.
 */
namespace RacingLeagueTools.SharedLibrary.Models;

public enum AssetType
{
    Image,
    Font
}
