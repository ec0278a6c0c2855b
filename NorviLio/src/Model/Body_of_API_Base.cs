/*
 * Defines the shared shape of the server's JSON responses and the payload types under it.
 * Body_of_API_Base carries status, error, gid, rid, upgrade and data, and IsSuccess judges a
 * response by Status alone. Data holds the payload, including an optional Dialog. Dialog picks
 * what kind of dialog it is from whichever of standard, toast or image is set. It also carries
 * fields the JSON does not fill, such as the button the user picked and a callback.
 */
using NorviLio.ViewModel;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;

namespace NorviLio.Model
{
    /// <summary>
    /// Status, Error and Upgrade carry the SQLite Ignore attribute, while GID, RID and Data do not,
    /// so only those three are left for sqlite-net to map if a subclass is stored.
    /// </summary>
    public abstract class Body_of_API_Base : NotifyObject
    {
        [JsonProperty("status")]
        [Ignore]
        public int Status { get; set; }

        [JsonProperty("error")]
        [Ignore]
        public String Error { get; set; }

        [JsonProperty("gid")]
        public string GID { get; set; }

        [JsonProperty("rid")]
        public string RID { get; set; }

        [JsonProperty("upgrade")]
        [Ignore]
        public APIUpgradeError Upgrade { get; set; }

        [JsonProperty("data")]
        public Data Data { get; set; }

    }

    public static class APIBaseExtention
    {
        /// <summary>
        /// Success means Status is 0 through 9 inclusive: 0 and 9 pass, while -1 and 10 fail. Error
        /// is not checked, and a null data throws because Status is read directly.
        /// </summary>
        public static bool IsSuccess(this Body_of_API_Base data)
        {
            return data.Status >= 0 && data.Status < 10;
        }
    }

    public class StandardButton
    {
        public string name { get; set; }
        public string text { get; set; }
        /// <summary>
        /// Starts as an empty string rather than null, so a button whose JSON has no url still has
        /// a non-null value.
        /// </summary>
        public string url { get; set; } = "";
    }

    public class Data
    {

        public string level { get; set; }

        public Dialog dialog { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        /// 截止日期
        /// </summary>
        [JsonProperty("edate")]
        public long Edate { get; set; }

        [JsonProperty("devices")]
        public List<UserDeviceItem> Devices { get; set; }

        [JsonProperty("domains")]
        public DeviceDomain Domain { get; set; }

        [JsonProperty("gid")]
        public string GID { get; set; }

        [JsonProperty("rid")]
        public string RID { get; set; }

        [JsonProperty("redirect_url")]
        public string RedirectUrl { get; set; }


    }

    public class Dialog
    {
        // API是否调用成功
        public int ApiStatus { get; set; }

        public string APIUrl { get; set; }

        public NorviLio.Helpers.APIMethod ApiMethod { get; set; }
        public string name { get; set; }
        public bool mainshow { get; set; }

        /// <summary>
        /// Defaults to true for every Dialog, including those built from JSON that has no such key.
        /// </summary>
        public bool IsApiDialog { get; set; } = true;

        public Standard standard { get; set; }
        public Toast toast { get; set; }
        public ApiImage image { get; set; }

        /// <summary>
        /// Checks standard, then toast, then image, and the first non-null one wins; with toast and
        /// image both set it returns toast. With none set it still returns standard.
        /// CustomDialogType is a separate property and is not consulted here.
        /// </summary>
        public ApiDialogType DialogType
        {
            get
            {
                if (standard != null)
                {
                    return ApiDialogType.standard;
                }

                if (toast != null)
                {
                    return ApiDialogType.toast;
                }

                if (image != null)
                {
                    return ApiDialogType.image;
                }

                return ApiDialogType.standard;
            }
        }

        /// <summary>
        /// 重写一下这里的值,用来控制展现的dialog
        /// </summary>
        public ApiDialogType? CustomDialogType { get; set; }

        /// <summary>
        /// 用来记录他用户选择之后的结果
        /// </summary>
        public StandardButtonResult StandardButtonResult { get; set; }

        public NorviLio.Service.AppDialogInfoDoneCallback DoneCallback { get; set; }
    }
    public class StandardButtonResult
    {
        public StandardButton SelectButton { get; set; }

        public Boolean NotShowAgainChecked { get; set; }
    }
    public class Toast
    {
        public string text { get; set; }
        public int duration { get; set; }
    }

    public class ApiImage
    {
        public string filename { get; set; }
        public string alt { get; set; }
        public string url { get; set; }

        private string _imageFilePath = null;
        public string ImageFilePath
        {
            get
            {
                return _imageFilePath;
            }
            set
            {
                _imageFilePath = value;
            }
        }
    }

    public class Standard
    {
        public string title { get; set; }

        [JsonProperty("buttons")]
        public List<StandardButton> buttons { get; set; } = new List<StandardButton>();

        public string desc { get; set; }

        public bool NotShowAgain { get; set; }
    }
}
