/*
 * An internal bag of plain properties: a success flag, the last error's code, text, message and
 * body, and a body string.
 */
namespace NorviLio.Model
{
    class UploadLogModel
    {
        public bool isSuccess { get; set; }

        public int lastErrorCode { get; set; }

        public string lastError { get; set; }

        public string lastErrorMsg { get; set; }

        public string lastErrorBody { get; set; }

        public string body { get; set; }
    }
}
