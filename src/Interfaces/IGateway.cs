using brideVo.BaseClassesNStructs;

namespace brideVo.Interfaces
{
    /// <summary>
    /// A gateway that a channel creates, starts and stops.
    /// </summary>
    public interface IGateway
    {
        string GatewayName { get; }

        void Initialize(ChannelInfo channelInfo);

        void StartGateway();

        void StopGateway();
    }
}
