using System;
using System.Collections.Generic;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using NorviLio.Model;

namespace NorviLio.ViewModel.MessageBox
{
    /// <summary>
    /// Title, text and up to three server-defined buttons of a ButtonCommandMessageBox. A click
    /// records the button in SelectedButton and runs the action given to SetButtons.
    /// </summary>
    public class ButtonCommandMessageBoxViewModel
    {
        /// <summary>
        /// notShowAgain only controls whether the "don't show again" checkbox is offered. The
        /// checkbox state itself lives in CheckStatus.
        /// </summary>
        public ButtonCommandMessageBoxViewModel(bool notShowAgain)
        {
            IsShowNotShowAgain = notShowAgain;
        }

        public string Title { get; set; }
        public string Description { get; set; }

        public bool IsShowNotShowAgain { get; }
        public bool CheckStatus { get; set; }

        public StandardButton SelectedButton { get; private set; }

        public string Button1Content { get; set; }
        public ICommand Button1Command { get; set; }
        public string Button2Content { get; set; }
        public ICommand Button2Command { get; set; }
        public string Button3Content { get; set; }
        public ICommand Button3Command { get; set; }

        /// <summary>
        /// Only the first three buttons are used. Slots with no button keep null content and a null
        /// command, and a null list throws. Each command records its own button in SelectedButton
        /// before calling onClicked.
        /// </summary>
        public void SetButtons(List<StandardButton> buttons, Action onClicked)
        {
            var contents = new string[3];
            var commands = new ICommand[3];
            for (int i = 0; i < buttons.Count && i < 3; i++)
            {
                // Declared inside the loop body, so each closure captures a different button
                // rather than the last one.
                var button = buttons[i];
                contents[i] = button.text;
                commands[i] = new RelayCommand(() =>
                {
                    SelectedButton = button;
                    onClicked?.Invoke();
                });
            }
            Button1Content = contents[0];
            Button1Command = commands[0];
            Button2Content = contents[1];
            Button2Command = commands[1];
            Button3Content = contents[2];
            Button3Command = commands[2];
        }
    }
}
