/*
 * Covers the model logic that needs no service or native library. It tests merging user and device
 * replies into a LetsAccount, the range of successful status codes, parsing user levels, and the
 * remaining-time display helper. It also tests the lookup of message types by description and the
 * round trip of DLLCacheData through JSON. Both merges write into the account passed in and return
 * that same instance, so a caller's reference stays valid. Fields a reply lacks keep their local
 * values.
 */
using System;
using System.Collections.Generic;
using NorviLio.Enums;
using NorviLio.Model;
using NorviLio.View.Converters;
using NorviLio.ViewModel;
using Utils;
using Xunit;

namespace NorviLio.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// Every field here differs from the replies below, so a kept value can be told apart from
        /// a merged one; device GID 7 marks the local device list.
        /// </summary>
        static LetsAccount LocalAccount() => new LetsAccount
        {
            GID = "old-gid", RID = "old-rid", Username = "old", Password = "secret", Level = "expired",
            Previous_level = "standard", Purchased = true, CurrentCountryLocal = "jp",
            List = new List<UserDeviceItem> { new UserDeviceItem { GID = 7, Alias = "laptop" } },
        };

        [Fact]
        public void UserReplyMergesItsProfileAndKeepsTheRest()
        {
            var devices = new List<UserDeviceItem> { new UserDeviceItem { GID = 9 } };
            var reply = new Body_of_user_API
            {
                GID = "gid", RID = "rid",
                Data = new Data { Username = "me@example.com", Password = "pw", level = "platinum", Edate = 1234, Devices = devices },
            };
            var local = LocalAccount();

            var merged = reply.MergeIntoLetsAccount(local);

            Assert.Same(local, merged);
            Assert.Equal(("gid", "rid", "me@example.com", "pw", "platinum", 1234L), (merged.GID, merged.RID, merged.Username, merged.Password, merged.Level, merged.Edate));
            // The reply's device list is taken over as the same list object, not copied item by
            // item.
            Assert.Same(devices, merged.List);
            // The user reply has no previous level, purchase flag or country, so these keep their
            // local values.
            Assert.Equal(("standard", true, "jp"), (merged.Previous_level, merged.Purchased, merged.CurrentCountryLocal));

            // Without Data only the ids change.
            var idsOnly = new Body_of_user_API { GID = "g2", RID = "r2" }.MergeIntoLetsAccount(LocalAccount());
            // With Data null, only GID and RID are taken from the reply; the profile fields stay
            // as they were.
            Assert.Equal(("g2", "r2", "old", "secret", "expired"), (idsOnly.GID, idsOnly.RID, idsOnly.Username, idsOnly.Password, idsOnly.Level));
            // With no local account the merge still returns an account, so callers need no null
            // check.
            Assert.NotNull(new Body_of_user_API().MergeIntoLetsAccount(null));
        }

        [Fact]
        public void DeviceReplyMergesTheDeviceFieldsAndKeepsPasswordAndDevices()
        {
            var reply = new Body_of_device_API
            {
                GID = "gid", RID = "rid", Username = "dev", Edate = 99, Level = "standard", Previous_level = "platinum",
                Purchased = false, Log_level = "DEBUG", CountryLocal = "us", RegisterTime = 86400,
                Data = new Data { Domain = new DeviceDomain { Help = "h" } },
            };
            var local = LocalAccount();

            // The device reply fills level, previous level, purchase flag, log level, country,
            // domain and register time, but not the password or device list.
            var merged = reply.MergeIntoLetsAccount(local);

            Assert.Same(local, merged);
            Assert.Equal(("gid", "rid", "dev", 99L, "standard", "platinum", false, "DEBUG", "us"),
                (merged.GID, merged.RID, merged.Username, merged.Edate, merged.Level, merged.Previous_level, merged.Purchased, merged.Log_level, merged.CurrentCountryLocal));
            Assert.Equal("h", merged.Domain.Help);
            // RegisterTime 86400 is read as seconds after the Unix epoch, so one day later at
            // midnight UTC; it is converted to UTC so the check holds whatever zone the stored
            // value is in.
            Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), merged.RegisterTime.ToUniversalTime());
            Assert.Equal("secret", merged.Password);
            // The local device list, with its single GID 7 device, is left as it was.
            Assert.Equal(7, Assert.Single(merged.List).GID);
        }

        [Theory]
        [InlineData(-1, false)]
        [InlineData(0, true)]
        [InlineData(9, true)]
        [InlineData(10, false)]
        public void IsSuccessIsStatusZeroToNine(int status, bool success)
        {
            // The cases cover both edges: -1 and 10 fail, while 0 and 9 succeed.
            Assert.Equal(success, new Body_of_user_API { Status = status }.IsSuccess());
        }

        [Fact]
        public void LevelFactoryMapsKnownLevelsAndGivesExpiredOtherwise()
        {
            Assert.Equal(UserLevelType.Platinum, UserLevelTypeFactory.Create("Platinum"));
            // Matching ignores case: "Platinum" and "STANDARD" both map to their levels.
            Assert.Equal(UserLevelType.Standard, UserLevelTypeFactory.Create("STANDARD"));
            Assert.Equal(UserLevelType.Expired, UserLevelTypeFactory.Create("expired"));
            Assert.Equal(UserLevelType.Expired, UserLevelTypeFactory.Create(null));
            Assert.Equal(UserLevelType.Expired, UserLevelTypeFactory.Create("gold"));
            // Null, unknown names and the enum's default all give Expired, so an unset level
            // counts as expired.
            Assert.Equal(UserLevelType.Expired, default(UserLevelType));
        }

        // EdateDisplayHelper is internal to the app; it is reached by reflection.
        static object Edate(string method, params object[] args) =>
            typeof(NorviLio.Helpers.APIMethod).Assembly.GetType("NorviLio.Helpers.EdateDisplayHelper").GetMethod(method).Invoke(null, args);

        /// <summary>
        /// Below 18000 s (5 hours) time is shown in minutes and above that in hours, both rounded
        /// up; from 432000 s (5 days) it is shown in days. For example, 18001 s is 5.0003 hours,
        /// shown as 6, and 17999 s is 299.98 minutes, shown as 300.
        /// </summary>
        [Theory]
        [InlineData(0, 0, "MINUTES")]
        [InlineData(1, 1, "MINUTES")]            // minutes round up
        [InlineData(17999, 300, "MINUTES")]      // just under 5 hours
        [InlineData(18000, 5, "HOURS")]
        [InlineData(18001, 6, "HOURS")]
        [InlineData(431999, 120, "HOURS")]       // just under 5 days
        [InlineData(432000, 5, "DAYS")]
        [InlineData(432001, 6, "DAYS")]
        public void RemainingTimeIsShownInTheUnitOfItsRange(long seconds, long shown, string unit)
        {
            Assert.Equal(shown, Edate("CalcEdataDisplayValue", seconds, UserLevelType.Standard));
            // The expected label is read from the resources under "KEY_TIME_UNIT_" plus the unit,
            // and NotNull makes sure that key exists before the labels are compared.
            string label = NorviLio.Properties.Resources.ResourceManager.GetString("KEY_TIME_UNIT_" + unit);
            Assert.NotNull(label);
            Assert.Equal(label, Edate("CalcEdataDisplayUnit", seconds));
            // For an expired level the value is 0 whatever the seconds.
            Assert.Equal(0L, Edate("CalcEdataDisplayValue", seconds, UserLevelType.Expired));
        }

        [Fact]
        public void RemainingTimeDigitsAreReadFromTheRight()
        {
            // The '+' in the name selects SepUnit, a type nested inside EdateDisplayHelper.
            var sep = typeof(NorviLio.Helpers.APIMethod).Assembly.GetType("NorviLio.Helpers.EdateDisplayHelper+SepUnit");
            // Digit parses the unit name into the nested enum at run time and always asks for a
            // Standard level.
            long Digit(string unit, long value) => (long)Edate("CalcSepDisplayValue", Enum.Parse(sep, unit), value, UserLevelType.Standard);

            // For 123 the digits are 3, 2 and 1 for ones, tens and hundreds, and 0 for thousands,
            // since 123 has no thousands digit.
            Assert.Equal(new long[] { 3, 2, 1, 0 }, new[] { Digit("Ones", 123), Digit("Ten", 123), Digit("Handreds", 123), Digit("Thousands", 123) });
            // The hundred-thousands digit of 987654 is 9.
            Assert.Equal(9, Digit("HandredThousands", 987654));
            // For -12 the hundreds digit comes out as 0 rather than a negative number.
            Assert.Equal(0, Digit("Handreds", -12));                 // a remainder gone negative
            // An expired level gives 0 for any digit.
            Assert.Equal(0L, Edate("CalcSepDisplayValue", Enum.Parse(sep, "Ones"), 123L, UserLevelType.Expired));
        }

        [Fact]
        public void MessageTypeIsReadFromItsDescription()
        {
            Assert.Equal(MessageType.Discounts, MessageType.None.FromDescriptionString("discounts"));
            Assert.Equal(MessageType.Normal, MessageTypeExtensions.FromDescriptionString(MessageType.None, "normal"));
            // An unknown description, or null, returns the value the method was called on, here
            // None.
            Assert.Equal(MessageType.None, MessageType.None.FromDescriptionString("no-such-type"));
            Assert.Equal(MessageType.None, MessageType.None.FromDescriptionString(null));
        }

        [Fact]
        public void CacheDataIsSetAndReadBackThroughItsJson()
        {
            // Clearing the shared instance makes Instance build a new default object, whose
            // defaults are node "00" and OutsideTheMainland.
            DLLCacheData.SetInstance(null);
            var data = DLLCacheData.Instance;
            Assert.Equal(("00", RoutingTypes.OutsideTheMainland), (data.VPNSelectNode, data.DNSRoutingType));

            var account = new LetsAccount { GID = "g", RID = "r", Username = "u", Password = "p", Level = "platinum", Edate = 5 };
            data.CurrentLetsAccount = account;
            // This change is made after the account is assigned, yet the round trip below still
            // expects "u".
            account.Username = "changed later";
            data.DNSRoutingType = RoutingTypes.Auto;
            data.VPNSelectNode = "jp";
            data.IsVPNConnected = true;
            data.PushClientChannelId = "channel";
            Assert.True(data.SetAppVersionInstalled("1.2.3", true));
            // Recording the same version with the same flag again returns false; the first call
            // returned true.
            Assert.False(data.SetAppVersionInstalled("1.2.3", true));
            data.HardWareInfo = new HardWareInfo { CPUID = "cpu", NetCardMACAddresses = new List<string> { "aa", "bb" } };
            data.IsUpdateHardwareInfo = true;

            // The data is written to JSON and read back as a new object.
            var back = JsonUtils.FromJSON<DLLCacheData>(JsonUtils.ToJSON(data));

            Assert.Equal(("g", "r", "u", "p", "platinum", 5L),
                (back.CurrentLetsAccount.GID, back.CurrentLetsAccount.RID, back.CurrentLetsAccount.Username, back.CurrentLetsAccount.Password, back.CurrentLetsAccount.Level, back.CurrentLetsAccount.Edate));
            Assert.Equal((RoutingTypes.Auto, "jp", true, "channel"), (back.DNSRoutingType, back.VPNSelectNode, back.IsVPNConnected, back.PushClientChannelId));
            Assert.True(back.GetAppVersionInstalled("1.2.3"));
            Assert.False(back.GetAppVersionInstalled("9.9.9"));
            // The read-back HardWareInfo is a different instance, so this equality check depends
            // on HardWareInfo's own Equals.
            Assert.Equal(data.HardWareInfo, back.HardWareInfo);
            // IsUpdateHardwareInfo was set to true but comes back false, so it is not carried
            // through the JSON.
            Assert.False(back.IsUpdateHardwareInfo);
        }
    }
}
