/*
 * Wraps a native GA4 analytics library in static calls. Init must run first: it passes the
 * measurement id, secret, log level and two callbacks, then sets debug mode and consent. Screen
 * tracking keeps the last screen name and a stopwatch in static fields, so each screen event can
 * report the previous screen and how long it was shown. The other methods pass straight through to
 * the library.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using NorviLio.Helpers;
using NorviLio.ViewModel;
using PelvaNia.GA4Analytics;
using Newtonsoft.Json;
using Utils;


namespace NorviLio.Service
{
    public static class GA4Service
    {
        /// <summary>
        /// Empty until the first screen event is sent. It is shared static state for all callers.
        /// </summary>
        private static string currentPageName = string.Empty;
        /// <summary>
        /// Restarted after each screen event is sent, and read as the previous screen's interval.
        /// Before the first restart it is never read, because the first event sends a null
        /// interval.
        /// </summary>
        private static Stopwatch screenStopwatch = new Stopwatch();

        public static void Init(int logLevel,bool isDebug)
        {
            string ga4MeasurementId = AppEnvHelper.GetAppEnv().GA4MeasurementId;
            string ga4ApiSecret = AppEnvHelper.GetAppEnv().GA4ApiSecret;
            GA4AnalyticsDll.Init(ga4MeasurementId, ga4ApiSecret, logLevel, LoggerCallback, CrashCallback);
            GA4AnalyticsDll.SetDebugMode(isDebug);
            GA4AnalyticsDll.SetConsent(true, false);
            GA4AnalyticsDll.IsSupportDebugOperation = AppEnvHelper.GetAppEnv().IsSupportDebugOperation;
        }

        private static void LoggerCallback(int loglevel,string content)
        {
            var level = LogLevel.INFO;

            // Values outside the VERBOSE to OFF range fall back to INFO.
            if (loglevel >= (int)LogLevel.VERBOSE && loglevel <= (int)LogLevel.OFF)
            {
                level = (LogLevel)loglevel;
            }

            // 由C++传递的枚举值，比c#定义的枚举值小1.
            if(level == LogLevel.OFF)
            {
                // A native OFF value is therefore written as FATAL instead of being dropped.
                level = LogLevel.FATAL;
            }

            // Written on a pool thread so the native callback returns without waiting for the log
            // write. The order between messages is not guaranteed.
            Task.Run(() =>
            {
                LogHelper.WriteLog(level, content);
            });
        }

        private static void CrashCallback(string crash)
        {
            Exception wpfException = new Exception("GA4 DllCrashCallback crash info：" + crash);
        }

        // 测试SetUserId：跳过首页
        // 官方文档：https://firebase.google.com/docs/analytics/userid?platform=windows
        // 设备 ID。这有时也称为用户 (cookie) ID。添加自己的用户 ID 之后，Google Analytics 可以提供跨平台的匿名统计信息，而无需依赖 Cookie。
        // 请勿包含任何个人可识别信息 (PII)，如客户的电子邮件地址。
        // 当此方法尚未在用户的当前会话中被调用时，最初设置该值可被视为一个会话开始。
        public static void SetUserId(string gid)
        {
            GA4AnalyticsDll.UserIdSet(gid);
        }

        // 测试用于调试时的log类型：关浏览器以及开调试器关掉
        public static void SetLogLevel(int level)
        {
            GA4AnalyticsDll.SetLogLevel(level);
        }

        public static void SetUserProperty(string key, string value)
        {
            GA4AnalyticsDll.SetUserProperty(key, value);
        }

        // 跳过Splash到Main
        public static void TraceScreenEvent(string screenName)
        {
            // A repeated call for the same screen sends nothing and leaves the stopwatch running.
            if (screenName == currentPageName)
            {
                return;
            }

            GA4_Screen_Param parameters = new GA4_Screen_Param()
            {
                EngagementTimeMsec = MainViewModel.Instance.AppEngagementTime.ElapsedMilliseconds
            };

            // The id is App.AppStartTime converted to Unix seconds.
            parameters.Id = new DateTimeOffset(App.AppStartTime).ToUnixTimeSeconds();
            parameters.Screen = screenName;
            if (string.IsNullOrEmpty(currentPageName))
            {
                parameters.Previous = null;
                parameters.Interval = null;
            }
            else
            {
                parameters.Previous = currentPageName;
                parameters.Interval = screenStopwatch.ElapsedMilliseconds;
            }

            string paramJson = JsonConvert.SerializeObject(parameters);
            // Sent straight to the library, without the logging that TraceEvent adds.
            GA4AnalyticsDll.TraceEvent(GA4EventName.screens, paramJson);

            // 确认发送log点后再更新
            currentPageName = screenName;
            // Updated only after sending, so the payload above carried the old name and interval.
            screenStopwatch.Restart();
        }

        public static void TraceEvent(string eventName, string paramjson)
        {
            // Logs the whole JSON payload before sending it.
            LogHelper.WriteLog(LogLevel.INFO, "GA4 TraceEvent: eventName: " + eventName + ", param: " + paramjson);
            GA4AnalyticsDll.TraceEvent(eventName, paramjson);
        }

        public static void HandleEvent(GA4HandleEvent eventEnum)
        {
            GA4AnalyticsDll.HandleEvent(eventEnum);
        }

        public static void CrashIt(GA4CrashTestType crashTestType)
        {
            GA4AnalyticsDll.CrashIt(crashTestType);
        }
    }
}
