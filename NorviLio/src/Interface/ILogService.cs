/*
 * Writes a log line at a level, optionally with the exception that goes with it.
 */
using System;
using Utils;

namespace NorviLio.Interface
{
    public interface ILogService
    {
        void WriteLog(LogLevel logLevel, string info);

        void WriteLog(LogLevel logLevel, string info, Exception ex);
    }
}
