using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using NorviLio.Exceptions;
using NorviLio.Helpers;
using NorviLio.Model;
using NorviLio.Service;
using Utils;
using Xunit;

namespace NorviLio.Tests
{
    /// <summary>
    /// The start-up jobs beneath App, which Mono can't load (an Application): the environment checks'
    /// "don't show again" flags, and the first-start registration as
    /// App.RegisterDevice runs it, through APIHelper and the libwin stand-in whose reply is set here.
    /// InstallTypeService holds a MainViewModel, so Mono can't load it either.
    /// </summary>
    public class StartupTests
    {
        private readonly APIHelper api = new APIHelper();

        [Fact]
        public void ADismissedWarningStaysDismissedUntilItsStampIsRemoved()
        {
            AppEnvCheck.SetCheckLocalNetworkConnectionNow();
            Assert.True(AppEnvCheck.NeedToCheckLocalNetworkConnetionNow());

            AppEnvCheck.SetNotCheckLocalNetworkConnectionForNext14Days();
            Assert.False(AppEnvCheck.NeedToCheckLocalNetworkConnetionNow());
            // The stamp is the hour of the dismissal, in ASCII digits whatever the locale.
            Assert.Matches("^[0-9]{10}$", RegistryConfigHelper.GetValue("localNetworkConnectionNextCheckTime").ToString());

            // Removed from the path the stamp was written under, so the warning comes back.
            AppEnvCheck.SetCheckLocalNetworkConnectionNow();
            Assert.True(AppEnvCheck.NeedToCheckLocalNetworkConnetionNow());
            Assert.True(AppEnvCheck.NeedToCheckNow("localNetworkConnectionNextCheckTime"));
        }

        [Fact]
        public async Task AFirstStartRegistersTheDeviceAndKeepsItsAccountInTheCache()
        {
            StubApi.StubAPI_SetReply(StubApi.Go($"POST /{AppEnvHelper.GetAppEnv().ApiVersion}/device"), 200,
                StubApi.Go("{\"status\":1,\"gid\":\"g-start\",\"rid\":\"r-start\",\"level\":\"standard\",\"country\":\"SG\","
                + "\"dialog\":{\"name\":\"free-trial\",\"mainshow\":true}}"));

            var ret = await api.RegisterDeviceWithAlias("PC-1", "Maker", "Model", InstallType.NewInstall);

            Assert.Equal(ApiAgentError.OK, ret.ApiAgentError);
            Assert.True(ret.data.IsSuccess());
            // With mainshow, App queues the free-trial dialog once init ends.
            Assert.True(ret.data.DialogData.mainshow);

            // App.RegisterDevice: the reply merged into the current account, then the cache saved.
            var current = new LetsAccount { Password = "kept" };
            var cache = new DLLCacheData { CurrentLetsAccount = ret.data.MergeIntoLetsAccount(current) };
            api.SaveCacheData(cache);

            var account = api.GetDllCacheData().CurrentLetsAccount;
            Assert.Equal(new[] { "g-start", "r-start", "standard", "SG", "kept" },
                new[] { account.GID, account.RID, account.Level, account.CurrentCountryLocal, account.Password });
        }
    }
}
