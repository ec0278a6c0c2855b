/*
 * Formats VPN service log lines for state transitions, config reloads and start results, each as a
 * static method returning the filled template.
 */
using System;
using System.Linq;

namespace NorviLio.Logging {
    public class LogVpnService {

        /// <summary>
        /// Five values go into one line in the order before, after, reconnect flag, error code,
        /// error message; a null error code or message prints as empty text.
        /// </summary>
        public static String serviceStateChanged(String stateBefore, String stateAfter, String isReconnecting, String errorCode, String errorMessage) {
            return String.Format("VPN State changed from state={0} to new state ={1}, isReconnecting={2}, error_code={3}, errorMessage={4}", stateBefore, stateAfter, isReconnecting, errorCode, errorMessage);
        }

        public static String reloadVpnConfig(String startingParameters) {
            return String.Format("Reload VPN Config, starting parameters={0}", startingParameters);
        }

        public static String reloadVpnConfigStatus(String status, String error) {
            return String.Format("Reload VPN Config status={0}, error={1}", status, error);
        }

        public static String startVpnResult(String succeded, String state) {
            return String.Format("succeeded={0}, error={1}", succeded, state);
        }

    }
}
