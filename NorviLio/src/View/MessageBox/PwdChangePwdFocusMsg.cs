namespace NorviLio.View.MessageBox
{
    /// <summary>
    /// PwdChangePwdFocusMsg 的摘要说明
    /// </summary>
    public class PwdChangePwdFocusMsg
    {
        /// <summary>
        /// A flag that only carries whether something is displayed; this class holds no other
        /// state.
        /// </summary>
        public bool IsDisplay { get; set; }
    }
}
