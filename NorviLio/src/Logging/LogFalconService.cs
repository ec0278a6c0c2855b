/*
 * Formats log lines for the falcon SDK: memory readings, event callbacks, start and stop results,
 * link info, deal outcomes, state changes and the log level. Each method takes preformatted
 * strings, places them into a fixed template with String.Format and returns the line without
 * storing anything.
 */
using System;

namespace NorviLio.Logging {
    public class LogFalconService {
        //---Falcon LoggingEvents-----------------------------------------------------------------

        public static String falconMemoryUsage(String memoryUsage) {
            return String.Format("SDK getMemInfo = {0}", memoryUsage);
        }
        public static String sdkEventCallback(String classify, String info) {
            return String.Format("SDK Event Callback, classify:{0}, info:{1}", classify, info);
        }

        /// <summary>
        /// isStartConfig is printed verbatim after Start=, so a flag must be turned into text by
        /// the caller; for example, passing "True" gives falcon Start=True.
        /// </summary>
        public static String falconStart(String isStartConfig, String startParameters, String result) {
            return String.Format("falcon Start={0}, Parameters={1}, Result:{2}", isStartConfig, startParameters, result);
        }

        public static String falconLinkInfo(String linkInfo) {
            return String.Format("falcon Link Info, info={0}", linkInfo);
        }
        public static String falconStop(String result) {
            return String.Format("falcon stop, Result:{0}", result);
        }

        public static String falconDealFailed(String state, String json) {
            return String.Format("falcon callback onDealFailed State={0} JsonStr={1}", state, json);
        }
        public static String falconDealSucceed(String state, String json) {
            return String.Format("falcon callback onDealSucceed State={0} JsonStr={1}", state, json);
        }
        /// <summary>
        /// The current state comes first in the text and the old state second, matching the
        /// parameter order, so callers must pass the arguments in that order.
        /// </summary>
        public static String falconStateChange(String currentState, String oldState) {
            return String.Format("falcon callback onStateChanged CurrentState={0} OldState={1}", currentState, oldState);
        }
        public static String currentLogLevel(String logLevel) {
            return String.Format("falcon Log level: {0}", logLevel);
        }
    }
}
