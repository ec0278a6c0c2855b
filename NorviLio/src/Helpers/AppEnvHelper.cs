/*
 * Loads the application's environment settings once and keeps them for the rest of the process.
 * GetAppEnv reads the EnvConfig section of the app configuration. Its "data" entry is Base64 text
 * that decryptAppData turns back into JSON, and that JSON fills AppEnv. Three plain entries then
 * set the log4net options. A missing section, an empty section or any failure along the way yields
 * a default AppEnv with log4net off at DEBUG level and an empty filter. Every later call returns
 * the cached instance as it is, so configuration changes made after the first call are never seen.
 */
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Text;
using Utils;

namespace NorviLio.Helpers
{
    public class AppEnvHelper
    {
        /// <summary>
        /// Holds the settings. The JSON names in the attributes map the decrypted payload onto
        /// these properties, and the private setters leave them readable but fixed for callers.
        /// </summary>
        public class AppEnv
        {
            [JsonProperty("marketingVersion")]
            // Without a config value the version is the program's own.
            public string MarketingVersion { get; private set; } = typeof(AppEnv).Assembly.GetName().Version.ToString();

            [JsonProperty("buildNumber")]
            public int BuildNumber { get; private set; }

            [JsonProperty("clientPackage")]
            public string ClientPackage { get; private set; }

            // Without config values the error reporter gets the empty DSN that disables it, and the
            // analytics library is started with no id; neither takes null.
            [JsonProperty("sentryDSN")]
            public string SentryDSN { get; private set; } = string.Empty;

            [JsonProperty("ga4MeasurementId")]
            public string GA4MeasurementId { get; private set; } = string.Empty;

            [JsonProperty("ga4ApiSecret")]
            public string GA4ApiSecret { get; private set; } = string.Empty;

            [JsonProperty("adCampaign")]
            public string ADCampaign { get; private set; }

            [JsonProperty("apiENV")]
            public string ApiEnv { get; private set; }

            [JsonProperty("isStageEnv")]
            public bool IsStageEnv { get; private set; }

            [JsonProperty("api_version")]
            public string ApiVersion { get; private set; }

            [JsonProperty("isSupportDebugOperation")]
            public bool IsSupportDebugOperation { get; private set; }

            [JsonProperty("pusherAppKey")]
            public string PusherAppKey { get; private set; }

            [JsonProperty("pusherAppCluster")]
            public string PusherAppCluster { get; private set; }

            [JsonProperty("initHost")]
            public string InitHost { get; private set; }
            [JsonProperty("purchaseHost")]
            public string PurchaseHost { get; private set; }

            [JsonProperty("generalHost")]
            public string GeneralHost { get; private set; }
            [JsonProperty("initIPs")]
            public string InitIPs { get; private set; }

            [JsonProperty("purchaseIPs")]
            public string PurchaseIPs { get; private set; }

            [JsonProperty("generalIPs")]
            public string GeneralIPs { get; private set; }

            [JsonProperty("builtinNodes")]
            public string BuiltinNodes { get; private set; }

            /// <summary>
            /// These three never come from the JSON payload. GetAppEnv assigns all of them on every
            /// path after deserializing, so any such value in the payload would be overwritten.
            /// </summary>
            public bool IsSupportLog4NetLogger { get; internal set; }
            public LogLevel Log4NetLoggerLevel { get; internal set; }
            public string Log4NetLoggerFilter { get; internal set; }
        }

        /// <summary>
        /// Null until the first GetAppEnv call; from then on it holds the single instance that
        /// every caller shares.
        /// </summary>
        private static AppEnv AppEnvCache = null;

        public static AppEnv GetAppEnv()
        {
            AppEnv appEnv = null;

            if (AppEnvCache != null)
            {
                appEnv = AppEnvCache;
            }
            else
            {
                var envSection = (System.Collections.Specialized.NameValueCollection)ConfigurationManager.GetSection("EnvConfig");
                // A section that exists but has no keys is treated like a missing one and takes
                // the defaults in the else branch.
                if (envSection != null && envSection.HasKeys())
                {
                    try
                    {
                        var data = envSection["data"];
                        if (data != null)
                        {
                            byte[] aesKey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                            // Properties absent from the JSON keep their initializers. If the JSON
                            // is literally null the result is null, the next assignment to it
                            // throws, and the catch below supplies defaults.
                            AppEnvCache = JsonConvert.DeserializeObject<AppEnv>(decryptAppData(data, aesKey));
                        }
                        else
                        {
                            // defaults in case of missing config sections, etc.
                            AppEnvCache = new AppEnv();
                        }
                        var isSupportLog4NetLoggerString = envSection["IS_SUPPORT_LOG_4_NET_LOGGER"];
                        if (isSupportLog4NetLoggerString != null)
                        {
                            // The comparison ignores case, so "True" or "TRUE" enable the logger.
                            // Any other text, including an empty value, disables it.
                            if (!string.IsNullOrEmpty(isSupportLog4NetLoggerString) && "true" == isSupportLog4NetLoggerString.ToLower())
                            {
                                AppEnvCache.IsSupportLog4NetLogger = true;
                            }
                            else
                            {
                                AppEnvCache.IsSupportLog4NetLogger = false;
                            }
                        }
                        else
                        {
                            AppEnvCache.IsSupportLog4NetLogger = false;
                        }

                        var log4NetLoggerLevel = envSection["LOG_4_NET_LOGGER_LEVEL"];
                        if (log4NetLoggerLevel != null)
                        {
                            // A key that is present, even with an empty value, goes to the parser
                            // together with ERROR; only a missing key falls back to DEBUG.
                            AppEnvCache.Log4NetLoggerLevel = LogLevelExtensions.ParsefromServerData(Utils.LogLevel.ERROR, log4NetLoggerLevel);
                        }
                        else
                        {
                            AppEnvCache.Log4NetLoggerLevel = Utils.LogLevel.DEBUG;
                        }

                        var logNetLoggerFilter = envSection["LOG_4_NET_LOGGER_FILTER"];
                        if (logNetLoggerFilter != null)
                        {
                            AppEnvCache.Log4NetLoggerFilter = logNetLoggerFilter;
                        }
                        else
                        {
                            // Stored as an empty string rather than null, so readers of the filter
                            // need no null check.
                            AppEnvCache.Log4NetLoggerFilter = "";
                        }
                    }
                    catch
                    {
                        // Any exception from decoding, decrypting, parsing or the log settings
                        // throws away the partly built instance, so a half-filled object is never
                        // cached.
                        AppEnvCache = new AppEnv();
                        AppEnvCache.IsSupportLog4NetLogger = false;
                        AppEnvCache.Log4NetLoggerLevel = Utils.LogLevel.DEBUG;
                        AppEnvCache.Log4NetLoggerFilter = "";
                    }

                }
                else
                {
                    // defaults in case of missing config sections, etc.
                    AppEnvCache = new AppEnv();
                    AppEnvCache.IsSupportLog4NetLogger = false;
                    AppEnvCache.Log4NetLoggerLevel = Utils.LogLevel.DEBUG;
                    AppEnvCache.Log4NetLoggerFilter = "";
                }

                appEnv = AppEnvCache;
            }
            return appEnv;
        }

        private static string decryptAppData(string encryptedData, byte[] aesKey)
        {
            // Text that is not valid Base64 throws FormatException here, which the catch in
            // GetAppEnv absorbs.
            byte[] ciphertextBytes = Convert.FromBase64String(encryptedData);

            using (System.Security.Cryptography.Aes aesAlg = System.Security.Cryptography.Aes.Create())
            {
                aesAlg.Key = aesKey;
                // ECB uses no IV, so the payload is the ciphertext alone with nothing prepended.
                // TransformFinalBlock strips the PKCS7 padding and throws if the padding does not
                // check out.
                aesAlg.Mode = System.Security.Cryptography.CipherMode.ECB;
                aesAlg.Padding = System.Security.Cryptography.PaddingMode.PKCS7; // Default padding

                using (var decryptor = aesAlg.CreateDecryptor())
                {
                    byte[] decryptedBytes = decryptor.TransformFinalBlock(ciphertextBytes, 0, ciphertextBytes.Length);
                    // The plaintext is read as UTF-8 and handed back as the JSON text that
                    // JsonConvert parses.
                    return Encoding.UTF8.GetString(decryptedBytes);
                }
            }
        }
    }
}
