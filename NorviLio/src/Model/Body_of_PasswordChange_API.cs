/*
 * Body model for the password-change call; declares no members beyond Body_of_API_Base.
 */
namespace NorviLio.Model
{
    public class Body_of_PasswordChange_API : Body_of_API_Base
    {

    }
}
