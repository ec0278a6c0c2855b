/*
 * Turns API agent events into one-line log messages. Each static method slots its string arguments
 * into a fixed format string and returns the result, with no state kept between calls. Callers
 * pass values already converted to text, so any formatting of numbers or objects happens before
 * the call. The callback methods label their text with a falconApi prefix, while the rest use
 * ApiAgent, which matters when searching logs.
 */
using Demo;
using System;

namespace NorviLio.Logging {
    public class LogApiAgentService {
        //---ApiAgent LoggingEvents-----------------------------------------------------------------
        public static String agentInit(String param, String result) {
            return String.Format("ApiAgent SDK Init Params={0} Result={1}", param, result);
        }
        public static String warmApi(String param, String result) {
            return String.Format("ApiAgent WarmApi Params={0} Result={1}", param, result);
        }

        public static String onCrash(String crashInfo) {
            return String.Format("falconApi Callback Crash, info={0}", crashInfo);
        }
        public static String onUpdateRid(String gid, String rid) {
            return String.Format("falconApi Callback UpdateRid, Gid={0}, Rid={1}", gid, rid);
        }

        public static String onIDConflict(String gid, String rid) {
            return String.Format("falconApi Callback IDConflict, Gid={0}, Rid={1}", gid, rid);
        }

        public static String agentOperate(String message) {
            return String.Format("ApiAgent to {0}", message);
        }
        public static String agentException(String exceptionMsg) {
            return String.Format("ApiAgent Exception={0}", exceptionMsg);
        }

        /// <summary>
        /// Nothing is escaped: a null argument prints as empty text, and braces inside a value
        /// appear as they are, since only the format string is parsed.
        /// </summary>
        public static String agentRequest(String func, String request, String body) {
            return String.Format("ApiAgent Request Func={0} Request={1} Body={2}", func, request, body);
        }

        public static String agentResponse(String func, String result, String resultBody, String resultError, String resultCode) {
            return String.Format("ApiAgent Response Func={0} Result={1} ResultBody={2} ResultError={3} ResultCode={4}", func, result, resultBody, resultError, resultCode);
        }
    }
}
