/*
 * Sets up Sentry error reporting for the app and sends WPF dispatcher exceptions to it, with an
 * optional minimum interval between captures for each exception type. Init must run once with the
 * App so that the handler gets attached. The handler asks ShouldCaptureException, which reads and
 * updates the two static dictionaries keyed by exception type.
 */
using NorviLio.ViewModel;
using Sentry;
using System;
using System.Collections.Generic;
using NorviLio;
using System.Windows.Threading;

namespace NorviLio.Service
{
    public class SentryService
    {
        static Dictionary<Type, DateTime> _lastLoggedDateForExceptions = new Dictionary<Type, DateTime>();
        /// <summary>
        /// 不同异常类型的最小record间隔
        /// </summary>
        private static readonly Dictionary<Type, TimeSpan> _exceptionLogLimits = new Dictionary<Type, TimeSpan>();

        public static void Init(App app)
        {
            Helpers.AppEnvHelper.AppEnv env = Helpers.AppEnvHelper.GetAppEnv();
            string dsn = env.SentryDSN;

            SentrySdk.Init(options =>
            {
                // A Sentry Data Source Name (DSN) is required.
                // See https://docs.sentry.io/product/sentry-basics/dsn-explainer/
                // You can set it in the SENTRY_DSN environment variable, or you can set it in code here.
                options.Dsn = dsn;
                options.AutoSessionTracking = true;
                options.IsGlobalModeEnabled = false; // 使用局部作用域
                // Each outgoing event is stamped with the GID and RID of the MainViewModel
                // singleton, read at send time so later changes show up.
                options.SetBeforeSend((ev, hint) =>
                {
                    ev.User.Id = MainViewModel.Instance.GID;
                    ev.User.Username = MainViewModel.Instance.RID;
                    return ev;
                });
                // Stage builds trace every transaction, and other environments sample 30 percent.
                options.TracesSampleRate = env.IsStageEnv ? 1.0 : 0.3;// 开发1.0，生产0.3
            });

            app.DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        private static void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (ShouldCaptureException(e.Exception))
            {
                Sentry.SentrySdk.CaptureException(e.Exception);
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, $"{e.Exception.GetType().Name} captured by Sentry: {e.Exception}");
            }
            else
            {
                // 记录日志而不发送到 Sentry
                Utils.LogHelper.WriteLog(Utils.LogLevel.INFO, $"{e.Exception.GetType().Name} occurred but already captured by Sentry today.");
            }
            // Marking the exception handled keeps the dispatcher from ending the app, whether or
            // not Sentry received it.
            e.Handled = true;
        }

        static bool ShouldCaptureException(Exception exception)
        {
            var exType = exception.GetType();
            // A type with no configured interval is captured every time.
            if (!_exceptionLogLimits.TryGetValue(exType, out TimeSpan limit))
            {
                // 不在_exceptionLogLimits的异常类型，捕获异常并记录详细日志
                return true;
            }

            var now = DateTime.Now;
            if (_lastLoggedDateForExceptions.TryGetValue(exType, out DateTime lastLog))
            {
                // The timestamp is updated only on capture: with a one-hour limit, a capture at
                // 10:00 suppresses one at 10:30 and lets 11:05 through, which becomes the new
                // mark.
                if (now - lastLog < limit)
                {
                    return false;
                }
            }
            _lastLoggedDateForExceptions[exType] = now;
            return true;
        }
    }
}
