using NorviLio.Properties;
using NorviLio.Service;
using Xunit;

namespace NorviLio.Tests
{
    // DialogDisplayService can't be loaded under Mono (its fields are typed as WPF windows), so its
    // queue rules are followed through the code only.
    public class DialogTests
    {
        [Theory]
        [InlineData(1, true, false, true)]
        [InlineData(2, true, true, false)]
        [InlineData(3, true, false, false)]
        [InlineData(4, false, false, false)]
        [InlineData(5, false, false, false)]
        [InlineData(6, false, false, true)]
        [InlineData(7, false, false, false)]
        [InlineData(8, false, false, false)]
        [InlineData(9, false, false, false)]
        [InlineData(10, false, false, false)]
        [InlineData(11, false, false, false)]
        [InlineData(12, false, false, true)]
        [InlineData(13, false, false, true)]
        [InlineData(14, false, false, true)]
        [InlineData(15, false, false, true)]
        [InlineData(16, false, false, true)]
        [InlineData(17, false, false, true)]
        [InlineData(18, false, false, true)]
        [InlineData(19, false, false, true)]
        [InlineData(20, false, false, true)]
        public void SdkErrorCodeChoosesItsTextAndRemedy(int code, bool restartApp, bool rebootOS, bool contactSupport)
        {
            var info = ErrorInfoService.GetErrorInfo(code, Resources.KEY_SDK_WIN_DLL_OPEN_VPN_ERROR_UNKNOWN);

            Assert.False(string.IsNullOrEmpty(info.ErrorStr));
            Assert.DoesNotContain("{0}", info.ErrorStr);
            Assert.Equal(string.Format(Resources.ResourceManager.GetString("KEY_SDK_ERROR_" + code, Resources.Culture), code), info.ErrorStr);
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
