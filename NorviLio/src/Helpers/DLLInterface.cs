/*
 * Wraps the native libwin.dll entry points in static C# methods. Outgoing text goes through
 * CSharpStringToGoString, which encodes UTF-8, appends a zero byte and lets StrToNstr build a
 * GoString. Incoming text goes through GoStringToCSharpString, which copies len bytes and frees
 * the native buffer only when the caller owns it. LibInit stores the caller's handlers in static
 * fields and gives the library pointers to fixed static wrappers, which convert GoString arguments
 * and forward them. CallAPI tags a request with refnum, and the APIResult_* methods read that
 * request's code, headers, body and errors by the same number.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Utils;
using NorviLio.Model;

namespace NorviLio.Helpers
{
    /// <summary>
    /// Static bridge to libwin.dll: converts strings to and from GoString, keeps callback delegates
    /// alive and wraps each native entry point.
    /// </summary>
    public class DLLInterface
    {
        /// <summary>
        /// Public handler shapes given to LibInit. Their string parameters arrive as managed
        /// strings that the wrappers below have already decoded from UTF-8, never as GoString.
        /// </summary>
        public delegate void OnDealFailedCallbackDelegate(string status, string extend);
        public delegate void OnDealSucceedCallbackDelegate(string status, string extend);
        /// <summary>
        /// The new state is the first argument and the previous one the second, matching the order
        /// of the native wrapper's parameters.
        /// </summary>
        public delegate void OnStateChangedCallbackDelegate(string current, string old);
        public delegate void OnNodeChangedCallbackDelegate(string node);
        /// <summary>
        /// Rates and totals arrive as the raw 64-bit values the library passes. This class does no
        /// scaling or unit conversion.
        /// </summary>
        public delegate void OnTrafficUpdatedCallbackDelegate(long txRate, long rxRate, long txTotal, long rxTotal);
        public delegate void OnSDKCallbackDelegate(string classify, string info);
        public delegate void OnCrashCallbackDelegate(string info);
        /// <summary>
        /// Receives two plain ints, which the async wrapper forwards with no conversion and no
        /// memory to release.
        /// </summary>
        public delegate void OnAsyncCallbackDelegate(int refnum, int result);
        /// <summary>
        /// The caller's handlers are held here; the native side only ever sees the fixed wrappers
        /// below, so handlers can be swapped by calling LibInit again.
        /// </summary>
        private static OnAsyncCallbackDelegate onAsyncCallbackDelegate = null;
        /// <summary>
        /// A field left null is allowed. The matching wrapper checks it first and then drops the
        /// event without converting any of its strings.
        /// </summary>
        private static OnCrashCallbackDelegate onCrashCallbackDelegate = null;
        private static OnDealFailedCallbackDelegate onDealFailedCallbackDelegate = null;
        private static OnDealSucceedCallbackDelegate onDealSucceedCallbackDelegate = null;
        private static OnStateChangedCallbackDelegate onStateChangedCallbackDelegate = null;
        private static OnNodeChangedCallbackDelegate onNodeChangedCallbackDelegate = null;
        private static OnTrafficUpdatedCallbackDelegate onTrafficUpdatedCallbackDelegate = null;
        /// <summary>
        /// Written only by LibInit and read by the wrappers each time an event arrives, so the
        /// handler in place at that moment is the one used.
        /// </summary>
        private static OnSDKCallbackDelegate onSDKCallbackDelegate = null;
        /// <summary>
        /// Static readonly wrappers stay rooted for the process lifetime; a collected delegate
        /// would leave native code calling a dead function pointer.
        /// </summary>
        private static readonly OnDLLAsyncCallbackDelegate onDLLAsyncCallbackDelegate = 
            delegate (int refnum, int result)
            {
                // The field is read when the event fires, not captured when the wrapper is
                // created. That is why these wrappers can be static readonly while LibInit
                // replaces the handlers.
                if (onAsyncCallbackDelegate != null)
                {
                    // refnum and result pass straight through, since ints need no marshalling
                    // help.
                    onAsyncCallbackDelegate(refnum, result);
                }
            };
        private static readonly OnDLLCrashCallbackDelegate onDLLCrashCallbackDelegate = 
            delegate (GoString info)
            {
                // Strings passed into callbacks are converted without freeing, so the native side
                // keeps ownership of their memory.
                if (onCrashCallbackDelegate != null)
                {
                    // false leaves the buffer with the native side. The managed copy made here is
                    // all the handler receives, so the handler may keep the string after the
                    // callback returns.
                    string infoInCSharp = GoStringToCSharpString(info, false);
                    onCrashCallbackDelegate(infoInCSharp);
                }
            };

        private static readonly OnDLLDealFailedCallbackDelegate onDLLDealFailedCallbackDelegate =  
            delegate (GoString status, GoString extend)
            {
                // The null check comes before conversion, so with no handler the two GoStrings are
                // never read.
                if (onDealFailedCallbackDelegate != null)
                {
                    // Both arguments are copied out before the handler runs, so the handler works
                    // only on managed strings and never touches native memory.
                    string statusInCSharp = GoStringToCSharpString(status, false);
                    string extendInCSharp = GoStringToCSharpString(extend, false);
                    // Arguments keep their native order: status first, then extend.
                    onDealFailedCallbackDelegate(statusInCSharp, extendInCSharp);
                }
            };

        private static readonly OnDLLDealSucceedCallbackDelegate onDLLDealSucceedCallbackDelegate = 
            delegate (GoString status, GoString extend)
            {
                if (onDealSucceedCallbackDelegate != null)
                {
                    // Same conversion as the failure wrapper. Neither GoString is freed, because
                    // the library still holds it.
                    string statusInCSharp = GoStringToCSharpString(status, false);
                    string extendInCSharp = GoStringToCSharpString(extend, false);
                    onDealSucceedCallbackDelegate(statusInCSharp, extendInCSharp);
                }
            };

        private static readonly OnDLLStateChangedCallbackDelegate onDLLStateChangedCallbackDelegate =
            delegate (GoString current, GoString old)
            {
                // With no state handler, the event is dropped before any native memory is read.
                if (onStateChangedCallbackDelegate != null)
                {
                    // current is converted before old, and the two are passed on in that same
                    // order.
                    string currentInCSharp = GoStringToCSharpString(current, false);
                    string oldInCSharp = GoStringToCSharpString(old, false);
                    onStateChangedCallbackDelegate(currentInCSharp, oldInCSharp);
                }
            };

        private static readonly OnDLLNodeChangedCallbackDelegate onDLLNodeChangedCallbackDelegate =
            delegate (GoString node)
            {
                if (onNodeChangedCallbackDelegate != null)
                {
                    // The node text is copied without freeing, so the handler gets a managed
                    // string it may keep.
                    string nodeInCSharp = GoStringToCSharpString(node, false);
                    onNodeChangedCallbackDelegate(nodeInCSharp);
                }
            };

        private static readonly OnDLLTrafficUpdatedCallbackDelegate onDLLTrafficUpdatedCallbackDelegate =
            delegate (long txRate, long rxRate, long txTotal, long rxTotal)
            {
                if (onTrafficUpdatedCallbackDelegate != null)
                {
                    // All four longs are blittable and are forwarded as they came, in the order
                    // txRate, rxRate, txTotal, rxTotal.
                    onTrafficUpdatedCallbackDelegate(txRate, rxRate, txTotal, rxTotal);
                }
            };


        private static readonly OnDLLSDKCallbackDelegate onDLLSDKCallbackDelegate =
            delegate (GoString classify, GoString info)
            {
                if (onSDKCallbackDelegate != null)
                {
                    // classify and info are both copied without freeing before the SDK handler
                    // runs.
                    string classifyInCSharp = GoStringToCSharpString(classify, false);
                    string infoInCSharp = GoStringToCSharpString(info, false);
                    onSDKCallbackDelegate(classifyInCSharp, infoInCSharp);
                }
            };

        /// <summary>
        /// Cdecl signatures must match what the native library calls; changing parameters or order
        /// corrupts the stack.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnDLLDealFailedCallbackDelegate(GoString status, GoString extend);

        /// <summary>
        /// Each private delegate type pairs with a public handler type. Where the public one takes
        /// string, this one takes GoString by value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnDLLDealSucceedCallbackDelegate(GoString status, GoString extend);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnDLLStateChangedCallbackDelegate(GoString current, GoString old);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnDLLNodeChangedCallbackDelegate(GoString node);

        /// <summary>
        /// These four parameters must stay 64-bit longs. Narrowing any of them to int would shift
        /// every later argument.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnDLLTrafficUpdatedCallbackDelegate(long txRate, long rxRate, long txTotal, long rxTotal);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnDLLSDKCallbackDelegate(GoString classify, GoString info);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnDLLCrashCallbackDelegate(GoString info);

        /// <summary>
        /// Takes two ints by value and no GoString, so its wrapper has nothing to convert or free.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnDLLAsyncCallbackDelegate(int refnum, int result);


        /// <summary>
        /// Stores the cached data as JSON in the native library, and the full body is written to
        /// the info log.
        /// </summary>
        public static void SaveDllCacheData(DLLCacheData data)
        {
            // Serialization happens first, so the same JSON text is both logged and sent.
            string body = JsonUtils.ToJSON(data);
            LogHelper.WriteLog(LogLevel.INFO, $"{nameof(SaveDllCacheData)}：body = {body}");
            // GetDllCacheData reads the stored text back through the matching
            // WinDLL_GetCSharpStorage call.
            WinDLL_SetCSharpStorage(CSharpStringToGoString(body));
        }

        /// <summary>
        /// The returned string is freed after reading; an unparsable or empty body yields a new
        /// default DLLCacheData instead of null.
        /// </summary>
        public static DLLCacheData GetDllCacheData()
        {
            // true frees the native buffer after the copy, because this string comes back from a
            // call rather than through a callback.
            string body = GoStringToCSharpString(WinDLL_GetCSharpStorage(), true);
            var result = JsonUtils.FromJSON<DLLCacheData>(body);
            if (result == null)
            {
                result = new DLLCacheData();
            }
            return result;
        }

        
        /// <summary>
        /// This setter and the getter below are private, and in this class only SaveDllCacheData
        /// and GetDllCacheData call them.
        /// </summary>
        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern void WinDLL_SetCSharpStorage(GoString content);
        
        /// <summary>
        /// GetDllCacheData frees the returned GoString once it has copied it.
        /// </summary>
        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern GoString WinDLL_GetCSharpStorage();

        /// <summary>
        /// This init entry point takes only an environment string. Unlike WinDLL_LibInit, no
        /// callbacks are registered through it.
        /// </summary>
        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern int WinDLL_LowlevelInit(GoString param_env);

        /// <summary>
        /// 初始化dll库文件接口
        /// </summary>
        /// <param name="param_env">环境变量</param>
        /// <returns></returns>
        public static int LowlevelInit(string param_env)
        {
            // The library's int status is returned unchanged and is not checked here.
            return WinDLL_LowlevelInit(CSharpStringToGoString(param_env));
        }

        /// <summary>
        /// Handlers must be assigned before the pointers are handed over, since native code may
        /// call back during WinDLL_LibInit.
        /// </summary>
        public static int LibInit(string param_env, OnAsyncCallbackDelegate onAsyncCallback, OnCrashCallbackDelegate onCrashCallback,
            OnDealFailedCallbackDelegate onDealFailedCallback,
            OnDealSucceedCallbackDelegate onDealSucceedCallback, OnStateChangedCallbackDelegate onStateChangedCallback, OnNodeChangedCallbackDelegate onNodeChangedCallback,
            OnTrafficUpdatedCallbackDelegate onTrafficUpdatedCallback, OnSDKCallbackDelegate onSDKCallback)
        {
            // All eight handlers are replaced together, so a second LibInit call overwrites every
            // earlier handler, and a null argument clears one.
            onAsyncCallbackDelegate = onAsyncCallback;
            onCrashCallbackDelegate = onCrashCallback;
            onDealFailedCallbackDelegate = onDealFailedCallback;
            onDealSucceedCallbackDelegate = onDealSucceedCallback;
            onStateChangedCallbackDelegate = onStateChangedCallback;
            onNodeChangedCallbackDelegate = onNodeChangedCallback;
            onTrafficUpdatedCallbackDelegate = onTrafficUpdatedCallback;
            onSDKCallbackDelegate = onSDKCallback;
            // Pointers are taken from the static wrappers, not from the caller's delegates, so
            // they stay valid after this method returns.
            IntPtr asyncCallbackPtr = Marshal.GetFunctionPointerForDelegate(onDLLAsyncCallbackDelegate);
            IntPtr crashCallbackPtr = Marshal.GetFunctionPointerForDelegate(onDLLCrashCallbackDelegate);
            IntPtr onDealFailedPtr = Marshal.GetFunctionPointerForDelegate(onDLLDealFailedCallbackDelegate);
            IntPtr onDealSucceedPtr = Marshal.GetFunctionPointerForDelegate(onDLLDealSucceedCallbackDelegate);
            IntPtr onStateChangedPtr = Marshal.GetFunctionPointerForDelegate(onDLLStateChangedCallbackDelegate);
            IntPtr onNodeChangedPtr = Marshal.GetFunctionPointerForDelegate(onDLLNodeChangedCallbackDelegate);
            IntPtr onTrafficUpdatedPtr = Marshal.GetFunctionPointerForDelegate(onDLLTrafficUpdatedCallbackDelegate);
            IntPtr onSDKCallbackPtr = Marshal.GetFunctionPointerForDelegate(onDLLSDKCallbackDelegate);
            // The pointers are positional and native code sees only addresses. Swapping two
            // arguments would, for example, send state changes to the node handler.
            return WinDLL_LibInit(CSharpStringToGoString(param_env), asyncCallbackPtr, crashCallbackPtr, onDealFailedPtr, onDealSucceedPtr, onStateChangedPtr, onNodeChangedPtr, onTrafficUpdatedPtr, onSDKCallbackPtr);
        }

        /// <summary>
        /// Callbacks are declared as IntPtr, so the wrappers reach native code only as the function
        /// pointers taken in LibInit.
        /// </summary>
        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern int WinDLL_LibInit(GoString param_env, IntPtr asyncCallback, IntPtr crashCallback, IntPtr onDealFailed, IntPtr onDealSucceed, IntPtr onStateChanged, IntPtr onNodeChanged,
            IntPtr onTrafficUpdated, IntPtr onSDKCallback);

        /// <summary>
        /// The returned GoString must not be disposed.
        /// </summary>
        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern GoString StrToNstr(byte[] str);    //返回的对象不可Dispose

        /// <summary>
        /// Only strings returned by the library as owned by the caller are passed here; strings
        /// from callbacks are never freed.
        /// </summary>
        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern void Free(GoString s);
        /// <summary>
        /// GetGID and GetRID pass the library's int through with no conversion and no error check.
        /// </summary>
        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern int WinDLL_GetGID();

        public static int GetGID()
        {
            return WinDLL_GetGID();
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern int WinDLL_GetRID();

        public static int GetRID()
        {
            return WinDLL_GetRID();
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern void WinDLL_HandleWinMessage(GoString classify);

        public static void HandleWinMessage(string classify)
        {
            // classify is sent as UTF-8 text with a trailing zero byte, like every outgoing string
            // in this class.
            WinDLL_HandleWinMessage(CSharpStringToGoString(classify));
        }

        /// <summary>
        /// 同步log级别
        /// </summary>
        /// <param name="level"></param>
        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern void WinDLL_SetLogLevel(GoString level);

        /// <summary>
        /// 同步log级别
        /// </summary>
        /// <param name="level"></param>
        public static void SetLogLevel(string level)
        {
            // level is passed as free text and is not checked against any list here.
            WinDLL_SetLogLevel(CSharpStringToGoString(level));
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern void WinDLL_WriteLog(GoString level, GoString content);

        /// <summary>
        /// 写入自定义日志
        /// </summary>
        /// <param name="level"></param>
        /// <param name="content"></param>
        public static void WriteLog(string level, string content)
        {
            // C# evaluates arguments left to right, so level is converted to a GoString before
            // content.
            WinDLL_WriteLog(CSharpStringToGoString(level), CSharpStringToGoString(content));
        }

        /// <summary>
        /// Copies len bytes out of native memory and decodes them as UTF-8; a zero length gives an
        /// empty string. Freeing happens only after the copy.
        /// </summary>
        private static string GoStringToCSharpString(GoString goString, bool isFreeGoString)
        {
            // The buffer is sized from len, not from a terminator. Zero bytes inside the text are
            // kept, and none is needed at the end.
            byte[] bytes = new byte[goString.len];
            for (int i = 0; i < goString.len; i++)
            {
                // One ReadByte per byte, at offset i from ptr. A GoString with len 5 makes five
                // reads.
                bytes[i] = Marshal.ReadByte(goString.ptr, i);
            }

            // Decoding runs once over the whole copy, so a character that spans several bytes
            // stays intact. A two-byte character counts 2 in len but 1 in the resulting string.
            var content = Encoding.UTF8.GetString(bytes);

            // Only the getters that fetch a string by call pass true. Every callback wrapper
            // passes false.
            if (isFreeGoString)
            {
                // Freeing through an unsafe path caused a stack overflow exception.
                Free(goString); //不可以使用Unsafe,stackoverflow exception
            }
            return content;
        }

        /// <summary>
        /// A null string throws ArgumentNullException from GetBytes before reaching native code.
        /// </summary>
        private static GoString CSharpStringToGoString(string data)
        {
            // StrToNstr reads up to a zero byte, so one is appended.
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            // Array.Resize makes a new array one longer, and its last slot defaults to zero. For
            // "ab", the 2 bytes become 3, ending in 0.
            Array.Resize(ref bytes, bytes.Length + 1);
            // StrToNstr receives the bytes including the trailing zero, and its GoString is
            // returned to the caller as is.
            return StrToNstr(bytes);
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern int WinDLL_WarmAPI(GoString config);

        //传入API，此函数为必须
        public static int WarmAPI(string config)
        {
            // Returns the library's int status without checking it.
            return WinDLL_WarmAPI(CSharpStringToGoString(config));
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern int WinDLL_CallAPI(GoString request, int refnum);

        /// <summary>
        /// API调用，异步等待返回
        /// </summary>
        /// <param name="request"></param>
        /// <param name="refnum">这个值必须唯一，系统使用引用计数</param>
        public static int CallAPI(string request, int refnum)
        {
            // refnum is passed through unchanged. It is the same int key that the APIResult_*
            // getters and APIResult_Destroy take.
            return WinDLL_CallAPI(CSharpStringToGoString(request), refnum);
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern void WinDLL_APIResult_Destroy(int refnum);

        /// <summary>
        /// 强制销毁资源，不推荐
        /// </summary>
        /// <param name="refnum"></param>
        public static void APIResult_Destroy(int refnum)
        {
            // Forwarded as is. This class does not track refnums, so callers decide when a result
            // is destroyed.
            WinDLL_APIResult_Destroy(refnum);
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern GoString WinDLL_APIResult_GetAllHeaders(int refnum);

        /// <summary>
        /// 以JSON格式获取全部HEADERS
        /// 返回的带有引号
        /// </summary>
        /// <param name="refnum"></param>
        /// <returns></returns>
        public static string APIResult_GetAllHeaders(int refnum)
        {
            // Freed after copying, as with every GoString returned to a string getter in this
            // class.
            return GoStringToCSharpString(WinDLL_APIResult_GetAllHeaders(refnum), true);
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern GoString WinDLL_APIResult_GetBody(int refnum);

        /// <summary>
        /// 获取API的返回值，带引号
        /// </summary>
        /// <param name="refnum"></param>
        /// <returns></returns>
        public static string APIResult_GetBody(int refnum)
        {
            // The body text is copied and its native buffer freed in one step.
            return GoStringToCSharpString(WinDLL_APIResult_GetBody(refnum), true);
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern int WinDLL_APIResult_GetCode(int refnum);

        /// <summary>
        /// 状态码
        /// </summary>
        /// <param name="refnum"></param>
        /// <returns></returns>
        public static int APIResult_GetCode(int refnum)
        {
            // The status code is a plain int, so there is nothing to free.
            return WinDLL_APIResult_GetCode(refnum);
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern GoString WinDLL_APIResult_GetError(int refnum);

        /// <summary>
        /// 获取内部错误
        /// </summary>
        /// <param name="refnum"></param>
        /// <returns></returns>
        public static string APIResult_GetError(int refnum)
        {
            // Freed after copying, like the other string getters keyed by refnum.
            return GoStringToCSharpString(WinDLL_APIResult_GetError(refnum), true);
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern GoString WinDLL_APIResult_GetErrorMsg(int refnum);

        public static string APIResult_GetErrorMsg(int refnum)
        {
            return GoStringToCSharpString(WinDLL_APIResult_GetErrorMsg(refnum), true);
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern GoString WinDLL_APIResult_GetHeader(int refnum, GoString param_name);

        /// <summary>
        /// Native char return values are passed through unchanged; callers must interpret the value
        /// themselves.
        /// </summary>
        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern char WinDLL_APIResult_IsDone(int refnum);

        public static char APIResult_IsDone(int refnum)
        {
            return WinDLL_APIResult_IsDone(refnum);
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern char WinDLL_APIResult_IsSuccessful(int refnum);

        public static char APIResult_IsSuccessful(int refnum)
        {
            return WinDLL_APIResult_IsSuccessful(refnum);
        }

        //-------------------------------------------------
        //       核心功能
        //-------------------------------------------------
        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern int WinDLL_UploadLog(GoString requestJson);

        /// <summary>
        /// 日志上传
        /// </summary>
        /// <param name="requestJson"></param>
        public static int UploadLog(string requestJson)
        {
            // The JSON request is sent as text, and the int result is returned unchanged.
            return WinDLL_UploadLog(CSharpStringToGoString(requestJson));
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern int WinDLL_OpenVPN(GoString config);

        /// <summary>
        /// 开启vpn连接
        /// </summary>
        /// <param name="config"></param>
        public static int OpenVPN(string config)
        {
            // The config string is converted just before the call, and the int result is returned
            // as is.
            return WinDLL_OpenVPN(CSharpStringToGoString(config));
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern void WinDLL_CloseVPN();

        /// <summary>
        /// 关闭vpn连接
        /// </summary>
        public static void CloseVPN()
        {
            // Takes no arguments and returns nothing, so callers get no status from it.
            WinDLL_CloseVPN();
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern void WinDLL_CloseVPNSync();

        /// <summary>
        /// 关闭vpn连接，关闭完成后返回
        /// </summary>
        public static void CloseVPNSync()
        {
            // Runs on the calling thread, so calling it from the UI thread holds that thread until
            // native code returns.
            WinDLL_CloseVPNSync();
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern int WinDLL_UpdateConfig(GoString config);

        /// <summary>
        /// 更新配置,传入json
        /// </summary>
        /// <param name="config"></param>
        public static int UpdateConfig(string config)
        {
            // The JSON config text goes out as a new GoString, and the returned int is not
            // interpreted here.
            return WinDLL_UpdateConfig(CSharpStringToGoString(config));
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern GoString WinDLL_GetNodeCountry();

        public static string GetNodeCountry()
        {
            // The country text returned by the library is copied and then freed.
            return GoStringToCSharpString(WinDLL_GetNodeCountry(), true);
        }

        /// <summary>
        /// fromAPI is an int, not a bool, and SaveNodeCountryList passes its caller's value
        /// straight through.
        /// </summary>
        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern void WinDLL_SetNodeCountryList(GoString nodeJson,int fromAPI);

        /// <summary>
        /// Paired with WinDLL_SetNodeCountryList. GetNodeCountryList reads the list back through
        /// it.
        /// </summary>
        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern GoString WinDLL_GetNodeCountryList();

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern int WinDLL_GetDNSPolicy();

        public static int GetDNSPolicy()
        {
            // The DNS policy is an opaque int here, and the get and set methods both pass it
            // unchanged.
            return WinDLL_GetDNSPolicy();
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern void WinDLL_SetDNSPolicy(int policy);

        public static void SetDNSPolicy(int policy)
        {
            WinDLL_SetDNSPolicy(policy);
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern char WinDLL_IsNetIPv6();

        public static char IsNetIPv6()
        {
            // The char is returned as is; this class does not convert it to bool.
            return WinDLL_IsNetIPv6();
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern char WinDLL_IsPPPoEIPv6Enable();

        public static char IsPPPoEIPv6Enable()
        {
            return WinDLL_IsPPPoEIPv6Enable();
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern GoString WinDLL_GetNetworkSettings();

        public static string GetNetworkSettings()
        {
            // The settings text is copied and then freed; its format is not parsed here.
            return GoStringToCSharpString(WinDLL_GetNetworkSettings(), true);
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern GoString WinDLL_DisableNetIPv6();

        public static string DisableNetIPv6()
        {
            // Returns the library's text result, copied and then freed like the other string
            // getters.
            return GoStringToCSharpString(WinDLL_DisableNetIPv6(), true);
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern void WinDLL_APIAgentResetData(GoString classify);

        public static void APIAgentResetData(string classify)
        {
            // classify is sent as text, and the call returns nothing to check.
            WinDLL_APIAgentResetData(CSharpStringToGoString(classify));
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern void WinDLL_CrashIt(int type);

        public static void CrashIt(int type)
        {
            // type is forwarded unchanged; no value is checked here.
            WinDLL_CrashIt(type);
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern void WinDLL_InternalPProfAllocMemoryOnHeap(int size);

        public static void InternalPProfAllocMemoryOnHeap(int size)
        {
            // size is an int passed straight through, while the matching free method takes no
            // size.
            WinDLL_InternalPProfAllocMemoryOnHeap(size);
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern void WinDLL_InternalPProfFreeMemoryAllocOnHeap();

        public static void InternalPProfFreeMemoryAllocOnHeap()
        {
            WinDLL_InternalPProfFreeMemoryAllocOnHeap();
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern void WinDLL_InternalPProfAllocMemoryOnStack();

        public static void InternalPProfAllocMemoryOnStack()
        {
            // The stack allocation and its free call take no arguments, unlike the heap pair.
            WinDLL_InternalPProfAllocMemoryOnStack();
        }

        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern void WinDLL_InternalPProfFreeMemoryAllocOnStack();

        public static void InternalPProfFreeMemoryAllocOnStack()
        {
            WinDLL_InternalPProfFreeMemoryAllocOnStack();
        }
        [DllImport("libwin.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern void WinDLL_SetLang(GoString LanguageName);


        /// <summary>
        /// Countries are lowercased in place before sending, so the caller's object is changed.
        /// </summary>
        public static void SaveNodeCountryList(Body_of_nodes_API data, int fromAPI)
        {
            // A null data or a null List skips the loop. Each item's Country must be non-null, or
            // ToLower throws here.
            if (data != null && data.List != null)
            {
                foreach (var item in data.List)
                {
                    // ToLower uses the current culture, so "US" becomes "us".
                    item.Country = item.Country.ToLower();
                }
            }

            // Serialized after lowercasing, so native code receives lowercase country text.
            string body = JsonUtils.ToJSON(data);
            // The list with IPs is sent first; the IPs are blanked afterwards so they do not
            // appear in the debug log, which also leaves the caller's items with empty Ip.
            WinDLL_SetNodeCountryList(CSharpStringToGoString(body),fromAPI);

            if (data != null && data.List != null)
            {
                foreach (var item in data.List)
                {
                    item.Ip = "";
                }
            }
            // Serialized again after the blanking and used only for the log line below.
            body = JsonUtils.ToJSON(data);
            LogHelper.WriteLog(LogLevel.DEBUG, $"NodeList {nameof(WinDLL_SetNodeCountryList)}：body = {body}");
        }

        /// <summary>
        /// May return null if the native body cannot be parsed; the result is re-serialized only
        /// for the debug log.
        /// </summary>
        public static SDKNodesData GetNodeCountryList()
        {
            // Copied and freed in one step, since this string is returned by a call.
            string body = GoStringToCSharpString(WinDLL_GetNodeCountryList(), true);
            var nodeList = JsonUtils.FromJSON<SDKNodesData>(body);
            body = JsonUtils.ToJSON(nodeList);
            LogHelper.WriteLog(LogLevel.DEBUG, $"NodeList {nameof(WinDLL_GetNodeCountryList)}：body = {body}");
            return nodeList;
        }

        // 语言设置
        public static void SetLanguage(string languageName)
        {
            // The log line is written before the native call, so it appears even when the call
            // throws.
            LogHelper.WriteLog(LogLevel.DEBUG,$"{nameof(WinDLL_SetLang)}: {languageName}");
            WinDLL_SetLang(CSharpStringToGoString(languageName));
        }

        // 语言设置
        public static void SetLanguage(System.Globalization.CultureInfo culture)
        {
            // A null culture is ignored. Otherwise its Name, such as "en-US", goes to the string
            // overload.
            if(culture != null)
            {
                SetLanguage(culture.Name);
            }
        }


    }

    //go的字符串类型
    public struct GoString
    {
        /// <summary>
        /// GoStringToCSharpString reads exactly len bytes from ptr, so len is a byte count, not a
        /// character count.
        /// </summary>
        public IntPtr ptr;
        /// <summary>
        /// The two fields keep their declaration order under the default sequential struct layout,
        /// and the native signatures receive them in that order.
        /// </summary>
        public int len;

        public GoString(IntPtr ptr, int len)
        {
            this.ptr = ptr;
            this.len = len;
        }
    }
}
