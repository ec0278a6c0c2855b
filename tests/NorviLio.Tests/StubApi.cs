using System.Runtime.InteropServices;
using System.Text;
using NorviLio.Helpers;

namespace NorviLio.Tests
{
    /// <summary>
    /// Sets the libwin stand-in's reply to an API call through its test-only export; a request with no
    /// reply set goes unanswered, as an unreachable server's would.
    /// </summary>
    static class StubApi
    {
        [DllImport("libwin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void StubAPI_SetReply(GoString methodAndPath, int code, GoString body);

        public static GoString Go(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            var ptr = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, ptr, bytes.Length);
            return new GoString(ptr, bytes.Length);
        }

        public static string Url(string path) => $"/{AppEnvHelper.GetAppEnv().ApiVersion}{path}";

        public static void Reply(string method, string path, int code, string body) => StubAPI_SetReply(Go($"{method} {Url(path)}"), code, Go(body));
    }
}
