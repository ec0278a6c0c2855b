/*
 * Checks the Utils logging helper's level filter on both of its outputs, the log file and the
 * write callback, then level parsing from server text and a JSON round trip. The logging test
 * changes static LogHelper settings that every caller in the process shares, so it puts the
 * callback and the level back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Utils;
using Xunit;

namespace NorviLio.Tests
{
    public class UtilsLoggingTests
    {
        [Fact]
        public void LinesAtOrAboveTheLevelAreWrittenAndHandedOn()
        {
            var handed = new List<string>();
            LogHelper.IsSupportLog4netLogger = true;
            LogHelper.Log4netLoggerFilter = null;
            // With the level at WARN, only the ERROR and WARN lines should pass, as the asserts
            // below check.
            LogHelper.UpdateLog4NetLevel(LogLevel.WARN);
            LogHelper.OnWriteLogDelegate = (level, info, ex) => handed.Add(level + ":" + info);
            try
            {
                // A fresh mark keeps lines left in the log file by earlier runs from satisfying
                // the asserts.
                var mark = Guid.NewGuid().ToString("N");
                LogHelper.WriteLog(LogLevel.ERROR, "error " + mark);
                LogHelper.WriteLog(LogLevel.WARN, "warn " + mark);
                LogHelper.WriteLog(LogLevel.INFO, "info " + mark);
                LogHelper.Dispose();

                // The INFO line is also missing from the callback, and the other two arrive in the
                // order they were written.
                Assert.Equal(new[] { "ERROR:error " + mark, "WARN:warn " + mark }, handed);
                var text = File.ReadAllText(Path.Combine(LogHelper.LogFolder, "NorviLio.log"));
                Assert.Contains("error " + mark, text);
                Assert.Contains("warn " + mark, text);
                Assert.DoesNotContain("info " + mark, text);
            }
            finally
            {
                LogHelper.OnWriteLogDelegate = null;
                LogHelper.UpdateLog4NetLevel(LogLevel.INFO);
            }
        }

        [Fact]
        public void LevelFromServerTextFallsBackWhenUnknown()
        {
            Assert.Equal(LogLevel.DEBUG, LogLevelExtensions.ParsefromServerData(LogLevel.ERROR, "debug"));
            // Surrounding spaces and letter case don't matter; unknown or empty text gives back
            // the first argument, here ERROR.
            Assert.Equal(LogLevel.WARN, LogLevelExtensions.ParsefromServerData(LogLevel.ERROR, " WARN "));
            Assert.Equal(LogLevel.ERROR, LogLevelExtensions.ParsefromServerData(LogLevel.ERROR, "loud"));
            Assert.Equal(LogLevel.ERROR, LogLevelExtensions.ParsefromServerData(LogLevel.ERROR, ""));
        }

        private class Sample
        {
            public string Name { get; set; }
            public List<int> Values { get; set; }
        }

        [Fact]
        public void JsonReadsBackAndBadTextGivesNull()
        {
            var json = JsonUtils.ToJSON(new Sample { Name = "node", Values = new List<int> { 1, 2 } });
            var back = JsonUtils.FromJSON<Sample>(json);
            Assert.Equal("node", back.Name);
            Assert.Equal(new[] { 1, 2 }, back.Values);
            // Malformed and empty text both give null rather than an exception.
            Assert.Null(JsonUtils.FromJSON<Sample>("{not json"));
            Assert.Null(JsonUtils.FromJSON<Sample>(""));
        }
    }
}
