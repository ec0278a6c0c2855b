using System.ComponentModel;

namespace NorviLio.ViewModel
{
    /// <summary>
    /// The network route the VPN takes; the description is its text form.
    /// </summary>
    public enum RoutingTypes
    {
        [Description("auto")]
        Auto = 0,

        [Description("outside_the_mainland")]
        OutsideTheMainland = 1,
    }
}
