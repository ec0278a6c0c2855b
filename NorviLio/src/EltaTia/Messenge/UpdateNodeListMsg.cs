/*
 * A message type with no fields, so an instance carries nothing beyond its type.
 */
namespace EltaTia.Messenge
{
    public class UpdateNodeListMsg
    {

        public UpdateNodeListMsg()
        {
        }
    }
}
