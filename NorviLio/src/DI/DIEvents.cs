/*
 * Holds string constants used as event names, grouped in regions, plus process-wide nullable
 * timestamps named for an install, a VPN link start, a crash link close and the invitee screen.
 * Every member is const or static and the class is abstract, so callers use it by type name and
 * never create an instance. The timestamps start out null and are shared by every reader and
 * writer.
 */
using EltaTia;
using System;

namespace NorviLio.DI
{
    public abstract class DIEvents
    {
        #region App停留时间
        /// <summary>
        /// Assigning the value it already holds leaves the field as it is; any other value, null
        /// included, replaces it.
        /// </summary>
        public static DateTime? AppInstalledTime 
        {
            get 
            {
                return _appInstalledTime;
            }
            set 
            {
                if (_appInstalledTime != value)
                {
                    _appInstalledTime = value;
                }
            } 
        }
        private static DateTime? _appInstalledTime;
        /// <summary>
        /// App安装成功
        /// </summary>
        public const string App_Installed = "Installed";
        #endregion

        #region Dialog
        /// <summary>
        /// These two values are lower case with underscores, unlike most names here, so senders
        /// should use the constants rather than retype the text.
        /// </summary>
        public const string API_Dialog = "api_dialog";
        public const string APP_Dialog = "app_dialog";
        #endregion


        #region 邀约获得点数
        public const string App_Invited = "Invited";
        #endregion

        #region VPN 连接
        /// <summary>
        /// The values drop the VPN_ prefix of the constant names, so the event sent reads
        /// "Link_Start", not "VPN_Link_Start".
        /// </summary>
        public const string VPN_Btn_Link = "Btn_Link";
        public const string VPN_Link_Start = "Link_Start";
        public const string VPN_Link_Success = "Link_Success";
        public const string VPN_Link_Success_First = "Link_Success_First";
        public const string VPN_Link_Error = "Link_Error";
        public const string VPN_Link_Closed = "Link_Closed";
        public const string VPN_Link_Btn_ChangeDNS = "Btn_ChangeDNS";
        #endregion

        #region VPN保护后打开
        /// <summary>
        /// Static slots: a time set on one path stays visible to every later reader until some
        /// caller overwrites it or sets it back to null.
        /// </summary>
        public static DateTime? VPNLinkStartTime
        {
            get
            {
                return _vpnLinkStartTime;
            }
            set
            {
                if (_vpnLinkStartTime != value)
                {
                    _vpnLinkStartTime = value;
                }
            }
        }
        private static DateTime? _vpnLinkStartTime;

        public static DateTime? VpnCrashLinkCloseTime
        {
            get
            {
                return _vpnCrashLinkCloseTime;
            }
            set
            {
                if (_vpnCrashLinkCloseTime != value)
                {
                    _vpnCrashLinkCloseTime = value;
                }
            }
        }
        private static DateTime? _vpnCrashLinkCloseTime;
        #endregion

        #region Main Screen
        /// <summary>
        /// The sent value "user_engagement" differs from the constant name, so search by value when
        /// tracing this event.
        /// </summary>
        public const string APP_Alive = "user_engagement";
        #endregion

        #region 启动时间(毫秒)
        /// <summary>
        /// These values also differ from their constant names; a value search finds the senders.
        /// </summary>
        public const string APP_Enter_StartWindow = "Check_InitWindows_Result";
        public const string APP_Ready_Enter_MainWindow = "Check_NetworkSDK_Result";
        #endregion

        #region 邀约用语停留时间
        public const string Invitee_Btn_Invitee = "Btn_Invitee";
        public const string Invitee_Copy_Invitee = "Copy_Invitee";

        public static DateTime? ScreenInviteeStartTime
        {
            get
            {
                return _screenInviteeStartTime;
            }
            set
            {
                if (_screenInviteeStartTime != value)
                {
                    _screenInviteeStartTime = value;
                }
            }
        }
        private static DateTime? _screenInviteeStartTime;
        #endregion

        #region 主页面打开
        /// <summary>
        /// The screen constants use their own names as values.
        /// </summary>
        public const string Screen_Main = "Screen_Main";
        #endregion

        #region 购买页面打开
        public const string Screen_Purchase = "Screen_Purchase";
        #endregion

        #region 邀约页面打开
        public const string Screen_Invitee = "Screen_Invitee";
        #endregion

        #region 登录成功
        public const string API_Success_Login = "API_Success_Login";
        #endregion

        #region 登录失败
        public const string API_Error_Login = "API_Error_Login";
        #endregion
    }


}
