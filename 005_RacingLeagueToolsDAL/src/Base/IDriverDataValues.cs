namespace RacingLeagueTools.DAL.Entities.Base
{
    /// <summary>
    /// The per-driver values that data columns are transposed from.
    /// </summary>
    public interface IDriverDataValues
    {
        IList<DataValue>? DataValues { get; set; }
        IEnumerable<TyresStint>? Stints { get; set; }
    }
}
