/*
 * An internal class with no state; its only member is an empty constructor.
 */
namespace NorviLio.Model
{
    class UpdateLineLayoutMessenger
    {
        public UpdateLineLayoutMessenger()
        {

        }
    }
}
