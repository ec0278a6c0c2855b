using System.Threading.Tasks;
using NorviLio.Model;

namespace NorviLio.Service
{
    /// <summary>
    /// Shows app dialogs, server (API) dialogs, toasts and the image popup one at a time.
    /// </summary>
    public interface IDialogDisplayService
    {
        Task<bool> EnqueueAppDialogAndWaitResult(AppDialogInfo appDialogInfo);

        Task<DialogButtonResult> EnqueAppDialogForApiStyleAsync(AppDialogInfo dialog);

        void EnqueApiDialog(Dialog dialog, bool isLandingPage = false, bool processImageDialog = false);

        void EnqueueAppToast(AppToastDialog appToast);

        void ClearAppDialogGroupNameList();

        void ClearApiDialogNameList();

        void CloseImageDialog();

        void CheckNeedShowDialog();
    }
}
