// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Osai
{
    public class Nc_Osai : Nc
    {
        public Nc_Osai(string ipAddress, int port, int timeout)
        {
        }
    }
}
