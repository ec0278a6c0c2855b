/*
 * Wraps a native analytics library behind static C# methods that pass strings across as GoString
 * values. Each wrapper turns its string arguments into GoString values through StrToNstr, calls
 * one native entry point, decodes the returned GoString to UTF-8 text, logs it and then releases
 * it with Free_nstring. Init stores the caller's logger and crash delegates in static fields and
 * gives the native side function pointers to two static forwarding delegates, which decode the
 * native text and pass it on. When IsSupportDebugOperation is set, the two trace methods also
 * write to the Windows event log.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Utils;
using NorviLio.Helpers;
using NorviLio.Logging;

namespace PelvaNia.GA4Analytics
{
    public class GA4AnalyticsDll
    {

        /// <summary>
        /// Checked by writeWinLog on every call. While it is false, nothing is written to the event
        /// log and no event source is created.
        /// </summary>
        public static bool IsSupportDebugOperation = false;


        public delegate void GA4DllLoggerCallback(int logLevel,string content);

        public delegate void GA4DllCrashCallback(String crash);
    
        /// <summary>
        /// Set by Init. If it is null, the forwarding delegate below skips the call through
        /// ?.Invoke.
        /// </summary>
        private static GA4DllLoggerCallback _dllLoggerCallback;

        private static GA4DllCrashCallback _dllCrashCallback;

        
        /// <summary>
        /// Native-facing signature. Its Cdecl attribute must match the convention the library uses
        /// when it calls the pointer it gets from Init.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DllLoggerCallback(int logLevel, GoString content);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DllCrashCallback(GoString crash);

        /// <summary>
        /// Kept in a static readonly field so the delegate stays reachable for the life of the
        /// process. If it were collected, the function pointer held by the native side would no
        /// longer be valid.
        /// </summary>
        private static readonly DllLoggerCallback onDllLoggerCallback = (int logLevel, GoString content) =>
        {
            string contentStr = GoStringToCSharpString(content);
            _dllLoggerCallback?.Invoke(logLevel, contentStr);
        };

        private static readonly DllCrashCallback onDllCrashCallback = (GoString crash) =>
        {
            string crashStr = GoStringToCSharpString(crash);
            _dllCrashCallback?.Invoke(crashStr);
        };



        /// <summary>
        /// Builds a GoString from a byte array that has a trailing zero byte. Every string argument
        /// sent to the other entry points goes through this call.
        /// </summary>
        [DllImport("LetsGoogleAnalytics.dll", EntryPoint = "StrToNstr", CallingConvention = CallingConvention.Cdecl)]
        private static extern GoString StrToNstr(byte[] str);

        /// <summary>
        /// Releases a GoString returned by an entry point. Each wrapper calls it once, after it has
        /// copied the text out.
        /// </summary>
        [DllImport("LetsGoogleAnalytics.dll", EntryPoint = "Free_nstring", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Free_nstring(GoString s);
        

        [DllImport("LetsGoogleAnalytics.dll", EntryPoint = "GA4_InitGA4", CallingConvention = CallingConvention.Cdecl)]
        private static extern GoString GA4_InitGA4(GoString initConfig,  IntPtr loggerCallback, IntPtr crashCallback);
        
        [DllImport("LetsGoogleAnalytics.dll", EntryPoint = "GA4_TraceEvent", CallingConvention = CallingConvention.Cdecl)]
        private static extern GoString GA4_TraceEvent(GoString name, GoString paramsData);
        
        [DllImport("LetsGoogleAnalytics.dll", EntryPoint = "GA4_TraceEventSync", CallingConvention = CallingConvention.Cdecl)]
        private static extern GoString GA4_TraceEventSync(GoString name, GoString paramsData);
        
        
        [DllImport("LetsGoogleAnalytics.dll", EntryPoint = "GA4_UserIdSet", CallingConvention = CallingConvention.Cdecl)]
        private static extern GoString GA4_UserIdSet(GoString userId);
        
        [DllImport("LetsGoogleAnalytics.dll", EntryPoint = "GA4_DebugModeSet", CallingConvention = CallingConvention.Cdecl)]
        private static extern GoString GA4_DebugModeSet(int debugMode);

        [DllImport("LetsGoogleAnalytics.dll", EntryPoint = "GA4_ConsentSet", CallingConvention = CallingConvention.Cdecl)]
        private static extern GoString GA4_ConsentSet(int adUserData,int adPersonalization);

        [DllImport("LetsGoogleAnalytics.dll", EntryPoint = "GA4_UserPropertySet", CallingConvention = CallingConvention.Cdecl)]
        private static extern GoString GA4_UserPropertySet(GoString key,GoString value);
        
        [DllImport("LetsGoogleAnalytics.dll", EntryPoint = "GA4_HandlerEvent", CallingConvention = CallingConvention.Cdecl)]
        private static extern GoString GA4_HandlerEvent(GoString eventName);
        
        
        [DllImport("LetsGoogleAnalytics.dll", EntryPoint = "GA4_LogLevelSet", CallingConvention = CallingConvention.Cdecl)]
        private static extern GoString GA4_LogLevelSet(int logLevel);

        /// <summary>
        /// Returns nothing, so CrashIt has no result to decode or free.
        /// </summary>
        [DllImport("LetsGoogleAnalytics.dll", EntryPoint = "GA4_CrashIt", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GA4_CrashIt(int typeValue);
        /// <summary>
        /// Created on first use by writeWinLog and shared by all later writes. It stays null until
        /// a write succeeds in creating it.
        /// </summary>
        private static EventLog eventLog = null;

        
        /// <summary>
        /// The log level, measurement id and API secret go into a single JSON object, for example
        /// {"logLevel":3,"measurementId":...,"apiSecret":...}, using the key names set on
        /// GA4InitConfig.
        /// </summary>
        public static void Init(string  measurementId, string apiSecret, int loglevel, GA4DllLoggerCallback dllLoggerCallback, GA4DllCrashCallback crashCallback)
        {
            // The delegates are stored before the native call, so any callback raised during
            // GA4_InitGA4 already finds them.
            _dllLoggerCallback = dllLoggerCallback;
            _dllCrashCallback = crashCallback;
            GoString resultGo = GA4_InitGA4(CSharpStringToGoString(
                    JsonConvert.SerializeObject(new GA4InitConfig
                    {
                        LogLevel = loglevel,
                        MeasurementId = measurementId,
                        ApiSecret = apiSecret
                    })
                ), Marshal.GetFunctionPointerForDelegate(onDllLoggerCallback), Marshal.GetFunctionPointerForDelegate(onDllCrashCallback));
            
                 // The result text is only logged and never inspected, so a native failure shows
                 // up only in the log.
                 string result = GoStringToCSharpString(resultGo);
                 LogHelper.WriteLog(LogLevel.INFO, "GA4AnalyticsDll Init Result: "+result);
                 Free_nstring(resultGo);
        }

        /// <summary>
        /// paramJson is passed through unchanged, so the caller must supply the parameter payload
        /// already serialized.
        /// </summary>
        public static void TraceEvent( string eventName, string paramJson)
        {
            GoString resultGo = GA4_TraceEvent(CSharpStringToGoString(eventName), CSharpStringToGoString(paramJson));
            string result = GoStringToCSharpString(resultGo);
            // Runs after the native call has returned, so the request and its result appear
            // together in the event log.
            writeWinLog("GA4AnalyticsDll TraceEvent eventName:"+eventName+" , param="+paramJson);
            LogHelper.WriteLog(LogLevel.INFO, "GA4AnalyticsDll TraceEvent Result: "+result);

            writeWinLog("GA4AnalyticsDll TraceEvent Result: "+result);


            Free_nstring(resultGo);
        }

        /// <summary>
        /// A dictionary such as {a:"1"} serializes to {"a":"1"}. A null dictionary serializes to
        /// the text null.
        /// </summary>
        public static void TraceEventSync(String eventName,Dictionary<string,string> eventParams)
        {
            var paramStr = JsonConvert.SerializeObject(eventParams);

            GoString resultGo = GA4_TraceEventSync(CSharpStringToGoString(eventName), CSharpStringToGoString(paramStr));
            string result = GoStringToCSharpString(resultGo);
            writeWinLog("GA4AnalyticsDll TraceEventSync eventName:"+eventName+" , param="+paramStr);
            LogHelper.WriteLog(LogLevel.INFO, "GA4AnalyticsDll TraceEventSync Result: "+result);
            writeWinLog("GA4AnalyticsDll TraceEventSync Result: "+result);
            

            Free_nstring(resultGo);
        }
        
        
        
        
        
        
        /// <summary>
        /// Follows the same convert, call, decode, log and free sequence as the other setters.
        /// </summary>
        public static void UserIdSet(String userId)
        {
            GoString resultGo = GA4_UserIdSet(CSharpStringToGoString(userId));
            string result = GoStringToCSharpString(resultGo);
            LogHelper.WriteLog(LogLevel.INFO, "GA4AnalyticsDll UserIdSet Result: "+result);
            Free_nstring(resultGo);
        }
        

        public static void SetLogLevel(int logLevel)
        {
            GoString resultGo = GA4_LogLevelSet(logLevel);
            string result = GoStringToCSharpString(resultGo);
            LogHelper.WriteLog(LogLevel.INFO, "GA4AnalyticsDll SetLogLevel Result: "+result);
            
            Free_nstring(resultGo);
        }
        
        public static void SetDebugMode(bool debug)
        {
            // The native side takes integers, so true is sent as 1 and false as 0.
            GoString resultGo = GA4_DebugModeSet(debug?1:0);
            string result = GoStringToCSharpString(resultGo);
            LogHelper.WriteLog(LogLevel.INFO, "GA4AnalyticsDll SetDebugMode Result: "+result);
            
            Free_nstring(resultGo);
        }
        
        public static void SetConsent(bool adUserData,bool adPersonalization)
        {
            // Each flag is mapped separately to 1 or 0, in the order adUserData then
            // adPersonalization.
            GoString resultGo = GA4_ConsentSet(adUserData? 1:0,adPersonalization?1:0);
            string result = GoStringToCSharpString(resultGo);
            LogHelper.WriteLog(LogLevel.INFO, "GA4AnalyticsDll SetConsent Result: "+result);
            
            Free_nstring(resultGo);
        }
        
        public static void SetUserProperty(string userPropertyKey,string userPropertyValue)
        {
            GoString resultGo = GA4_UserPropertySet(CSharpStringToGoString(userPropertyKey),CSharpStringToGoString(userPropertyValue));
            string result = GoStringToCSharpString(resultGo);
            LogHelper.WriteLog(LogLevel.INFO, "GA4AnalyticsDll SetUserProperty Result: "+result);
            
            Free_nstring(resultGo);
        }
        
        public static void HandleEvent(GA4HandleEvent eventEnum)
        {
            // The enum is sent by name through ToString. A value with no named member is sent as
            // its number instead.
            GoString resultGo = GA4_HandlerEvent(CSharpStringToGoString(eventEnum.ToString()));
            string result = GoStringToCSharpString(resultGo);
            LogHelper.WriteLog(LogLevel.INFO, "GA4AnalyticsDll HandleEvent Result: "+result);
            
            Free_nstring(resultGo);
        }


        public static void CrashIt(GA4CrashTestType crashTestType)
        {
            // Passes the enum's integer value, with no result and no logging.
            GA4_CrashIt((int)crashTestType);
        }
        
        private static void writeWinLog(string logMsg)
        {
            try
            {
                if (IsSupportDebugOperation)
                {
                    if (eventLog == null)
                    {

                        // Registers the source "norvilio" under the log "norvilioGA4Log" if it is
                        // missing. Checking or creating a source can throw when the process lacks
                        // the needed rights, and the catch below handles that.
                        if (!EventLog.SourceExists("norvilio"))
                        {
                            EventLog.CreateEventSource("norvilio", "norvilioGA4Log");
                        }
                        eventLog = new EventLog();
                        eventLog.Source = "norvilio";
                    }

                    if (eventLog != null)
                    {
                        eventLog.WriteEntry(logMsg, EventLogEntryType.Information);
                    }

                }

            }
            catch (Exception e)
            {

                // Any failure is logged and swallowed, so event logging never breaks a trace call.
                // If creating the source failed, eventLog stays null and the next call tries
                // again.
                LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("GA4.writeWinLog"), e);
            }
        }

        
        /// <summary>
        /// Encodes to UTF-8 with a trailing zero byte, which StrToNstr reads up to; the native side
        /// gets the array only for the duration of the call. A null data throws from GetBytes
        /// before any native call is made.
        /// </summary>
        private static GoString CSharpStringToGoString(string data)
        {
            byte[] arr = Encoding.UTF8.GetBytes(data);
            // Array.Resize fills the added element with zero. For "ab", the two bytes 0x61 0x62
            // become three, ending in 0.
            Array.Resize(ref arr, arr.Length + 1);
            return StrToNstr(arr);
        }
        
        private static string GoStringToCSharpString(GoString goString)
        {
            // A len of zero or less returns an empty string without reading ptr.
            int len = goString.len;
            if (len > 0)
            {
                byte[] arr = new byte[len];
                for (int i = 0; i < len; i++)
                {
                    // Copies the bytes into managed memory, so the returned string stays valid
                    // after Free_nstring releases the native buffer.
                    arr[i] = Marshal.ReadByte(goString.ptr, i);
                }
                return  Encoding.UTF8.GetString(arr);
            }
            return "";
        }
        
    }

    /// <summary>
    /// Serialized by Init into the JSON sent to GA4_InitGA4. The JsonProperty names set the keys
    /// that the native side receives.
    /// </summary>
    public struct GA4InitConfig
    {
        [JsonProperty("logLevel")]
        public int LogLevel { get; set; }
        [JsonProperty("measurementId")]
        public string MeasurementId { get; set; }
        [JsonProperty("apiSecret")]
        public string ApiSecret { get; set; }
        
    }
    
    
    public class GA4Result
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        /// <summary>
        /// The JSON key is "Description" with a capital letter, unlike "success" above, so the two
        /// keys differ in casing.
        /// </summary>
        [JsonProperty("Description")]
        public string description { get; set; }
    }
}
