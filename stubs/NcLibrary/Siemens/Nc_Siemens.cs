// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Siemens
{
    public class Nc_Siemens : Nc
    {
        public Nc_Siemens(int timeout)
        {
        }
    }
}
