using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;

namespace Utils
{
    /// <summary>
    /// Hands a text (a link) from a second copy of the program to the running one, over a named
    /// pipe on this machine.
    /// </summary>
    public static class NamedPipeHelper
    {
        public const int CodeReceived = 1;
        public const int CodeFailed = -1;
        private const string PipeName = "NorviLio.NamedPipe";
        private const int ConnectTimeoutMilliseconds = 3000;

        /// <summary>
        /// Raised with CodeReceived and the text a sender wrote, or with CodeFailed and the error.
        /// </summary>
        public static event Action<int, string> PipeResultCallBackEvent;

        /// <summary>
        /// True when the text was written to a listening ReceiveAsync.
        /// </summary>
        public static async Task<bool> SendAsync(string text)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", PipeName, PipeDirection.Out, PipeOptions.Asynchronous))
                {
                    await client.ConnectAsync(ConnectTimeoutMilliseconds);
                    var data = Encoding.UTF8.GetBytes(text ?? string.Empty);
                    await client.WriteAsync(data, 0, data.Length);
                    await client.FlushAsync();
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, "NamedPipeHelper.SendAsync failed", ex);
                return false;
            }
        }

        /// <summary>
        /// Listens for senders for as long as the program runs, one at a time, and raises
        /// PipeResultCallBackEvent with what each one wrote.
        /// </summary>
        public static async Task ReceiveAsync()
        {
            while (true)
            {
                try
                {
                    using (var server = new NamedPipeServerStream(PipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        await server.WaitForConnectionAsync();
                        string text;
                        using (var reader = new StreamReader(server, Encoding.UTF8))
                        {
                            text = await reader.ReadToEndAsync();
                        }
                        PipeResultCallBackEvent?.Invoke(CodeReceived, text);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(LogLevel.ERROR, "NamedPipeHelper.ReceiveAsync failed", ex);
                    PipeResultCallBackEvent?.Invoke(CodeFailed, ex.Message);
                    await Task.Delay(1000);
                }
            }
        }
    }
}
