/*
 * Produces log text for UI events: app start, opened links, the visible view, third-party SDK
 * results, device tokens, start clicks and errors. Every method is static and returns a string
 * built from its arguments, except startButtonClicked, which returns a constant.
 */
using Demo;
using System;

namespace NorviLio.Logging {
    public class LogUiService {
        public static String appStart(String os, String versionName, String language) {
            return String.Format("App Start: OS={0} VersionName={1} Language={2}", os, versionName, language);
        }
        public static String onOpenUrl(String urlToOpen) {
            return String.Format("open url, url={0}", urlToOpen);
        }

        public static String onViewShow(String viewName) {
            return String.Format("Current Active View = {0}", viewName);
        }

        public static String appThirdPartySDK(String sdk, String option, String result) {
            return String.Format("App Third_Party SDK={0} Option={1} Result={2}", sdk, option, result);
        }

        public static String logDeviceToken(String sdk, String option, String result) {
            return String.Format("App Third_Party SDK={0} Option={1} Result={2}", sdk, option, result);
        }

        /// <summary>
        /// Takes no input and always returns the same literal, so every click logs identical text.
        /// </summary>
        public static String startButtonClicked() {
            return "App clicked on start button";
        }

        public static String appError(String error) {
            return String.Format("App Error={0}", error);
        }

    }
}
