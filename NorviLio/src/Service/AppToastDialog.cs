namespace NorviLio.Service
{
    /// <summary>
    /// A toast shown in the main window for lifeTime seconds.
    /// </summary>
    public class AppToastDialog
    {
        public string message { get; set; }
        public int lifeTime { get; set; }
        public bool isClearLastToast { get; set; }
    }
}
