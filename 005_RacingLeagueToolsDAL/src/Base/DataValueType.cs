/*
 * How a DataValue is read; a Stints column holds tyre stints, not values.
 */
namespace RacingLeagueTools.DAL.Entities.Base
{
    public enum DataValueType
    {
        Number,
        String,
        Text,
        Time,
        Rating,
        Group,
        Stints
    }
}
