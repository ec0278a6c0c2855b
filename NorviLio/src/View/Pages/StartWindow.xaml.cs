/*
 * Splash window that opens the main window once app initialisation is reported. This happens
 * either straight from Loaded when IsAppInited is already true, or later through
 * App.OnAppInitedDelegate, whose handler runs on the UI thread and checks and sets IsAppInited so
 * repeated calls open no further windows. GoMainPage shows a new MainWindow and then closes this
 * window.
 */
using NorviLio.Model;
using NorviLio.Service;
using NorviLio.ViewModel;
using System;
using System.Windows;
using System.Windows.Input;

namespace NorviLio.View.Pages
{
    /// <summary>
    /// StartWindow.xaml 的互動邏輯
    /// </summary>
    public partial class StartWindow : Window
    {
        public StartWindow()
        {
            InitializeComponent();
            App.TraceAppInitSpeed("Enter public StartWindow()");

            Loaded += StartWindow_Loaded;
            StateChanged += StartWindow_StateChanged;
            Closed += StartWindow_Closed;
            DataContext = MainViewModel.Instance;
            App.OnAppInitedDelegate += () =>
            {
                // The init callback may come from another thread, so the work is marshalled to the
                // dispatcher; nothing happens once Application.Current is null.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (!MainViewModel.Instance.IsAppInited)
                    {
                        MainViewModel.Instance.IsAppInited = true;
                        GoMainPage();
                    }
                });
            };
        }

        private void StartWindow_Closed(object sender, EventArgs e)
        {
            if (MainViewModel.Instance.CurrentWindow == this)
                MainViewModel.Instance.CurrentWindow = null;
        }

        private void StartWindow_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
        }

        private void StartWindow_Loaded(object sender, RoutedEventArgs e)
        {
            App.TraceAppInitSpeed("Enter StartWindow_Loaded");
            MainViewModel.Instance.CurrentWindow = this;
            // Handles the case where initialisation finished before this window loaded.
            if (MainViewModel.Instance.IsAppInited == true)
            {
                GoMainPage();
            }
        }



        private void ButtonMenu_Click(object sender, RoutedEventArgs e)
        {
            (sender as Controls.MainMenuButton).ContextMenu.IsOpen = true;
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void GoMainPage()
        {
            // The flag is saved once, when the main page is first reached; SaveCacheData runs only
            // when the flag flips.
            if (!DLLCacheData.Instance.IsEnterMainDirectly)
            {
                DLLCacheData.Instance.IsEnterMainDirectly = true;
                MainViewModel.Instance.SaveCacheData();
            }

            // The main window is shown before this one closes; if it has already registered itself
            // as CurrentWindow, StartWindow_Closed leaves that reference alone.
            MainWindow mainWindow = new MainWindow();
            mainWindow.Show();
            GA4Service.TraceScreenEvent("main");
            Close();
        }

        private void ButtonCopyGid_Click(object sender, RoutedEventArgs e)//這個函數來複制GID
        {
            System.Windows.Controls.Button button = sender as System.Windows.Controls.Button;
            if (button != null && button.Tag != null)
            {
                string copyText = button.Tag as string;
                if (copyText != null)
                {
                    // Only a string Tag is copied; any other Tag does nothing.
                    Clipboard.SetDataObject(copyText);
                    Notifier.NotifierHelper.ShowInformation(Properties.Resources.KEY_ID_COPY_SUCCESS, 3, "");
                }
            }
        }
    }
}
