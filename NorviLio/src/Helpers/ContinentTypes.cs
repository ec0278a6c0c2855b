using System.ComponentModel;

namespace NorviLio.Helpers
{
    /// <summary>
    /// The groups of the node picker, in the order they are shown: Auto first, Unknown last. The
    /// description is the group's id (ContinentData.ContinentId).
    /// </summary>
    public enum ContinentTypes
    {
        [Description("auto")]
        Auto = 0,

        [Description("asia")]
        Asia,

        [Description("europe")]
        Europe,

        [Description("africa")]
        Africa,

        [Description("oceania")]
        Oceania,

        [Description("north_america")]
        NorthAmerica,

        [Description("south_america")]
        SouthAmerica,

        [Description("antarctica")]
        Antarctica,

        [Description("unknown")]
        Unknown,
    }
}
