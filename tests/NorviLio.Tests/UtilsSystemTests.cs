/*
 * Exercises Utils helpers that reach the machine: current-user registry values, simple encryption,
 * folder copying, a single-instance mark and a named pipe, plus culture, display and hardware
 * helpers. Registry keys and temp folders get per-run Guid names and are removed at the end, so
 * repeated runs don't meet each other's data. The single-instance and pipe tests touch
 * process-wide state, which they release or gate so one test or suite copy doesn't see another's.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Win32;
using NorviLio.Model;
using Utils;
using Xunit;

namespace NorviLio.Tests
{
    public class UtilsSystemTests
    {
        [Fact]
        public void RegistryValueIsWrittenReadAndDeletedWhateverTheSubKeySpelling()
        {
            var name = "UtilsTest" + Guid.NewGuid().ToString("N");
            RegistryConfigHelper.SetValue(name, "stamp");
            // A value written with no subkey is found under a path whose separators are doubled,
            // however the literal is spelled.
            Assert.Equal("stamp", RegistryConfigHelper.GetValue(name, "", "SOFTWARE\\\\Lets\\\\"));
            Assert.Equal("stamp", RegistryConfigHelper.GetValue(name, "", "SOFTWARE\\" + @"\Lets\\"));
            RegistryConfigHelper.DeleteValue(name, @"SOFTWARE\\Lets\\");
            // With no default, a missing value gives null; with one, here true, the default comes
            // back.
            Assert.Null(RegistryConfigHelper.GetValue(name));
            Assert.Equal(true, RegistryConfigHelper.GetValue(name, true, "SOFTWARE\\\\Lets\\\\"));

            var parent = @"SOFTWARE\LetsUtilsTest\" + name + @"\";
            // A long written as String kind reads back as the text 1234, and a subkey given with a
            // trailing backslash is found without it.
            RegistryConfigHelper.SetValue("memory", 1234L, RegistryValueKind.String, Registry.CurrentUser, parent + @"(lets)\");
            Assert.Equal("1234", RegistryConfigHelper.GetValue("memory", "", Registry.CurrentUser, parent + "(lets)"));
            RegistryConfigHelper.DeleteSubKeyTree("(lets)", Registry.CurrentUser, parent);
            // Once the tree is gone, the read falls back to its default, the empty string.
            Assert.Equal("", RegistryConfigHelper.GetValue("memory", "", Registry.CurrentUser, parent + "(lets)"));
            RegistryConfigHelper.DeleteSubKeyTree(name, Registry.CurrentUser, @"SOFTWARE\LetsUtilsTest");
        }

        [Fact]
        public void EncryptedTextDecryptsAndUnreadableTextGivesEmpty()
        {
            var encrypted = EncryptionHelper.EncryptSimple("US");
            Assert.NotEqual("US", encrypted);
            Assert.Equal("US", EncryptionHelper.DecryptSimple(encrypted));
            // Text that isn't EncryptSimple output, whether plain or valid Base64 of zero bytes,
            // decrypts to the empty string instead of throwing.
            Assert.Equal("", EncryptionHelper.DecryptSimple("US"));
            Assert.Equal("", EncryptionHelper.DecryptSimple(Convert.ToBase64String(new byte[40])));
        }

        [Fact]
        public void FolderTreeIsCopiedOverExistingFiles()
        {
            var source = Path.Combine(Path.GetTempPath(), "UtilsCopy" + Guid.NewGuid().ToString("N"));
            var target = source + "-target";
            Directory.CreateDirectory(Path.Combine(source, "old", "deeper"));
            File.WriteAllText(Path.Combine(source, "a.log"), "backup");
            File.WriteAllText(Path.Combine(source, "old", "deeper", "b.log"), "deep");
            Directory.CreateDirectory(target);
            // The target already holds a.log with other content, so the assert below passes only
            // if the copy overwrites it.
            File.WriteAllText(Path.Combine(target, "a.log"), "new");
            try
            {
                // With the third argument true, the nested old and deeper folders must be copied
                // too.
                IOHelper.DirectoryCopy(source, target, true);
                Assert.Equal("backup", File.ReadAllText(Path.Combine(target, "a.log")));
                Assert.Equal("deep", File.ReadAllText(Path.Combine(target, "old", "deeper", "b.log")));
            }
            finally
            {
                Directory.Delete(source, true);
                Directory.Delete(target, true);
            }
        }

        [Fact]
        public async Task SecondWatcherIsToldThatOneRuns()
        {
            Assert.True(SingleInstance.SingleInstanceWatcher(false));
            try
            {
                // While the mark is held, a second call gets false whichever argument it passes.
                Assert.False(SingleInstance.SingleInstanceWatcher(false));
                Assert.False(SingleInstance.SingleInstanceWatcher(true));
            }
            finally
            {
                // Released in finally so a failed assert doesn't leave the mark for later tests.
                await SingleInstance.StopSingleInstanceWatcherAsync();
            }
            // A copy started only to reach a running one doesn't keep the mark.
            Assert.True(SingleInstance.SingleInstanceWatcher(true));
            Assert.True(SingleInstance.SingleInstanceWatcher(false));
            await SingleInstance.StopSingleInstanceWatcherAsync();
        }

        // Held while this process lives, as its receiver holds the pipe name (see below).
        private static TcpListener pipeGate;

        [Fact]
        public async Task LinkSentThroughThePipeReachesTheReceiver()
        {
            // Copies of these tests running at once share the pipe name: each waits until the copy
            // before it has ended, whose receiver listens as long as its process lives.
            pipeGate = new TcpListener(IPAddress.Loopback, 47117);
            // Retries up to 600 times, 100 ms apart, about a minute; if the 601st attempt fails,
            // its SocketException fails the test.
            for (int tries = 0; ; tries++)
            {
                try { pipeGate.Start(); break; }
                catch (SocketException) when (tries < 600) { await Task.Delay(100); }
            }
            // Under Mono a pipe is a socket file of that name in the temp folder, and a new server
            // replaces whatever another process bound there: one made and closed here leaves nobody
            // listening, whatever else runs on the machine.
            var pipeName = (string)typeof(NamedPipeHelper).GetField("PipeName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            new NamedPipeServerStream(pipeName, PipeDirection.In).Dispose();
            // With no receiver on the name, SendAsync reports false rather than throwing.
            Assert.False(await NamedPipeHelper.SendAsync("norvilio2://nobody-listens"));

            var received = new TaskCompletionSource<string>();
            // Subscribed before the receiver starts so no message arrives unseen; TrySetResult
            // keeps a second message from throwing.
            NamedPipeHelper.PipeResultCallBackEvent += (code, message) => received.TrySetResult(code + " " + message);
            // Not awaited, because the receiver keeps listening; the test goes on to send.
            _ = NamedPipeHelper.ReceiveAsync();
            Assert.True(await NamedPipeHelper.SendAsync("norvilio2://open?page=invite"));
            // The 5-second delay bounds the wait: if it wins, Assert.Same fails instead of the
            // test hanging.
            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(5000)));
            // The callback gets code 1 and the link exactly as sent.
            Assert.Equal("1 norvilio2://open?page=invite", await received.Task);
        }

        [Fact]
        public void LanguageCodeIsChosenForTheCulture()
        {
            // Traditional Chinese maps to zh-HK, Singapore Chinese to zh-CN, Russian to its bare
            // language code, and an unsupported culture such as de-DE to en-US.
            Assert.Equal("zh-HK", SystemEnvHelper.GetValidLangCode(new CultureInfo("zh-TW")));
            Assert.Equal("zh-CN", SystemEnvHelper.GetValidLangCode(new CultureInfo("zh-SG")));
            Assert.Equal("ru", SystemEnvHelper.GetValidLangCode(new CultureInfo("ru-RU")));
            Assert.Equal("en-US", SystemEnvHelper.GetValidLangCode(new CultureInfo("de-DE")));
        }

        [Fact]
        public void HoursOfADayOrMoreShowAsDays()
        {
            Assert.Equal("5", 5.ToDayHourDisplay());
            // Fewer than 24 hours show as the hour count, 5 as 5; 48 hours show as 2 days.
            Assert.Equal("2", 48.ToDayHourDisplay());
        }

        [Fact]
        public void FingerprintIsBuiltWhereHardwareCantBeRead()
        {
            var info = HardWareInfo.GetCurrentHardwareInfo();
            Assert.Equal(Environment.MachineName, info.MachineName);
            Assert.Contains(Environment.UserName, info.ToString());
            // Two reads compare equal, so the fingerprint is stable within a run.
            Assert.Equal(info, HardWareInfo.GetCurrentHardwareInfo());
        }
    }
}
