// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Fanuc
{
    public class Nc_Fanuc : Nc
    {
        public string IpAddress;
        public int Port;
        public int Timeout;

        public Nc_Fanuc(string ipAddress, int port, int timeout)
        {
            IpAddress = ipAddress;
            Port = port;
            Timeout = timeout;
        }
    }
}
