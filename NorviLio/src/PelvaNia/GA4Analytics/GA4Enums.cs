namespace PelvaNia.GA4Analytics
{
    /// <summary>
    /// App lifecycle events for GA4_HandlerEvent; the member name is what the library receives.
    /// </summary>
    public enum GA4HandleEvent
    {
        DEVICE_SLEEP,
        DEVICE_WAKE,
        NET_CHANGE,
        ENTER_MAIN_PAGE,
        LEAVE_MAIN_PAGE,
    }

    /// <summary>
    /// The debug menu's analytics crash tests; the number goes to GA4_CrashIt.
    /// </summary>
    public enum GA4CrashTestType
    {
        TestCashType_Native,
        TestCashType_KotlinException,
        TestCashType_ObjectCStyle,
        TestCashType_KotlinNPE,
        TestCashType_Undefined,
    }
}
