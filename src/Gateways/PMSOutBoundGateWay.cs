/*
 * Sends outbound messages to an external HTTP service, one request per message. Initialize parses
 * the service path, HTTP method and function name from the first mapped gateway's parameter string
 * and creates this gateway's input queue, which the channel reaches through GatewayQueue.
 * StartGateway attaches ProcessOutBoundMessages to that queue's enqueue event and StopGateway
 * detaches it, both guarded by workerRunning. Each event drains the queue, passing each dequeued
 * message to SendTradeDetailsToPMS. That method logs and swallows failures, so one bad message
 * does not stop the rest.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using brideVo.Interfaces;

using brideVo.Common;

using System.Net;
using System.IO;
using System.Net.Security;
using brideVo.BaseClassesNStructs;

namespace brideVo.Gateways
{
    public class PMSOutBoundGateWay : IGateway
    {
        #region "Private Members"

        protected brideVoOutBoundMessageQueue inputQueue;
        private string gatewayName = string.Empty;
        private int iQueuePollInterval = 5000;
        /// <summary>
        /// Guards StartGateway and StopGateway so the handler is attached at most once. A second
        /// subscription would make each enqueue event run the drain loop twice.
        /// </summary>
        private Boolean workerRunning = false;
        private int channelId = 0;
        private System.Threading.Tasks.Task msgReaderTask = null;
        private System.Threading.CancellationTokenSource cancelTokenSrc = null;

        private string PMSServicePath;

        private string PMSFunctionName;


        private string PMSServiceMethodType;


    


        #endregion

        #region IGateway Members

        public string GatewayName
        {
            get { return gatewayName; }
        }

        private brideVoOutBoundMessageQEnqueueEventHandler OutBoundGatewayMsgQHandler;
        public void Initialize(brideVo.BaseClassesNStructs.ChannelInfo channelInfo)
        {
            OutBoundGatewayMsgQHandler = new brideVoOutBoundMessageQEnqueueEventHandler(ProcessOutBoundMessages);
            // Parameters are '^'-separated name>value pairs, read by position rather than by name.
            // For example, "a>X^b>POST^c>Send" gives path X, method POST and function Send. A
            // value containing '>' is cut at it. Only MappedGateways[0] is used. A missing pair or
            // a missing '>' throws IndexOutOfRangeException, which is not caught here.
            string[] gatewayParameters = channelInfo.MappedGateways[0].GatewayParameters.Split(new char[] { '^' });

            channelId = channelInfo.ChannelId;
            // This is the key under which the channel registers the gateway, and also the suffix
            // of the queue name below.
            gatewayName = channelInfo.ChannelName + "_" + channelInfo.MappedGateways[0].GatewayName;

            //fetch the parameters
            PMSServicePath = gatewayParameters[0].Split(new char[] { '>' })[1];
            PMSServiceMethodType = gatewayParameters[1].Split(new char[] { '>' })[1];
            PMSFunctionName = gatewayParameters[2].Split(new char[] { '>' })[1];


            //Data Flows to Outbound gateway Queues
            inputQueue = (brideVoOutBoundMessageQueue)brideVoQueueManager.CreateQueue("OutBoundGatewayMsgQ_" + gatewayName, brideVo.Common.brideVoQueueManager.QueueTypes.inboundmsgq);

            cancelTokenSrc = new System.Threading.CancellationTokenSource();
            // Initialize leaves the gateway stopped; StartGateway must be called before it reacts
            // to enqueues.
            workerRunning = false;
        }

        public void StartGateway()
        {

            if (!workerRunning)
            {
                workerRunning = true;
                inputQueue.enqueueEvent += OutBoundGatewayMsgQHandler;
            }

        }


        private void ProcessOutBoundMessages(brideVoOutBoundMessageEventArgs e)
        {
            // The handler stays attached until StopGateway. The queue does not raise its event
            // again while this runs, so enqueues during the loop do not re-enter it; the queue
            // calls it once more for those, so a message enqueued as the loop ends is still sent.
            ProcessMessages();
        }

        /// <summary>
        /// Dequeues until TryDequeue returns false. SendTradeDetailsToPMS catches its own
        /// exceptions, so this catch logs errors from the dequeue itself.
        /// </summary>
        private void ProcessMessages()
        {
           
            Boolean lRead = true;
            brideVoOutBoundMessage inputMessage;
            do
            {
                try
                {
                    lRead = inputQueue.TryDequeue(out inputMessage);
                    if (lRead)
                    {
                        SendTradeDetailsToPMS(inputMessage);
                    }

                }
                catch (Exception ex)
                {

                    LogWriter.WriteErrorLog("PMSOutBoundGateWay.cs", "PMSOutBoundGateWay", "ProcessMessages", ex.ToString());

                }
            }
            while (lRead == true);
        }


        /// <summary>
        /// Builds the URL from the service path with trailing slashes removed plus the function
        /// name, and sends it with the configured method. For GET, nothing from the message is sent
        /// and no message log is written; the response is only closed. For any other method, the
        /// content goes as a JSON body. Returns true in every case, including after a logged
        /// failure.
        /// </summary>
        private Object SendTradeDetailsToPMS(brideVoOutBoundMessage inputMessage)
        {
            try
            {
                string url = PMSServicePath.TrimEnd(new char[] { '/' }) + "\\" + PMSFunctionName;
                WebResponse webResponse;                
                HttpWebRequest myWebRequest = (HttpWebRequest)WebRequest.Create(url);
                myWebRequest.Method = PMSServiceMethodType;
                if (myWebRequest.Method == "GET")
                {
                    webResponse = myWebRequest.GetResponse(); //no header, no content required in GET
                    webResponse.Close();
                }
                else
                {
                    

                    // Doubled braces are literal in string.Format. For example, content say "hi"
                    // becomes {"transdetails":"say \"hi\""}.
                    string strContent = string.Format("{{\"transdetails\":\"{0}\"}}", EscapeJsonString(inputMessage.MessageContent));
                    byte[] buffer = Encoding.UTF8.GetBytes(strContent);
                    // ContentLength is the UTF-8 byte count, not the character count, so a
                    // character such as 'é' counts as 2.
                    myWebRequest.ContentLength = buffer.Length;
                    myWebRequest.ContentType = "application/json";
                    myWebRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; CK={CVxk71YSfgiE6+6P6ftT7lWzblrdvMbRqavYf/6OcMIH8wfE6iK7TNkcwFAsxeChX7qRAlQhvPWso3KI6Jthvnvls9scl+OnAEhsgv+tuvs=}; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
                    myWebRequest.AllowAutoRedirect = true;
                    
                    
                    using (var stream = myWebRequest.GetRequestStream())
                    {
                        stream.Write(buffer, 0, buffer.Length);
                        stream.Close();
                    }
                    // GetResponse throws WebException for error statuses and network failures, so
                    // the logging lines below run only after a response came back without error.
                    webResponse = myWebRequest.GetResponse();
                    webResponse.Close();
                    myWebRequest = null;

                    if (GenericConfigManager.DB_MESSAGE_LOGGING_ENABLED)
                    {
                        // The message log entry is written only when database logging is enabled,
                        // and only on this success path.
                        MessageLogger.InsertMessageLog(inputMessage, MessageLogger.MESSAGETYPE.OUTBOUND, null, DateTime.Now.ToString(), true);
                    }

                    LogWriter.WriteInfoLog("PMS Service", "Success: " + url + " : " + inputMessage.MessageContent);
                }
                return true;

            }
            catch (Exception ex)
            {
                // Failures, including error HTTP statuses, are logged and not retried, and the
                // message has already left the queue.
                LogWriter.WriteErrorLog("PMSOutBoundGateWay.cs", "PMSOutBoundGateWay", "ProcessMessages", ex.ToString());


            }

            return true;
        }

        private static string EscapeJsonString(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20)
                        {
                            sb.AppendFormat("\\u{0:x4}", (int)c);
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Detaches only if running. Messages enqueued afterwards are not read by this gateway
        /// until StartGateway attaches again.
        /// </summary>
        public void StopGateway()
        {
            if (workerRunning)
            {
                workerRunning = false;
                inputQueue.enqueueEvent -= OutBoundGatewayMsgQHandler;
            }
        }

        public void PauseGateway()
        {
        }

        public void ResumeGateway()
        {
        }

        /// <summary>
        /// This is the queue the channel enqueues formatted messages into; it is null until
        /// Initialize runs.
        /// </summary>
        public brideVoOutBoundMessageQueue GatewayQueue
        {
            get { return inputQueue; }
        }



        /// <summary>
        /// No task is used; messages are sent synchronously inside the enqueue event handler.
        /// </summary>
        public Task GatewayTask
        {
            get { return null; }
        }

        #endregion
    }




}
