/*
 * Receives outbound messages on a per-channel queue, wraps each message's content in the channel's
 * header, body template and footer, and hands the result to the channel's gateway queue.
 * Initialize must run first: it sets the id and name, creates the input queue, and builds and
 * registers one PMSOutBoundGateWay from the same channel info. StartChannel starts the gateways
 * and then attaches ProcessOutBoundMessages to the input queue's enqueue event. From then on, each
 * enqueue drains the queue through FormatMessage into the gateway. StopChannel detaches the
 * handler before it stops the gateways.
 */
using System;
using System.Collections.Generic;
using System.Text;

using brideVo.Common;
using brideVo.Gateways;
using brideVo.BaseClassesNStructs;
using brideVo.Interfaces;


namespace brideVo.Channels
{
    public class PMSOutBoundChannel : IOutboundChannel
    {
        #region Private Members

        private int channelId = 0;
        private Formatter channelFormatter;
        /// <summary>
        /// Values are IGateway instances keyed by their GatewayName.
        /// </summary>
        private System.Collections.Hashtable gatewayList = new System.Collections.Hashtable();
        protected brideVoOutBoundMessageQueue inputQueue;
        protected brideVoQueue outputQueue;
        private string channelName = string.Empty;
        /// <summary>
        /// Built once in Initialize and kept so that StartChannel and StopChannel attach and detach
        /// the same handler.
        /// </summary>
        private brideVoOutBoundMessageQEnqueueEventHandler OutBoundChannelMsgQHandler;
        #endregion

        #region IChannel Members

        public Formatter ChannelFormatter
        {
            set { channelFormatter = value; }
            get { return channelFormatter; }
        }
        
        public bool LoadChannelFormatter(string strMsgCatCode, string strUserGroupID)
        {
           return true;
        }

        public string ChannelName
        {
            get { return channelName; }

        }

        public int ChannelId
        {
            get { return channelId; }
        }

        public void Initialize(brideVo.BaseClassesNStructs.ChannelInfo channelInfo)
        {
            OutBoundChannelMsgQHandler = new brideVoOutBoundMessageQEnqueueEventHandler(ProcessOutBoundMessages);
            try
            {

                //Set the Channel Param
                channelId = channelInfo.ChannelId;
                channelName = channelInfo.ChannelName;
                channelFormatter = new Formatter();

                //Create the Input Queue
                inputQueue = (brideVoOutBoundMessageQueue)brideVoQueueManager.CreateQueue("OutBoundChannelMsgQ_" + channelId, brideVoQueueManager.QueueTypes.inboundmsgq);

                //Create the Gateway and initalize the The gateway
                IGateway oGateway = new brideVo.Gateways.PMSOutBoundGateWay();
                // The gateway reads its service path, method and function name from channelInfo. A
                // malformed parameter string throws here, and the catch below logs it and
                // rethrows.
                oGateway.Initialize(channelInfo);
                // AddGateway keys the gateway by GatewayName, which only the Initialize call above
                // sets. Adding before initializing would register it under an empty name.
                AddGateway(oGateway);


            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("PMSOutBoundChannel.cs", "PMSOutBoundChannel", "Initialize", ex.ToString());
                // Rethrows after logging, so a channel whose queue or gateway failed to set up
                // reports the failure to its caller rather than running half-initialised.
                throw ex;
            }

        }

        private void ProcessOutBoundMessages(brideVoOutBoundMessageEventArgs e)
        {
            // The handler stays attached until StopChannel. The queue does not raise its event
            // again while this runs, so new enqueues do not re-enter; the loop runs until the queue
            // is empty, and the queue calls it once more for a message enqueued meanwhile.
            Boolean lRead = true;
            brideVoOutBoundMessage inputMessage;
            do
            {
                try
                {
                    // If anything after a successful dequeue throws, lRead stays true. The catch
                    // logs the error and the loop goes on with the next message. Only TryDequeue
                    // returning false, meaning an empty queue, ends the loop.
                    lRead = inputQueue.TryDequeue(out inputMessage);
                    if (lRead)
                    {
                        LoadChannelFormatter(inputMessage.MessageCatCode, inputMessage.GroupId);
                        brideVoOutBoundMessage formattedMessage = FormatMessage(inputMessage);
                        // Gives the formatted message to the first gateway the hashtable yields
                        // and then breaks. With several gateways only one receives it, and
                        // Hashtable order decides which. Initialize registers a single gateway, so
                        // that gateway gets the messages. Values are cast to PMSOutBoundGateWay to
                        // reach GatewayQueue.
                        foreach (brideVo.Gateways.PMSOutBoundGateWay oGateway in gatewayList.Values)
                        {
                            oGateway.GatewayQueue.Enqueue(formattedMessage);
                            break;
                        }
                    }



                }
                catch (Exception ex)
                {
                    LogWriter.WriteErrorLog("PMSOutBoundChannel.cs", "PMSOutBoundChannel", "ProcessOutBoundMessages", ex.ToString());


                }
            }
            while (lRead == true);
        }
        /// <summary>
        /// Loads the channel's default template from DataManager by channelId and uses its UTF-8
        /// text as the whole body, clearing header, footer and attachments. A null or empty
        /// template, or any exception, is logged, leads to the fallback below, and makes the method
        /// return false.
        /// </summary>
        public bool LoadChannelFormatter()
        {
            
            Boolean bRetVal = true;

            try
            {

                byte[] data = DataManager.GetChannelDefaultTemplate (channelId);
                if (data != null)
                {

                    string sFormat = System.Text.Encoding.UTF8.GetString(data);

                    if (sFormat != null && sFormat.Length >0)
                    {

                        channelFormatter.header = string.Empty;
                        channelFormatter.body = sFormat;
                        channelFormatter.footer = string.Empty;
                        channelFormatter.attachments = null;
                    }
                    else {
                        LogWriter.WriteErrorLog("PMSOutBoundChannel.cs", "PMSOutBoundChannel", "LoadChannelFormatter", "No default template found for Boardcast.");
                        bRetVal = false;
                    }

                }
                else
                {

                    LogWriter.WriteErrorLog("PMSOutBoundChannel.cs", "PMSOutBoundChannel", "LoadChannelFormatter", "No default template found for Boardcast.");
                    bRetVal = false;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("PMSOutBoundChannel.cs", "PMSOutBoundChannel", "LoadChannelFormatter", ex.ToString());
                bRetVal = false;
            }

            // The fallback body is the bare placeholder, so FormatMessage passes content through
            // unchanged. For example, "Hello" becomes "" + "Hello" + "" = "Hello".
            if (!bRetVal)
            {
                channelFormatter.header = string.Empty;
                channelFormatter.body = "%%=MESSAGE=%%";
                channelFormatter.footer = string.Empty;
                channelFormatter.attachments = null;
            }

            return bRetVal;
        }

        
        /// <summary>
        /// Hashtable.Add throws ArgumentException if a gateway with the same name is already
        /// registered.
        /// </summary>
        public void AddGateway(IGateway gateway)
        {
            gatewayList.Add(gateway.GatewayName, gateway);
        }

        public void RemoveGateway(IGateway gateway)
        {
            gatewayList.Remove(gateway.GatewayName);
        }

        public void RemoveAllGateway()
        {
            gatewayList.Clear();
        }

        public System.Collections.Hashtable Gateways
        {
            get { return gatewayList; }
        }

        /// <summary>
        /// Starts the gateways before subscribing to the input queue, so each gateway has its own
        /// handler attached before messages reach it. A gateway that fails to start is logged and
        /// the rest still start. Requires Initialize first, because inputQueue is null until then.
        /// </summary>
        public void StartChannel()
        {
            foreach (IGateway oGateway in gatewayList.Values)
            {
                try
                {
                    oGateway.StartGateway();
                }
                catch (Exception ex)
                {
                    LogWriter.WriteErrorLog("MISNewsChannel.cs", "MISNewsChannel", "StartChannel", ex.ToString());
                }
            }
            inputQueue.enqueueEvent += OutBoundChannelMsgQHandler;
        }
        /// <summary>
        /// Works in the reverse order of StartChannel. Unsubscribing first stops further enqueue
        /// events from pushing messages to the gateways before they detach from their own queues.
        /// </summary>
        public void StopChannel()
        {
            inputQueue.enqueueEvent -= OutBoundChannelMsgQHandler;

            foreach (IGateway oGateway in gatewayList.Values)
            {
                try
                {
                    oGateway.StopGateway();
                }
                catch (Exception ex)
                {
                    LogWriter.WriteErrorLog("MISNewsChannel.cs", "MISNewsChannel", "StopChannel", ex.ToString());
                }
            }
        }

        public void PauseChannel()
        {
        }

        public void ResumeChannel()
        {
        }


        /// <summary>
        /// Replaces every occurrence of the placeholder in the body template with the message
        /// content, then wraps the result in header and footer. The result is written back into the
        /// same message object that is returned. For example, header "[", body "Msg:
        /// %%=MESSAGE=%%", footer "]" and content "Hi" give "[Msg: Hi]".
        /// </summary>
        private brideVoOutBoundMessage FormatMessage(brideVoOutBoundMessage  oBrideVoOutBoundMessage)
        {
            string sMessageBody = channelFormatter.body;
           
            sMessageBody = sMessageBody.Replace("%%=MESSAGE=%%", oBrideVoOutBoundMessage.MessageContent);
           
            oBrideVoOutBoundMessage.MessageContent = channelFormatter.header + sMessageBody + channelFormatter.footer;
            return oBrideVoOutBoundMessage;
        }

        

        #endregion
    }



}
