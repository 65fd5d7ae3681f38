/*
 * Collects WCF connection values: a buffer size, a timeout count, viewer process and executable
 * names and paths, and the server address.
 */
namespace LanreRia.Wcf.Constants 
{
    public class WcfConstants 
    {
        /// <summary>
        /// 10 * 1024 * 1024 = 10485760 bytes.
        /// </summary>
        public const int BufferSize10Mb = 10*1024*1024;
        public const int WcfTimeout2Hours = 2;
        
        public const string ViewerProcessName = "IxdeTor";
        public const string ViewerProcessPath = "\\";

        public const string BlServerWcfAddress = "net.tcp://localhost:38211/HrBlServer";
        
        public const string ViewerExeName = "IxdeTor\\IxdeTor.exe";
        public const string ViewerExePath = "IxdeTor";
    }
}
