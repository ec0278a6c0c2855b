/*
 * Builds the log lines for app-level events such as launch, VPN start and stop, link redirection
 * and node updates. Each static method is a pure function over its string arguments: it fills them
 * into a fixed template and returns the text, so the caller decides where the line is written.
 */
using Demo;
using System;

namespace NorviLio.Logging {
    public class LogAppService {
        public static String onAppLaunch(String operationSystem, String appVersion) {
            return String.Format("Application started, os={0}, version={1}", operationSystem, appVersion);
        }

        public static String onStartVpn(String action) {
            return String.Format("start vpn, action={0}", action);
        }

        public static String onStopVpn(String action) {
            return String.Format("stop vpn, action={0}", action);
        }

        public static String dialogUrlRedirection(String url) {
            return String.Format("Redirecting link with web url with url: {0}", url);
        }

        public static String dialogUrlSchemeRedirection(String url) {
            return String.Format("Redirecting link with url scheme with url: {0}", url);
        }

        /// <summary>
        /// All six values arrive as text and are printed in order under their labels, so the caller
        /// must convert versions and the country list to strings first.
        /// </summary>
        public static String updateNodeInfo(String fromAPI, String nodeVersion, String cachedNodeVersion, String buildInProjectVersionCode, String projectVersionCode, String availableCountries) {
            return String.Format("update node info, fromAPI={0} nodeVersion={1} cachedNodeVersion={2} buildInProjectVersionCode={3} projectVersionCode={4}, availableCountries={5}", fromAPI, nodeVersion, cachedNodeVersion, buildInProjectVersionCode, projectVersionCode, availableCountries);
        }

        public static String serviceException(String message) {
            return String.Format("Service Exception={0}", message);
        }

    }
}
