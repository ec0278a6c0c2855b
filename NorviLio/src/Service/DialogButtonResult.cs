using NorviLio.Model;

namespace NorviLio.Service
{
    /// <summary>
    /// The button chosen in an ApiStyle dialog and the state of its "don't show again" box: the
    /// same result an API dialog keeps in Dialog.StandardButtonResult.
    /// </summary>
    public class DialogButtonResult : StandardButtonResult
    {
    }
}
