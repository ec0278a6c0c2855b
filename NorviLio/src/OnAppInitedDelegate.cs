namespace NorviLio
{
    /// <summary>
    /// Called once the start-up chain has finished (App.OnAppInitedDelegate).
    /// </summary>
    public delegate void OnAppInitedDelegate();
}
