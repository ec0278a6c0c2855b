using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using NorviLio.Enums;
using NorviLio.Exceptions;
using NorviLio.Helpers;
using NorviLio.Model;
using NorviLio.Service;
using NorviLio.View.Controls;
using NorviLio.ViewModel;
using Xunit;

namespace NorviLio.Tests
{
    /// <summary>
    /// The account jobs of MainViewModel.Account.cs, step by step as they run there (MainViewModel itself needs
    /// WPF): each call through APIHelper to the libwin stand-in, whose replies are set here, down to the
    /// account and cache it leaves.
    /// </summary>
    public class AccountTests
    {
        private readonly APIHelper api = new APIHelper();

        private static void Reply(string method, string path, string body, int code = 200) =>
            StubApi.Reply(method, path, code, body);

        /// <summary>What ApplyAccountReply does after a successful reply: the merged account saved, then read back.</summary>
        private LetsAccount Save(LetsAccount account)
        {
            var cache = new DLLCacheData { CurrentLetsAccount = account };
            api.SaveCacheData(cache);
            return api.GetDllCacheData().CurrentLetsAccount;
        }

        // No device items: UserDeviceItem carries WPF brushes and styles, which Mono can't load.
        private static LetsAccount Guest() => new LetsAccount { GID = "7", RID = "r7", Password = "old" };

        [Fact]
        public async Task LogInTakesTheDeviceReplyAndKeepsThePasswordWhileABindRequestIsNoSuccess()
        {
            Reply("POST", "/user/device", "{\"status\":0,\"gid\":\"7\",\"rid\":\"r9\",\"username\":\"alice123\",\"level\":\"Platinum\",\"purchased\":true}");
            var response = await api.Login("alice123", "secret12", false);

            Assert.True(response.data.IsSuccess());
            var account = Save(response.data.MergeIntoLetsAccount(Guest()));
            Assert.Equal(new[] { "alice123", "r9" }, new[] { account.Username, account.RID });
            Assert.Equal(UserLevelType.Platinum, UserLevelTypeFactory.Create(account.Level));
            Assert.Equal("old", account.Password);

            // 106: the service asks to bind this device; its dialog's retry logs in again with needBind.
            Reply("POST", "/user/device", "{\"status\":106,\"data\":{\"dialog\":{\"name\":\"bind\",\"standard\":{\"buttons\":[{\"url\":\"norvilio2://api?retry\"}]}}}}");
            var bind = await api.Login("alice123", "secret12", true);
            Assert.False(bind.data.IsSuccess());
            Assert.Equal(106, bind.data.Data.dialog.ApiStatus);
            Assert.Equal(APIMethod.POST, bind.data.Data.dialog.ApiMethod);

            // A refusal with no dialog: ApplyAccountReply shows the reply's error text to the user.
            Reply("POST", "/user/device", "{\"status\":20,\"error\":\"wrong password\"}");
            var refused = await api.Login("alice123", "wrong123", false);
            Assert.False(refused.data.IsSuccess());
            Assert.Equal("wrong password", refused.data.Error);
        }

        [Fact]
        public void AnEmptyFieldsPlaceholderIsRefusedByTheFormsInputRule()
        {
            // Loaded, not created: the forms' constructors paint brushes, which Mono can't. An empty field
            // holds its placeholder, which the log-in, register and delete forms must not send.
            var login = (UserInfoLoginViewModel)FormatterServices.GetUninitializedObject(typeof(UserInfoLoginViewModel));
            typeof(UserInfoViewModel).GetField("_username", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(login, login.defaultName);
            typeof(UserInfoViewModel).GetField("_password", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(login, login.defaultPassword);
            Assert.False(login.IsShowUsernameValid);
            Assert.False(login.IsShowPasswordValid);

            var delete = (DeleteAccountViewModel)FormatterServices.GetUninitializedObject(typeof(DeleteAccountViewModel));
            typeof(DeleteAccountViewModel).GetField("_password", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(delete, delete.defaultPassword);
            Assert.False(delete.IsShowPasswordValid);
        }

        [Fact]
        public async Task RegisterGivesTheAccountItsNameAndPassword()
        {
            Reply("POST", "/user", "{\"status\":0,\"gid\":\"7\",\"rid\":\"r7\",\"data\":{\"username\":\"bob12345\",\"password\":\"pass1234\",\"level\":\"standard\"}}");
            var response = await api.Register("bob12345", "pass1234");

            var account = Save(response.data.MergeIntoLetsAccount(Guest()));
            Assert.Equal(new[] { "bob12345", "pass1234", "standard" }, new[] { account.Username, account.Password, account.Level });
        }

        [Fact]
        public async Task LoggingOutOrDeletingTheAccountLeavesTheDevicesOwnAccount()
        {
            Reply("DELETE", "/user/devices", "{\"status\":0}");
            Reply("DELETE", "/user", "{\"status\":0}");
            Reply("GET", "/device", "{\"status\":0,\"gid\":\"7\",\"rid\":\"r7\",\"level\":\"expired\",\"whitelist\":[\"referrer-id\"]}");

            Assert.True((await api.RemoveDevice("7")).data.IsSuccess());
            Assert.True((await api.DeleteAccount("alice123", "secret12")).data.IsSuccess());
            // Both are followed by GetDeviceInfo: the device's data, no user any more.
            var device = await api.GetRegisterDeviceInfo(true);
            var account = Save(device.data.MergeIntoLetsAccount(new LetsAccount { Username = "alice123", Level = "platinum" }));
            Assert.Null(account.Username);
            Assert.Equal(UserLevelType.Expired, UserLevelTypeFactory.Create(account.Level));
        }

        [Fact]
        public async Task AReferrerCodeThenTheDeviceInfoEndTheReferrerEntry()
        {
            Reply("POST", "/device/inviter", "{\"status\":0,\"gid\":\"7\",\"rid\":\"r7\",\"level\":\"standard\"}");
            var claim = await api.ConnectInviterToDevice("123456");
            Assert.True(claim.data.IsSuccess());

            // The entry (ShowHaveInviter) shows while the service whitelists "referrer-id".
            Reply("GET", "/device", "{\"status\":0,\"gid\":\"7\",\"rid\":\"r7\",\"level\":\"standard\",\"whitelist\":[\"sni\"]}");
            Assert.DoesNotContain("referrer-id", (await api.GetRegisterDeviceInfo(true)).data.Whitelist);
        }

        [Fact]
        public async Task TheFreezeRedirectIsCachedForTenMinutes()
        {
            Reply("GET", "/services/redirection", "{\"status\":0,\"gid\":\"7\",\"data\":{\"rid\":\"r7\",\"redirect_url\":\"https://example.com/unfreeze\"}}");
            var response = await api.GetRequestOfFreezeRedirectionInfo();

            // MemberShipFreezeViewModel.EnsureRedirectUrlAsync keeps the reply as its cache row (its upsert: DatabaseTests).
            var cache = new FreezeRedirectCache
            {
                GID = response.data.FreezeGID, RID = response.data.FreezeRID, RedirectUrl = response.data.RedirectUrl, CachedAtUtc = DateTime.UtcNow,
            };
            Assert.Equal(new[] { "7", "r7", "https://example.com/unfreeze" }, new[] { cache.GID, cache.RID, cache.RedirectUrl });
            var isCacheValid = typeof(MemberShipFreezeViewModel).GetMethod("IsCacheValid", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.True((bool)isCacheValid.Invoke(null, new object[] { cache }));
            cache.CachedAtUtc = DateTime.UtcNow.AddMinutes(-10);
            Assert.False((bool)isCacheValid.Invoke(null, new object[] { cache }));
        }

        [Fact]
        public async Task ALogUploadShowsTheServicesDialogOrHandsOnItsError()
        {
            Reply("POST", "/app/log", "{\"status\":0,\"data\":{\"dialog\":{\"name\":\"log\",\"toast\":{\"text\":\"sent\"}}}}");
            var sent = await api.ExecUploadLogAsync(null);
            Assert.Equal("sent", sent.data?.Data?.dialog?.toast.text);

            // Unanswered: no data, so UploadLogAsyncAction hands the Network error to the handler.
            Reply("POST", "/app/log/auto", "", 0);
            var lost = await api.ExecUploadLogAsync(AutoLogTypes.VPNConnectErrLog);
            Assert.Null(lost.data?.Data?.dialog);
            Assert.Equal(ApiAgentError.Network, lost.GetApiAgentException().ApiAgentError);
        }

        [Fact]
        public void TheFreeTrialCountersGrowWithinTheDayAndStartAgainOnTheNext()
        {
            var service = new FreeTrialService();
            var morning = new DateTime(2024, 5, 1, 9, 0, 0);

            Assert.Equal(100, service.GetTodayReceiveCount(morning, morning.AddMinutes(29), 100));
            int later = service.GetTodayReceiveCount(morning, morning.AddMinutes(40), 100);
            Assert.InRange(later, 100 + 40, 100 + 40 * 10);
            int nextDay = service.GetTodayReceiveCount(morning, morning.AddDays(1).AddHours(-6), 100);
            Assert.InRange(nextDay, 4 * 1000, 4 * 2000);

            Assert.InRange(service.GetInitialReceiveHours(120), 60, 120);
            Assert.InRange(service.GetAccumulativeReceiveHours(60, 10), 10 + 30, 10 + 60);
        }
    }
}
