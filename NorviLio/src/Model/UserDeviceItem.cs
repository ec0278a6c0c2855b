/*
 * Describes one card in the user's device list: either a bound device (GID not zero) or a
 * placeholder slot (GID zero). Read-only derived properties choose the icon letter, colour, button
 * style and title from GID, Is_mobile, ShowIndex and IsCurrentDevice. CompareTo orders cards as
 * current device first, then other bound devices with mobile ones ahead, then placeholders.
 * ShowIndex and IsCurrentDevice are the only properties that raise change notifications; derived
 * values such as IsLocked or ShowTitle are not announced separately.
 */
using System;
using NorviLio.Properties;
using Newtonsoft.Json;

namespace NorviLio.Model
{
    /// <summary>
    /// NorviLio 用户的设备明细
    /// 说明：
    /// UserDeviceItem 数据来源于探针硬件和请求 API 接口，没有进行合并；
    /// </summary>
    public class UserDeviceItem : NorviLio.ViewModel.NotifyObject, IComparable<UserDeviceItem>
    {
        /// <summary>
        /// 设备解绑 id
        /// </summary>
        [JsonProperty("gid")]
        public int GID { set; get; }

        /// <summary>
        /// 设备名-与硬件设备探测无关
        /// </summary>
        [JsonProperty("alias")]
        public string Alias { set; get; }

        /// <summary>
        /// 操作系统 linux|window|macos|iOS|android
        /// </summary>
        [JsonProperty("platform")]
        public string Platform { set; get; }

        /// <summary>
        /// 是否是移动设备
        /// </summary>
        [JsonProperty("is_mobile")]
        public bool Is_mobile { get; set; }

        /// <summary>
        /// Position in the list; a value of 2 or more makes a placeholder a locked slot, so indexes
        /// 0 and 1 are never locked.
        /// </summary>
        private int _showIndex = 0;

        /// <summary>
        /// 默认顺序
        /// </summary>
        public int ShowIndex
        {
            get => _showIndex;
            set
            {
                if (_showIndex != value)
                {
                    _showIndex = value;
                    // Only ShowIndex itself is announced, even though IsLocked, DisplayIconText,
                    // DisplayIconColor and ShowTitle depend on it.
                    RaisePropertyChanged(nameof(ShowIndex));
                }
            }
        }

        private bool _isCurrentDevice;

        /// <summary>
        /// 是否是当前的设备
        /// </summary>
        public bool IsCurrentDevice
        {
            set
            {
                if (_isCurrentDevice != value)
                {
                    _isCurrentDevice = value;
                    // ItemStyle, IsCanRemove and ShowTitle depend on this flag but receive no
                    // notification of their own.
                    RaisePropertyChanged(nameof(IsCurrentDevice));
                }
            }
            get => _isCurrentDevice;
        }

        /// <summary>
        /// 是否是真实的设备数据
        /// </summary>
        public bool Is_real_device => GID != 0;

        /// <summary>
        /// 是否是已锁定的坑位
        /// </summary>
        public bool IsLocked => this.ShowIndex >= 2;

        /// <summary>
        /// 是否可解绑
        /// </summary>
        public bool IsCanRemove => this.Is_real_device && !this.IsCurrentDevice;

        /// <summary>
        /// 前端对应显示图标
        /// </summary>
        public string DisplayIconText
        {
            get
            {
                //真实设备
                if (this.Is_real_device)
                {
                    // Four cases in all: bound mobile gives J, other bound devices I, a
                    // placeholder with ShowIndex 2 or more L, a lower placeholder K.
                    return this.Is_mobile ? "J" : "I";
                }
                else
                {
                    //IsLocked true 解锁的仓位 false 虚拟设备
                    return this.IsLocked ? "L" : "K";
                }
            }
        }

        /// <summary>
        /// 按钮颜色
        /// </summary>
        public System.Windows.Media.Brush DisplayIconColor
        {
            // Only a locked placeholder gets the second colour; e.g. GID 0 with ShowIndex 3 takes
            // #1A000000, while GID 0 with ShowIndex 1 gets the same colour as a bound device.
            get
            {
                //真实设备 or 未绑定的坑位
                if (this.Is_real_device || !this.IsLocked)//过滤出虚拟坑位来显示不同颜色
                {
                    // A new BrushConverter and brush are created on every read.
                    return (System.Windows.Media.SolidColorBrush)(new System.Windows.Media.BrushConverter().ConvertFrom("#1064D1"));
                }
                else
                {
                    return (System.Windows.Media.SolidColorBrush)(new System.Windows.Media.BrushConverter().ConvertFrom("#1A000000"));
                }
            }
        }

        /// <summary>
        /// 按钮的样式
        /// </summary>
        [JsonIgnore]
        public System.Windows.Style ItemStyle
        {
            get
            {
                // Returns null when there is no running Application; FindResource throws if the
                // named style is missing from the resources.
                if (this.IsCurrentDevice)
                {
                    return System.Windows.Application.Current?.FindResource("LetsButtonCurrentDeviceStyle") as System.Windows.Style;
                }
                else
                {
                    return System.Windows.Application.Current?.FindResource("LetsButtonWhiteStyle") as System.Windows.Style;
                }
            }
        }

        /// <summary>
        /// 最终显示的标题
        /// </summary>
        public string ShowTitle
        {
            // For a bound, non-current device with Alias "Office", KEY_DEVICE_CARD_TITLE is
            // formatted with "Office"; with an empty Alias, KEY_DEVICE_CARD_TITLE_1 is returned
            // unformatted.
            get
            {
                //真实设备
                if (this.Is_real_device)
                {
                    if (this.IsCurrentDevice)
                    {
                        // The current device shows the local-device label instead of its Alias.
                        return string.Format(Resources.KEY_DEVICE_CARD_TITLE, Resources.KEY_DEVICE_STATUS_LOCAL);
                    }
                    else
                    {
                        //无名称时显示默认标题
                        if (string.IsNullOrEmpty(this.Alias))
                        {
                            return Resources.KEY_DEVICE_CARD_TITLE_1;
                        }
                        return string.Format(Resources.KEY_DEVICE_CARD_TITLE, this.Alias);
                    }
                }
                else //虚拟设备
                {
                    // Placeholders never use Alias: ShowIndex 2 or more gives the unlock-position
                    // label, lower indexes the unbound label.
                    if (this.IsLocked)
                    {
                        return string.Format(Resources.KEY_DEVICE_CARD_TITLE, Resources.KEY_DEVICE_STATUS_UNLOCK_POSITION);
                    }
                    return string.Format(Resources.KEY_DEVICE_CARD_TITLE, Resources.KEY_DEVICE_STATUS_UNBUND);
                }
            }
        }

        /// <summary>
        /// ShowIndex, Alias and Platform play no part in the order; only IsCurrentDevice, GID and
        /// Is_mobile do.
        /// </summary>
        public int CompareTo(UserDeviceItem other)
        {
            //本机排在最前面，并且不受平台 平板 手机 影响
            if (this._isCurrentDevice)
            {
                // Checked before anything about other, so the current device sorts first whether
                // or not it is bound or mobile.
                return -1;
            }
            if (other._isCurrentDevice)
            {
                return 1;
            }

            //已激活 排序靠前
            if (this.Is_real_device && !other.Is_real_device)

            {
                // A bound device precedes a placeholder, e.g. GID 12 against GID 0 returns -1.
                return -1;
            }
            else if (!this.Is_real_device && other.Is_real_device)
            {
                return 1;
            }

            //如果是真实设备，则移动设备靠前
            if (this.Is_real_device && other.Is_real_device)
            {
                // Between two bound devices only Is_mobile matters; a mobile device against a
                // desktop returns -1.
                if (this.Is_mobile && !other.Is_mobile)
                {
                    return -1;
                }
                else if (!this.Is_mobile && other.Is_mobile)
                {
                    return 1;
                }
            }

            // Equal keys, such as two placeholders, return 0, leaving their relative order to
            // whichever sort uses this comparison.
            return 0;
        }
    }
}
