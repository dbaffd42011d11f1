using brideVo.BaseClassesNStructs;

namespace brideVo.Interfaces
{
    /// <summary>
    /// An outbound channel as the program starts it: Initialize, LoadChannelFormatter, StartChannel.
    /// </summary>
    public interface IOutboundChannel
    {
        void Initialize(ChannelInfo channelInfo);

        bool LoadChannelFormatter();

        void StartChannel();

        void StopChannel();
    }
}
