// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    // The result of every call to the control: errorCode 0 means no error.
    public class CmsError
    {
        public int errorCode;
        public string message;

        public CmsError()
        {
            errorCode = 0;
            message = "";
        }

        public CmsError(int errorCode, string message)
        {
            this.errorCode = errorCode;
            this.message = message;
        }

        public bool IsError() => errorCode != 0;

        public static CmsError CreateNoError() => new CmsError();
    }
}
