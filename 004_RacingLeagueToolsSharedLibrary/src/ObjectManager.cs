/*
 * Holds one shared instance each of the path, resource, mod, time and update services, all created
 * once by the static constructor, plus the current user's id and name, which keep their default
 * values until InitUser sets them.
 */
using System.Threading.Tasks;
using RacingLeagueTools.Interfaces;
using RacingLeagueTools.SharedLibrary.Interfaces;
using RacingLeagueTools.SharedLibrary.Managers;
using RacingLeagueTools.SharedLibrary.Services;
namespace RacingLeagueTools.SharedLibrary;

public static class ObjectManager {

    static ObjectManager() {
        PathManager = new PathManager();
        ResourceManager = new ResourceManager();
        ModManager = new ModManager();
        TimeService = new TimeService();
        UpdateManager = new UpdateManager();
    }

    /// <summary>
    /// Completes at once and does no work.
    /// </summary>
    public async static Task Init() {

        await Task.CompletedTask;
    }

    public static int UserId { get; private set; }

    public static string UserName { get; private set; }

    /// <summary>
    /// Overwrites both values without checks, so a later call replaces an earlier one.
    /// </summary>
    public static void InitUser(int userId, string userName) {
        UserId = userId;
        UserName = userName;
    }

    public static IPathManager PathManager { get; }

    public static IResourceManager ResourceManager { get; }

    public static IModManager ModManager { get; }

    public static ITimeService TimeService { get; }

    public static IUpdateManager UpdateManager { get; }
}
