/*
 * Turns a collection of menu entries into a styled context menu placed below a button, and
 * supplies an entry type that carries caption, icon, state and an optional action. Whenever
 * MenuItems is assigned, the change callback drops the old menu and builds a new one, with one
 * MenuItem per entry and a separator before each entry marked as a group start. Each MenuItem
 * keeps its entry in Tag. A click hands the MenuItem back to the entry's ExcuteItem, which runs
 * the entry's action or, when it has none, shows a dialog naming the item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Utils;
using NorviLio.Logging;

using NorviLio.Service;
using NorviLio.View.Converters;
using NorviLio.ViewModel;

namespace NorviLio.View.Controls
{
    public class MainMenuButton : Button
    {
        /// <summary>
        /// Assigned in the static constructor, so it is registered before any instance is built.
        /// </summary>
        public static readonly DependencyProperty MenuItemsProperty;

        static MainMenuButton()
        {
            MenuItemsProperty = DependencyProperty.Register("MenuItems", typeof(ObservableCollection<IMenuItem>), typeof(MainMenuButton), new PropertyMetadata(null, MenuItemsChanged));
        }

        public ObservableCollection<IMenuItem> MenuItems
        {
            get
            {
                return (ObservableCollection<IMenuItem>)base.GetValue(MenuItemsProperty);
            }
            set
            {
                base.SetValue(MenuItemsProperty, value);
            }
        }

        /// <summary>
        /// Only assigning a new collection rebuilds the menu: adding or removing items in the
        /// current collection raises no property change here, so those edits are not shown until
        /// MenuItems is set again. Entry values are copied into each MenuItem at build time.
        /// </summary>
        private static void MenuItemsChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                MainMenuButton menuButton;
                if (dpObj is MainMenuButton) menuButton = dpObj as MainMenuButton;
                else
                {
                    return;
                }
                ContextMenu contextMenu = new ContextMenu
                {
                    Style = System.Windows.Application.Current?.FindResource("LetsContextMenu") as Style,
                };
                // The new menu replaces the old one before the null check, so setting MenuItems to
                // null leaves an empty context menu on the button.
                menuButton.ContextMenu = contextMenu;
                ObservableCollection<IMenuItem> menuItems = (ObservableCollection<IMenuItem>)dpObj.GetValue(MainMenuButton.MenuItemsProperty);
                if (menuItems == null) return;
                // Example: entries A, B with IsBeginGroup set, and C give the items A, separator,
                // B, C. A hidden entry still gets its MenuItem, only collapsed.
                foreach (IMenuItem entry in menuItems)
                {
                    MenuItem menuItem = new MenuItem
                    {
                        Header = entry.Caption,
                        Icon = entry.IconText,
                        IsEnabled = entry.IsEnable,
                        Visibility = entry.IsVisible ? Visibility.Visible : Visibility.Collapsed,
                        Tag = entry,
                        Style = System.Windows.Application.Current?.FindResource("LetsMenuItem") as Style,
                    };
                    // Reads the entry back from Tag instead of capturing the loop variable, and
                    // passes the clicked MenuItem as the argument to ExcuteItem.
                    menuItem.Click += delegate (object sender, RoutedEventArgs args)
                    {
                        (((sender as MenuItem).Tag) as IMenuItem).ExcuteItem(sender);
                    };
                    if (entry.IsBeginGroup)
                    {
                        menuButton.ContextMenu.Items.Add(new Separator());
                    }
                    menuButton.ContextMenu.Items.Add(menuItem);
                }
                menuButton.ContextMenu.PlacementTarget = menuButton;
                menuButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            }
            catch (Exception ex)
            {
                // A missing style key makes FindResource throw; that and any other exception land
                // here and are logged, and items added before the failure stay in the menu.
                LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("MenuItemsChanged error"), ex);
            }
        }

    }


    /// <summary>
    /// 单个菜单项
    /// </summary>
    public class MyMeunItem : IMenuItem
    {
        private readonly Action<object> _action;
        private string m_Caption = "菜单";
        private string m_CaptionTail = "";
        private bool m_IsBeginGroup = false;
        private bool _isHasUnreadMessage = false;
        private string _unreadMessageCounterDisplayStr = "";
        /// <summary>
        /// The default icon and text brushes are parsed from hex colour strings once per instance.
        /// </summary>
        private Brush _iconColorBrush = (Brush)new BrushConverter().ConvertFrom("#040406");
        private Brush _textColorBrush = (Brush)new BrushConverter().ConvertFrom("#151718");
        private bool m_IsEnable = true;
        private bool m_IsVisible = true;
        /// <summary>
        /// Created by both constructors and exposed without a setter, so SubMenus is never null and
        /// callers fill this same list.
        /// </summary>
        private readonly List<IMenuItem> m_SubMenus;


        public MyMeunItem()
        {
            m_SubMenus = new List<IMenuItem>();
        }

        /// <summary>
        /// Supplies the action that ExcuteItem runs in place of its default dialog.
        /// </summary>
        public MyMeunItem(Action<object> action)
        {
            _action = action;
            m_SubMenus = new List<IMenuItem>();
        }

        public String Caption
        {
            get
            {
                return m_Caption;
            }
            set
            {
                m_Caption = value;
            }
        }

        public String CaptionTail
        {
            get
            {
                return m_CaptionTail;
            }
            set
            {
                m_CaptionTail = value;
            }
        }

        public bool IsHasUnreadMessage
        {
            get
            {
                return _isHasUnreadMessage;
            }
            set
            {
                // These setters skip equal values but raise no change notification, so a bound
                // view does not refresh when the values change.
                if (_isHasUnreadMessage != value)
                {
                    _isHasUnreadMessage = value;
                }
            }
        }

        public String UnreadMessageCounterDisplayStr
        {
            get
            {
                return _unreadMessageCounterDisplayStr;
            }
            set
            {
                if (_unreadMessageCounterDisplayStr != value)
                {
                    _unreadMessageCounterDisplayStr = value;
                }
            }
        }

        public Brush IconColorBrush
        {
            get
            {
                return _iconColorBrush;
            }
            set
            {
                if (_iconColorBrush != value)
                {
                    _iconColorBrush = value;
                }
            }
        }

        public Brush TextColorBrush
        {
            get
            {
                return _textColorBrush;
            }
            set
            {
                if (_textColorBrush != value)
                {
                    _textColorBrush = value;
                }
            }
        }

        public String IconText { get; set; }


        public Boolean IsBeginGroup
        {
            get
            {
                return m_IsBeginGroup;
            }
            set
            {
                m_IsBeginGroup = value;
            }
        }


        public Boolean IsEnable
        {
            get
            {
                return m_IsEnable;
            }
            set
            {
                m_IsEnable = value;
            }
        }

        public Boolean IsVisible
        {
            get
            {
                return m_IsVisible;
            }
            set
            {
                m_IsVisible = value;
            }
        }

        public List<IMenuItem> SubMenus
        {
            get
            {
                return m_SubMenus;
            }
        }

        /// <summary>
        /// With an action, the argument is passed to it unchanged and the method returns. Without
        /// one, the argument must be a MenuItem, because its Header is written into the dialog
        /// message.
        /// </summary>
        public void ExcuteItem(Object OperObj)
        {
            if (_action != null)
            {
                _action(OperObj);
                return;
            }

            MenuItem item = OperObj as MenuItem;

            var appDialogInfo = new AppDialogInfo
            {
                Title = Properties.Resources.KEY_TIPS,
                Message = $"Menu: {item.Header}",
                RightButton = Properties.Resources.KEY_COMMON_OK,
                MessageType = Converters.MessageType.None,
            };
            // The dialog is queued and its result discarded, so the click handler returns without
            // waiting for the user.
            _ = MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(appDialogInfo);
        }
    }
}
