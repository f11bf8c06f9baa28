// Stand-in for the SmartFox client's connection settings (Sfs2X.Util.ConfigData): the server address and
// zone that SmartFox.Connect uses. There is no UDP channel: UdpHost and UdpPort are only kept.
namespace Sfs2X.Util
{
    public class ConfigData
    {
        public string Host { get; set; }

        public int Port { get; set; }

        public string Zone { get; set; }

        public string UdpHost { get; set; }

        public int UdpPort { get; set; }

        public bool Debug { get; set; }

        public bool TcpNoDelay { get; set; }
    }
}
