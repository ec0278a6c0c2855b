/*
 * A message object holding one settable flag, IsDisplay.
 */
namespace NorviLio.View.Controls;

public class RegisterPwdFocusMsg
{
    public bool IsDisplay { get; set; }
}
