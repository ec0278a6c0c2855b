/*
 * Implements the logging interface by passing the level, the message and an optional exception
 * straight to the static LogHelper.
 */
using NorviLio.Interface;
using System;
using Utils;

namespace NorviLio.Service
{
    public class LogService:ILogService
    {
        public void WriteLog(LogLevel logLevel, string info)
        {
            LogHelper.WriteLog(logLevel, info);
        }


        public void WriteLog(LogLevel logLevel, string info, System.Exception ex)
        {
            LogHelper.WriteLog(logLevel, info, ex);
        }
    }
}
