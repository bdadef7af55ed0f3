// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Fanuc
{
    public class Nc_Fanuc : Nc
    {
        public Nc_Fanuc(string ipAddress, int port, int timeout)
        {
        }
    }
}
