// Stand-in for the maker's framework (Torlavex.Server): the request-signing models. The maker's server calls
// (ServerApiHelper) are not reachable here; they are added to the partial class by the parts that call them.
namespace Torlavex.Server
{
    public static partial class ServerApiHelper
    {
    }
}

namespace Torlavex.Server.Models
{
    public partial class ServerAppConfig
    {
        public string AppKey { get; set; }
        public string Package { get; set; }
    }

    public partial class SignData
    {
        public string Noncestr { get; set; }
        public long Timestamp { get; set; }
        public string Package { get; set; }
        public string Sign { get; set; }
    }
}
