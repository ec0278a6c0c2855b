namespace NorviLio.View.Controls;

/// <summary>
/// Message that carries whether the login form's password is shown.
/// </summary>
public class LoginPwdFocusMsg
{
    public bool IsDisplay { get; set; }
}
