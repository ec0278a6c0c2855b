/*
 * Wraps a toggle button with a storyboard whose running state follows IsShowAnimation and whose
 * speed follows the main view model's VPN status. The constructor fetches and begins the
 * storyboard, so the property callback and the status handler only pause, resume or retime it.
 * Loaded and Unloaded attach and detach the status handler on a MainViewModel found in
 * DataContext. The inner button's click, checked and unchecked events are raised again as the
 * control's own events.
 */
using NorviLio.ViewModel;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace NorviLio.View.Controls
{
    /// <summary>
    /// MainButton.xaml 的交互逻辑
    /// </summary>
    public partial class MainButton : UserControl
    {
        public static readonly DependencyProperty IsShowAnimationProperty =
            DependencyProperty.Register("IsShowAnimation", typeof(bool), typeof(MainButton),
            new PropertyMetadata(false, IsShowAnimationPropertyChanged));
        /// <summary>
        /// Set once in the constructor from the control's resources; all later calls pause, resume
        /// or change its speed rather than beginning it again.
        /// </summary>
        private Storyboard storyboard;
        public bool IsShowAnimation
        {
            get
            {
                return (bool)GetValue(IsShowAnimationProperty);
            }
            set
            {
                SetValue(IsShowAnimationProperty, value);
            }
        }

        /// <summary>
        /// Runs on every change of IsShowAnimation: true resumes the storyboard and anything else
        /// pauses it. Both calls pass this control, the object the storyboard was begun on, because
        /// a controllable storyboard is addressed through that object.
        /// </summary>
        private static void IsShowAnimationPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool isShowAnimation && isShowAnimation)
            {
                var mainButton = sender as MainButton;
                mainButton.storyboard.Resume(mainButton);
            }
            else
            {
                var mainButton = sender as MainButton;
                mainButton.storyboard.Pause(mainButton);
            }
        }

        public MainButton()
        {
            InitializeComponent();
            this.storyboard = (Storyboard)FindResource("storyboard");
            // The storyboard must be begun once before Pause and Resume have any effect, so it
            // starts here and is paused at once when animation is off. It is begun on this control,
            // whose name scope holds its targets trans1 and trans2, as a controllable storyboard.
            this.storyboard?.Begin(this, true);
            if (!IsShowAnimation)
                this.storyboard?.Pause(this);

            Loaded += MainButton_Loaded;
            Unloaded += MainButton_Unloaded;
        }

        /// <summary>
        /// Subscribes only when DataContext is a MainViewModel at load time; with any other or a
        /// null context, the speed never changes.
        /// </summary>
        private void MainButton_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModel vm)
            {
                vm.PropertyChanged += MainViewModel_PropertyChanged;
            }
        }

        private void MainButton_Unloaded(object sender, RoutedEventArgs e)
        {
            // The next load subscribes again.
            if (DataContext is MainViewModel vm)
            {
                vm.PropertyChanged -= MainViewModel_PropertyChanged;
            }
        }
        private void MainViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The work is queued on the application dispatcher so that the storyboard, a UI
            // object, is touched on the UI thread; when there is no current application, nothing
            // happens.
            System.Windows.Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
            {
                if (e.PropertyName == nameof(MainViewModel.CurrentVPNStatus))
                {
                    lock (this)
                    {
                        var vm = (MainViewModel)sender;
                        // Example: while running at ratio 1, a switch to Connecting sets 1.5, and
                        // a later switch to any other status sets 1 again. A paused storyboard is
                        // left alone in both branches.
                        if (vm.CurrentVPNStatus == MainViewModel.VPNStatus.Connecting || vm.CurrentVPNStatus == MainViewModel.VPNStatus.Disconnecting)
                        {
                            if (this.storyboard?.GetIsPaused(this) == false)
                            {
                                this.storyboard?.SetSpeedRatio(this, 1.5);
                            }
                        }
                        else
                        {
                            if (this.storyboard?.GetIsPaused(this) == false)
                            {
                                this.storyboard.SetSpeedRatio(this, 1);
                            }
                        }
                    }
                }
            }));
        }

        public event EventHandler OnMainButtonClick;
        public event EventHandler OnMainButtonChecked;
        public event EventHandler OnMainButtonUnchecked;

        /// <summary>
        /// These three handlers raise the inner control's events again with this control as sender,
        /// so listeners see the MainButton rather than its child.
        /// </summary>
        private void MainButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.OnMainButtonClick != null)
            {
                this.OnMainButtonClick(this, e);
            }
        }

        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.OnMainButtonChecked != null)
            {
                this.OnMainButtonChecked(this, e);

            }
        }

        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.OnMainButtonUnchecked != null)
            {
                this.OnMainButtonUnchecked(this, e);
            }
        }

    }

}
