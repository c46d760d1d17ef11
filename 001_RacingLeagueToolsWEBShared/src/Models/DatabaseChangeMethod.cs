namespace RacingLeagueTools.WEB.Shared.Models
{
    /// <summary>
    /// Changes Methods of records in DB
    /// </summary>
    public enum DatabaseChangeMethod
    {
        /// <summary>
        /// Explicit values keep the integers stable if members are reordered.
        /// </summary>
        Add = 0,
        Edit = 1,
        Delete = 2
    }
}
