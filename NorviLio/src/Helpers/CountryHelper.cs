/*
 * Builds the continent-grouped country lists for the node picker, and keeps three encrypted
 * registry values: the local country code, a pending device country and that send's time. Country
 * codes go through FormatCountryCode, or the platform GeographicRegion, before they are stored or
 * returned, so readers get upper-case two-letter codes or an empty string. The pending device
 * country is written, resolved and cleared by SetPendingDeviceCountry, GetPendingDeviceCountry and
 * ClearPendingDeviceCountry, with writes and compare-then-delete sharing one lock. Most members
 * catch exceptions, log them at DEBUG and return false or an empty string instead of throwing.
 */
using NorviLio.Enums;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using NorviLio.Logging;
using Utils;
using Windows.Globalization;

namespace NorviLio.Helpers
{
    public class CountryHelper
    {
        /// <summary>
        /// Covers the write in SetPendingDeviceCountry and the read-compare-delete in
        /// ClearPendingDeviceCountry, so a delete can never land between another thread's check and
        /// its write; GetPendingDeviceCountry alone reads without it.
        /// </summary>
        private static readonly object PendingCountryLocker = new object();

        /// <summary>
        /// Codes here are upper case, but GetContinentData looks them up in lower case, so only
        /// lower-case input codes match a continent. Antarctica has no codes and so never yields a
        /// group.
        /// </summary>
        private static readonly Dictionary<ContinentTypes, List<string>> ContinentDictionary = new Dictionary<ContinentTypes, List<string>>()
        {
            // Asia
            {
                ContinentTypes.Asia, new List<string>()
                {
                    "AE", "AF", "AZ", "BD",	"BH", "CN", "HK", "ID", "IL", "IN",
                    "IR", "JP", "KH", "KP", "KR", "LA", "MM", "MO", "MV", "MY",
                    "PH", "PK", "SA", "SG", "SY", "TH", "TJ", "TM", "TW", "UZ",
                    "VN"
                }
            },
            // Europe
            {
                ContinentTypes.Europe, new List<string>()
                {
                    "AT", "BE",	"BY", "CH", "CZ", "DE", "DK", "ES", "FI", "FL",
                    "FR", "GR", "HU", "IE", "IT", "LT", "LU", "MT", "NL", "NO",
                    "PL", "PT", "RS", "RU", "SE", "SK", "TR", "UA", "UK"
                }
            },
            // Africa
            {
                ContinentTypes.Africa, new List<string>()
                {
                    "ER", "ET",	"KE", "LY", "MU", "NG", "RW", "SD", "TN", "UG",
                    "ZA",
                }
            },
            // Oceania
            {
                ContinentTypes.Oceania, new List<string>()
                {
                    "AU", "NZ"
                }
            },
            // North America
            {
                ContinentTypes.NorthAmerica, new List<string>()
                {
                    "CA", "CR", "CU", "MX", "NI", "PA", "US"
                }
            },
            // South America
            {
                ContinentTypes.SouthAmerica, new List<string>()
                {
                    "AR", "BR", "CL", "EC", "PE", "UY", "VE"
                }
            },
            // Antarctica
            {
                ContinentTypes.Antarctica, new List<string>()
                {
                }
            },
        };

        /// <summary>
        /// Requires non-null countryCodeList and selectCountryCode. Example: input ["us","jp","xx"]
        /// with selection "jp" gives NorthAmerica [US], Asia [JP, selected] and Unknown [xx], and
        /// an Auto group with "00". Input "US" in upper case would not match and lands in Unknown
        /// as "us". Each CountryNode created also registers itself with
        /// MainViewModel.Instance.AffectedCountryNodes, so every call adds nodes there.
        /// </summary>
        public static List<ContinentData> GetContinentData(List<string> countryCodeList, ref string selectCountryCode, OnCountryNodeChangeDelegate onCountryNodeChangeDelegate, UserLevelType levelType)
        {
            List<ContinentData> continentDatas = new List<ContinentData>();
            // The set drops duplicate input codes and is consumed below, so whatever is left after
            // the continent pass is exactly the unmatched codes.
            HashSet<string> countryCodeHashSet = new HashSet<string>(countryCodeList);
            foreach (var continentType in ContinentDictionary.Keys)
            {
                List<CountryNode> countryNodes = new List<CountryNode>();
                List<string> countryCodes;
                if (ContinentDictionary.TryGetValue(continentType, out countryCodes) && countryCodes != null)
                {
                    foreach (string cCode in countryCodes)
                    {
                        // Remove both tests and consumes the code, so a code can join only one
                        // group.
                        if (countryCodeHashSet.Remove(cCode.ToLower()))
                        {
                            // Matched nodes keep the table's upper-case spelling; selection
                            // compares both codes in lower case.
                            countryNodes.Add(new CountryNode(cCode, cCode.ToLower() == selectCountryCode.ToLower(), onCountryNodeChangeDelegate, levelType));
                        }
                    }
                }

                // Continents with no matching input code are left out.
                if (countryNodes.Count > 0)
                {
                    continentDatas.Add(new ContinentData(continentType, countryNodes));
                }
            }

            if (countryCodeHashSet.Count > 0)
            {
                List<CountryNode> countryNodes = new List<CountryNode>();
                foreach (string cCode in countryCodeHashSet)
                {
                    // Leftover codes are lower-cased before they become nodes, unlike the
                    // continent nodes above.
                    countryNodes.Add(new CountryNode(cCode.ToLower(), cCode.ToLower() == selectCountryCode.ToLower(), onCountryNodeChangeDelegate, levelType));
                }

                continentDatas.Add(new ContinentData(ContinentTypes.Unknown, countryNodes));
            }

            // When no node matched the selection, the ref parameter is reset to "00", so both the
            // caller and the Auto node below see Auto as selected.
            if (!CheckCountryIsSelected(continentDatas))
            {
                selectCountryCode = "00";
            }


            string CONTINENT_ID_FOR_COUNTRY_AUTO = "00";
            // 插入自动
            continentDatas.Insert(0, new ContinentData(ContinentTypes.Auto, new List<CountryNode>()
            {
                new CountryNode(CONTINENT_ID_FOR_COUNTRY_AUTO, CONTINENT_ID_FOR_COUNTRY_AUTO.ToLower() == selectCountryCode.ToLower(), onCountryNodeChangeDelegate, levelType)
            }));

            // Group order follows the numeric ContinentTypes values, not the order in which groups
            // were added.
            continentDatas.Sort((x, y) =>
            {
                return x.ContinentType.CompareTo(y.ContinentType);
            });

            return continentDatas;
        }

        /// <summary>
        /// 检查是否有国家被选择
        /// </summary>
        /// <param name="continentDatas">大区及国家数据</param>
        /// <returns>是否存在被选择的国家</returns>
        private static bool CheckCountryIsSelected(List<ContinentData> continentDatas)
        {
            foreach (ContinentData continentData in continentDatas)
            {
                foreach (CountryNode countryNode in continentData.CountryDataList)
                {
                    if (countryNode.IsSelect)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Upper-cases the input, keeps it only if GeographicRegion supports it, and stores the
        /// region's two-letter form. Unsupported text returns false without touching the registry;
        /// null input throws inside the try and also returns false.
        /// </summary>
        public static bool SetLocalCountryCode(string cCode)
        {
            try
            {
                cCode = cCode.ToUpper();

                if (GeographicRegion.IsSupported(cCode))
                {
                    GeographicRegion geographicRegion = new GeographicRegion(cCode);
                    cCode = geographicRegion.CodeTwoLetter;

                    string encryptedVal = EncryptionHelper.EncryptSimple(cCode);
                    RegistryConfigHelper.SetValue("LocalCountryCode", encryptedVal, RegistryValueKind.String);

                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevel.DEBUG, LogAppService.serviceException($@"Fail to save country code"), e);

                return false;
            }
        }

        /// <summary>
        /// Deletes the stored code; GetLocalCountryCode then falls back to the system region,
        /// GetLocalCountryCode2 to an empty string.
        /// </summary>
        public static bool ClearLocalCountryCode()
        {
            try
            {
                RegistryConfigHelper.DeleteValue("LocalCountryCode");

                return true;
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevel.DEBUG, LogAppService.serviceException($@"Fail to clear country code"), e);

                return false;
            }
        }

        /// <summary>
        /// 把来自CurrentRegion的Country Code保存到注册表（加密字符串）
        /// </summary>
        /// <param name="cCode"></param>
        /// <returns></returns>
        public static bool SetLoaclCountryCode2(string cCode)
        {
            try
            {
                cCode = FormatCountryCode(cCode);
                if (string.IsNullOrEmpty(cCode))
                {
                    return false;
                }

                string encryptedVal = EncryptionHelper.EncryptSimple(cCode);
                RegistryConfigHelper.SetValue("LocalCountryCode", encryptedVal, RegistryValueKind.String);

                return true;
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevel.DEBUG, LogAppService.serviceException($@"Fail to save country code"), e);

                return false;
            }
        }

        /// <summary>
        /// Trims, upper-cases invariantly and requires exactly two letters that RegionInfo accepts.
        /// Example: " us " gives "US"; "USA" fails the length check and gives an empty string
        /// without logging; a two-letter code RegionInfo rejects is logged at ERROR and also gives
        /// an empty string.
        /// </summary>
        public static string FormatCountryCode(string cCode)
        {
            if (string.IsNullOrWhiteSpace(cCode))
            {
                return string.Empty;
            }

            cCode = cCode.Trim().ToUpperInvariant();
            if (cCode.Length != 2)
            {
                return string.Empty;
            }

            try
            {
                return new RegionInfo(cCode).TwoLetterISORegionName.ToUpperInvariant();
            }
            catch (Exception)
            {
                LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException($@"Country code not follow the ISO-3166-2 alpah-2 : " + cCode));
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the stored code when GeographicRegion supports it; otherwise, including when
        /// nothing is stored, a parameterless GeographicRegion supplies the system's current
        /// region. An empty result comes only from an exception.
        /// </summary>
        public static string GetLocalCountryCode()
        {
            string cCode = "";
            try
            {
                string val = RegistryConfigHelper.GetValue("LocalCountryCode", "")?.ToString();
                if (!string.IsNullOrEmpty(val))
                {
                    cCode = EncryptionHelper.DecryptSimple(val).ToUpper();
                }

                GeographicRegion geographicRegion;
                if (GeographicRegion.IsSupported(cCode))
                {
                    geographicRegion = new GeographicRegion(cCode);
                }
                else
                {
                    geographicRegion = new GeographicRegion();
                }
                cCode = geographicRegion.CodeTwoLetter;
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevel.DEBUG, LogAppService.serviceException($@"Fail to get country code"), e);

                cCode = "";
            }

            return cCode;
        }

        /// <summary>
        /// Unlike GetLocalCountryCode, there is no system fallback: the result is empty when
        /// nothing is stored or the stored text fails FormatCountryCode.
        /// </summary>
        public static string GetLocalCountryCode2()
        {
            string cCode = "";
            try
            {
                string val = RegistryConfigHelper.GetValue("LocalCountryCode", "")?.ToString();
                if (!string.IsNullOrEmpty(val))
                {
                    cCode = EncryptionHelper.DecryptSimple(val).ToUpper();
                }
                else
                {
                    return cCode;
                }
                cCode = FormatCountryCode(cCode);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevel.DEBUG, LogAppService.serviceException($@"Fail to get country code"), e);

                cCode = "";
            }

            return cCode;
        }

        /// <summary>
        /// false clears the pending value, since SetPendingDeviceCountry deletes it on an empty
        /// code; true copies the current local country in, and returns false when none is stored.
        /// </summary>
        public static bool SetIsPatchDeviceSendCountry(bool isNeed)
        {
            try
            {
                if (!isNeed)
                {
                    return SetPendingDeviceCountry(string.Empty);
                }

                string country = GetLocalCountryCode2();
                if (string.IsNullOrEmpty(country))
                {
                    LogHelper.WriteLog(LogLevel.DEBUG, "SetIsPatchDeviceSendCountry(true) skipped because local country is empty.");
                    return false;
                }

                return SetPendingDeviceCountry(country);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevel.DEBUG, LogAppService.serviceException($@"Fail to SetIsPatchDeviceSendCountry"), e);
                return false;
            }
        }
        /// <summary>
        /// True only when the pending value resolves to a valid code, not merely when the registry
        /// value exists.
        /// </summary>
        public static bool GetIsPatchDeviceSendCountry()
        {
            return !string.IsNullOrEmpty(GetPendingDeviceCountry());
        }

        /// <summary>
        /// The code is formatted before the lock is taken. An empty or invalid code, such as "USA",
        /// deletes the pending value and still returns true.
        /// </summary>
        public static bool SetPendingDeviceCountry(string cCode)
        {
            try
            {
                cCode = FormatCountryCode(cCode);
                // Use one lock so a clear request is never overwritten by an old worker that entered first.
                lock (PendingCountryLocker)
                {
                    if (string.IsNullOrEmpty(cCode))
                    {
                        RegistryConfigHelper.DeleteValue("GetDeviceInfoSendCountry");
                        return true;
                    }

                    string encryptedVal = EncryptionHelper.EncryptSimple(cCode);
                    RegistryConfigHelper.SetValue("GetDeviceInfoSendCountry", encryptedVal, RegistryValueKind.String);

                    return true;
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevel.DEBUG, LogAppService.serviceException($@"Fail to SetPendingDeviceCountry"), e);
                return false;
            }
        }

        /// <summary>
        /// Returns the formatted pending code, or empty when none is stored or it fails formatting.
        /// </summary>
        public static string GetPendingDeviceCountry()
        {
            string cCode = "";
            try
            {
                string val = RegistryConfigHelper.GetValue("GetDeviceInfoSendCountry", "")?.ToString();
                if (string.IsNullOrEmpty(val))
                {
                    return cCode;
                }

                cCode = EncryptionHelper.DecryptSimple(val).ToUpperInvariant();
                // A stored "TRUE", in any case, is not a code: it resolves to the current local
                // country on every read.
                if ("TRUE".Equals(cCode, StringComparison.OrdinalIgnoreCase))
                {
                    return GetLocalCountryCode2();
                }

                cCode = FormatCountryCode(cCode);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevel.DEBUG, LogAppService.serviceException($@"Fail to get PendingDeviceCountry"), e);
                cCode = "";
            }

            return cCode;
        }

        /// <summary>
        /// Compare-and-delete: the value is removed only if it still equals expectedCountry.
        /// Example: expected "DE" while "FR" was stored meanwhile returns false and keeps "FR" for
        /// the next send. Returns true only after an actual delete.
        /// </summary>
        public static bool ClearPendingDeviceCountry(string expectedCountry)
        {
            try
            {
                expectedCountry = FormatCountryCode(expectedCountry);
                if (string.IsNullOrEmpty(expectedCountry))
                {
                    return false;
                }

                lock (PendingCountryLocker)
                {
                    // GetPendingDeviceCountry resolves a stored "TRUE" to the local country, so
                    // that is the value compared here.
                    if (!GetPendingDeviceCountry().Equals(expectedCountry, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return false;
                    }

                    RegistryConfigHelper.DeleteValue("GetDeviceInfoSendCountry");
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevel.DEBUG, LogAppService.serviceException($@"Fail to ClearPendingDeviceCountry"), e);
                return false;
            }

            return true;
        }

        public static bool SetPatchDeviceSendCountryTime(DateTime time)
        {
            try
            {
                // Stored as formatted text with no time zone, so readers must know which clock the
                // caller used.
                string encryptedVal = EncryptionHelper.EncryptSimple(time.ToString("yyyy-MM-dd HH:mm:ss"));
                RegistryConfigHelper.SetValue("GetDeviceInfoSendCountryTime", encryptedVal, RegistryValueKind.String);

                return true;
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevel.DEBUG, LogAppService.serviceException($@"Fail to PatchDeviceSendCountryTime"), e);
                return false;
            }
        }

        /// <summary>
        /// Returns the decrypted text as stored, without parsing it; any exception leaves the
        /// result as an empty string.
        /// </summary>
        public static string GetPatchDeviceSendCountryTime()
        {
            string cCode = "";
            try
            {
                string val = RegistryConfigHelper.GetValue("GetDeviceInfoSendCountryTime", "")?.ToString();
                cCode = EncryptionHelper.DecryptSimple(val);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevel.DEBUG, LogAppService.serviceException($@"Fail to get PatchDeviceSendCountryTime"), e);
            }

            return cCode;
        }
    }
}
