namespace NorviLio.ViewModel
{
    /// <summary>
    /// The kinds of dialog the server can describe (Dialog.standard, toast or image).
    /// </summary>
    public enum ApiDialogType
    {
        standard,
        toast,
        image,
    }
}
