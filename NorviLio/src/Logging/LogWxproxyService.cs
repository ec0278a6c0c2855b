/*
 * Builds log lines for the Wxproxy component: initialization, exceptions, cache reads and saves,
 * start and stop, and account and node updates. Each static method places its string arguments
 * into one fixed template and returns it; stopWxProxy takes no arguments and returns a literal.
 */
using Demo;
using System;

namespace NorviLio.Logging {
    public class LogWxproxyService {
        //---Wxproxy LoggingEvents-----------------------------------------------------------------
        public static String wxproxyInit(String initConfig, String result) {
            return String.Format("Wxproxy initConfig={0} Result={1}", initConfig, result);
        }
        public static String wxproxyException(String operate, String exceptionMsg) {
            return String.Format("Wxproxy Exception, operate={0}, errorMsg={1}", operate, exceptionMsg);
        }

        public static String wxproxyReadCache(String fileName, String readResult) {
            return String.Format("Wxproxy Callback ReadCache, ReadFileName={0}, ReadResult={1}", fileName, readResult);
        }

        public static String wxproxySaveCache(String fileName, String saveResult) {
            return String.Format("Wxproxy Callback SaveCache, SaveFileName={0}, SaveResult={1}", fileName, saveResult);
        }
        /// <summary>
        /// The dns argument is printed under the label fakeDns, so log searches for this value must
        /// use that label.
        /// </summary>
        public static String startWxProxy(String address, String dns) {
            return String.Format("Wxproxy start, address={0}, fakeDns={1}", address, dns);
        }
        public static String stopWxProxy() {
            return "Wxproxy stop";
        }
        public static String updateAccount(String gid, String rid) {
            return String.Format("WsproxyUpdateAccount, gid={0}, rid={1}", gid, rid);
        }

        /// <summary>
        /// nodes is inserted whole, so a long node list makes the entire line long; no truncation
        /// is done.
        /// </summary>
        public static String updateNodes(String isFromApi, String nodes, String result) {
            return String.Format("WsproxyUpdateNodes, isFromApi={0}, nodes={1}, result={2}", isFromApi, nodes, result);
        }
    }
}
