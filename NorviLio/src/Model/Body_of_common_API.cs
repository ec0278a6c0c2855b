/*
 * Adds no members, so it carries only the fields that Body_of_API_Base defines.
 */
namespace NorviLio.Model
{
    public class Body_of_common_API : Body_of_API_Base
    {

    }
}
