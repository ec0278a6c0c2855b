using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using NorviLio.Model;
using NorviLio.View.Converters;

namespace NorviLio.Service
{
    /// <summary>
    /// A dialog the app asks DialogDisplayService to show. LeftButton gives true, RightButton false;
    /// the service fills Result, AppButtonResult and DoneCallback.
    /// </summary>
    public class AppDialogInfo
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string LeftButton { get; set; }
        public string RightButton { get; set; }
        public MessageType MessageType { get; set; }
        public AppDialogType AppDialogType { get; set; }
        public string AppDialogName { get; set; }

        /// <summary>
        /// A dialog of a group is shown once until the group list is cleared.
        /// </summary>
        public string GroupName { get; set; }

        public bool ShowWithoutQueue { get; set; }
        public bool ShouldRemoveToast { get; set; }
        public bool CloseEventToSecond { get; set; }
        public bool InverseButtonUploadEvent { get; set; }

        public string UpgradeUrl { get; set; }
        public bool IsForceUpgrade { get; set; }

        /// <summary>
        /// Server-style buttons of an ApiStyle dialog.
        /// </summary>
        public List<StandardButton> Buttons { get; set; }
        public bool NotShowAgain { get; set; }

        public bool DefaultCheckStatus { get; set; }
        [JsonIgnore]
        public Action CheckedAction { get; set; }

        public bool Result { get; set; }
        public DialogButtonResult AppButtonResult { get; set; }
        [JsonIgnore]
        public AppDialogInfoDoneCallback DoneCallback { get; set; }
    }
}
