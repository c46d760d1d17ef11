namespace RacingLeagueTools.DAL.Entities.Base
{
    /// <summary>
    /// One cell of a data column: the text shown, whether it is highlighted, how it is read and,
    /// for a rating, its level from 0 to 1.
    /// </summary>
    public class DataValue
    {
        public string Value { get; set; }
        public bool IsSelect { get; set; }
        public DataValueType LogicalType { get; set; }
        public float Level { get; set; }
    }
}
