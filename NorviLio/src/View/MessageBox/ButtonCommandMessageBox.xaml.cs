using System.Windows;
using NorviLio.ViewModel;

namespace NorviLio.View.MessageBox
{
    /// <summary>
    /// Modal box for server-style dialogs; its buttons come from ButtonCommandMessageBoxViewModel.
    /// </summary>
    public partial class ButtonCommandMessageBox : Window
    {
        public ButtonCommandMessageBox()
        {
            InitializeComponent();
            if (MainViewModel.Instance.HasWindowShown())
            {
                Owner = MainViewModel.Instance.CurrentWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
        }
    }
}
