/*
 * Declares an empty resource manager class that implements IResourceManager.
 */
using RacingLeagueTools.Interfaces;

namespace RacingLeagueTools.SharedLibrary;

public class ResourceManager : IResourceManager
{
}
