namespace RacingLeagueTools.DAL.Entities.Base
{
    /// <summary>
    /// One data column of a graphic: a value, or a list of tyre stints, per driver.
    /// </summary>
    public class ColumnDataValues
    {
        public string Header { get; set; }
        public DataValueType Type { get; set; }
        public int GroupId { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsShowStintsAsPercentage { get; set; }
        public IList<DataValue> DataValues { get; set; }
        public IList<IEnumerable<TyresStint>> TyresStints { get; set; }

        /// <summary>
        /// The column at position i takes each driver's value i, in driver order.
        /// </summary>
        public static IList<ColumnDataValues> TransposeColumns(IList<IDriverDataValues> drivers, IList<ColumnDataValues> columns)
        {
            return columns.Select((column, index) => TransponseColumn(drivers, column, index)).ToList();
        }

        /// <summary>
        /// Fills the column from the drivers: their value at the index, or their stints for a
        /// stints column.
        /// </summary>
        public static ColumnDataValues TransponseColumn(IList<IDriverDataValues> drivers, ColumnDataValues column, int index)
        {
            if (column.Type == DataValueType.Stints)
            {
                column.TyresStints = drivers.Select(d => d.Stints).ToList();
                return column;
            }

            column.DataValues = drivers
                .Select(d => d.DataValues != null && index < d.DataValues.Count ? d.DataValues[index] : new DataValue())
                .ToList();
            return column;
        }
    }
}
