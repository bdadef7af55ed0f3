// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Demo
{
    public class Nc_Demo : Nc
    {
        public Nc_Demo(string ipAddress, int port)
        {
        }
    }
}
