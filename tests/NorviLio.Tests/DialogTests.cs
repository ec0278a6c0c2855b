using NorviLio.Properties;
using NorviLio.Service;
using Xunit;

namespace NorviLio.Tests
{
    // DialogDisplayService can't be loaded under Mono (its fields are typed as WPF windows), so its
    // queue rules are followed through the code only.
    public class DialogTests
    {
        // What the user is shown for an SDK error: the message, and the remedy its dialog offers
        // (DisplayError: restart the app, else the computer, else support; none of them is a toast).
        [Theory]
        [InlineData(1, "A required component is missing or invalid: 1", true, false, true)]
        [InlineData(3, "The virtual network adapter is not available. Restart the app.", true, false, false)]
        [InlineData(5, "The event queue is full (error 5). Please try again.", false, false, false)]
        [InlineData(13, "UDP registration failed (error 13).", false, false, true)]
        public void SdkErrorCodeChoosesItsTextAndRemedy(int code, string message, bool restartApp, bool rebootOS, bool contactSupport)
        {
            var info = ErrorInfoService.GetErrorInfo(code, Resources.KEY_SDK_WIN_DLL_OPEN_VPN_ERROR_UNKNOWN);

            Assert.Equal(message, info.ErrorStr);
            Assert.Equal(new[] { restartApp, rebootOS, contactSupport },
                new[] { info.IsNeedRebotApp, info.IsNeedRebootOS, info.IsNeedContactCustomer });
            Assert.Equal(code, info.ErrorCode);
        }

        [Fact]
        public void UnknownSdkErrorCodeFillsTheCallersTextAndOffersSupport()
        {
            var info = ErrorInfoService.GetErrorInfo(42, Resources.KEY_SDK_WIN_DLL_WARM_API_ERROR_UNKNOWN);

            Assert.Equal(string.Format(Resources.KEY_SDK_WIN_DLL_WARM_API_ERROR_UNKNOWN, 42), info.ErrorStr);
            Assert.Contains("42", info.ErrorStr);
            Assert.False(info.IsNeedRebotApp || info.IsNeedRebootOS);
            Assert.True(info.IsNeedContactCustomer);
            Assert.Equal(42, info.ErrorCode);
        }
    }
}
