using System.Collections.Generic;

namespace brideVo.BaseClassesNStructs
{
    /// <summary>
    /// A channel and the gateways mapped to it.
    /// </summary>
    public class ChannelInfo
    {
        public int ChannelId { get; set; }

        public string ChannelName { get; set; }

        public List<MappedGateway> MappedGateways { get; set; } = new List<MappedGateway>();
    }

    /// <summary>
    /// A gateway mapped to a channel. GatewayParameters is a '^'-separated string of key>value
    /// pairs, for example "ServicePath>http://127.0.0.1:5080/pms^Method>POST^Function>TradeDetails".
    /// </summary>
    public class MappedGateway
    {
        public string GatewayName { get; set; }

        public string GatewayParameters { get; set; }
    }
}
