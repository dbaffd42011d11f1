using System;
using System.Configuration;
using System.IO;
using brideVo.BaseClassesNStructs;
using brideVo.Channels;
using brideVo.Common;

namespace brideVo
{
    /// <summary>
    /// Runs the PMS outbound channel set in App.config: each line typed on standard input is sent
    /// as one message, and the channel stops at the end of input.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            ChannelInfo channelInfo = new ChannelInfo();
            channelInfo.ChannelId = int.Parse(ConfigurationManager.AppSettings["ChannelId"]);
            channelInfo.ChannelName = ConfigurationManager.AppSettings["ChannelName"];
            channelInfo.MappedGateways.Add(new MappedGateway
            {
                GatewayName = ConfigurationManager.AppSettings["GatewayName"],
                GatewayParameters = ConfigurationManager.AppSettings["GatewayParameters"]
            });
            return Run(channelInfo, Console.In);
        }

        public static int Run(ChannelInfo channelInfo, TextReader input)
        {
            PMSOutBoundChannel channel = new PMSOutBoundChannel();
            try
            {
                channel.Initialize(channelInfo);
            }
            catch (Exception)
            {
                // The channel has logged the error.
                return 1;
            }
            channel.LoadChannelFormatter();
            channel.StartChannel();

            brideVoOutBoundMessageQueue channelQueue = (brideVoOutBoundMessageQueue)brideVoQueueManager.CreateQueue("OutBoundChannelMsgQ_" + channelInfo.ChannelId, brideVoQueueManager.QueueTypes.inboundmsgq);
            string line;
            while ((line = input.ReadLine()) != null)
            {
                channelQueue.Enqueue(new brideVoOutBoundMessage { MessageContent = line });
            }

            channel.StopChannel();
            return 0;
        }
    }
}
