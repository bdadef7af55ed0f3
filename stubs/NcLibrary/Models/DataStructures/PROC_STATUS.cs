// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models.DataStructures
{
    public enum PROC_STATUS
    {
        Ready, Running, Pause
    }
}
