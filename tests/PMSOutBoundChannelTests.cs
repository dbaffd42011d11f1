/*
 * Exercises PMSOutBoundChannel end to end. Each test points a channel's PMS gateway at an
 * HttpListener on a free loopback port, feeds messages through the same named queue that
 * Program.Run fills, then checks the recorded requests and MessageLog rows. Assertions read
 * results right after the send returns, so they expect delivery to finish on the sending thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using brideVo.BaseClassesNStructs;
using brideVo.Channels;
using brideVo.Common;
using Microsoft.Data.Sqlite;
using Xunit;

namespace brideVo.Tests
{
    /// <summary>
    /// Joins the channel and its PMS gateway as the program does, against an HttpListener on
    /// 127.0.0.1 and a temporary SQLite database made from the shipped schema. Queues are kept by
    /// name for the whole run, so each test uses its own channel id and name.
    /// </summary>
    public class PMSOutBoundChannelTests
    {
        /// <summary>
        /// Runs once before the first test. It points all connections at a new temporary database
        /// file, so fixed channel ids such as 20 never meet rows from an earlier run. The
        /// connection string must be set before Execute runs the schema, since Execute reads it.
        /// </summary>
        static PMSOutBoundChannelTests()
        {
            GenericConfigManager.DB_CONNECTION_STRING = "Data Source=" + Path.Combine(Path.GetTempPath(), "brideVo-" + Guid.NewGuid() + ".db");
            GenericConfigManager.DB_MESSAGE_LOGGING_ENABLED = true;
            Execute(File.ReadAllText("Schema.sql"));
        }

        /// <summary>
        /// Binds values by position as $0, $1 and so on, and returns the first column of the first
        /// row as a long. An INSERT has no result row, so ExecuteScalar gives null and the call
        /// returns 0.
        /// </summary>
        private static long Execute(string sql, params object[] values)
        {
            using (SqliteConnection connection = new SqliteConnection(GenericConfigManager.DB_CONNECTION_STRING))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("$" + i, values[i]);
                }
                return Convert.ToInt64(command.ExecuteScalar() ?? 0L);
            }
        }

        private static int FreePort()
        {
            // Port 0 makes the system pick a free loopback port. The listener is stopped at once,
            // so a test can claim the port later or leave it with no listener at first.
            TcpListener tcpListener = new TcpListener(IPAddress.Loopback, 0);
            tcpListener.Start();
            int port = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
            tcpListener.Stop();
            return port;
        }

        /// <summary>
        /// Answers every request with 200 and records "METHOD path content-type body".
        /// </summary>
        private static List<string> Listen(int port)
        {
            List<string> received = new List<string>();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // Requests are served one at a time on a pool thread; each add is locked because the
            // test thread reads the same list.
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    lock (received)
                    {
                        // A GET carries no content type, which leaves an empty field; that gives
                        // the two spaces before the empty body in "GET /pms/TradeDetails  ".
                        received.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + context.Request.ContentType + " " + body);
                    }
                    // Closing without setting a status sends the default 200.
                    context.Response.Close();
                }
            });
            return received;
        }

        private static ChannelInfo Channel(int channelId, string parameters)
        {
            ChannelInfo channelInfo = new ChannelInfo { ChannelId = channelId, ChannelName = "Channel" + channelId };
            channelInfo.MappedGateways.Add(new MappedGateway { GatewayName = "PMS", GatewayParameters = parameters });
            return channelInfo;
        }

        private static PMSOutBoundChannel StartChannel(ChannelInfo channelInfo)
        {
            PMSOutBoundChannel channel = new PMSOutBoundChannel();
            channel.Initialize(channelInfo);
            channel.LoadChannelFormatter();
            channel.StartChannel();
            return channel;
        }

        private static void Send(int channelId, string content)
        {
            // The name must match the one Program.Run builds, since queues are kept by name and
            // the existing one is returned.
            brideVoOutBoundMessageQueue queue = (brideVoOutBoundMessageQueue)brideVoQueueManager.CreateQueue("OutBoundChannelMsgQ_" + channelId, brideVoQueueManager.QueueTypes.inboundmsgq);
            queue.Enqueue(new brideVoOutBoundMessage { MessageContent = content });
        }

        [Fact]
        public void InitializeBuildsTheGatewayAndThrowsOnAPartWithoutSeparator()
        {
            PMSOutBoundChannel channel = new PMSOutBoundChannel();
            channel.Initialize(Channel(10, "ServicePath>http://127.0.0.1:1/pms^Method>POST^Function>F"));
            // The key joins the channel name and the gateway name with an underscore: Channel10
            // and PMS.
            Assert.True(channel.Gateways.ContainsKey("Channel10_PMS"));

            // The part MethodPOST lacks the '>' separator, so Initialize must throw; any exception
            // type passes.
            Assert.ThrowsAny<Exception>(() => new PMSOutBoundChannel().Initialize(Channel(11, "ServicePath>http://127.0.0.1:1/pms^MethodPOST^Function>F")));
        }

        [Fact]
        public void LoadChannelFormatterUsesTheDefaultTemplateElsePassesMessagesThrough()
        {
            // Channel 20 gets a template, 21 an empty one and 22 no row. Both 21 and 22 must fall
            // back to the bare placeholder.
            Execute("INSERT INTO ChannelDefaultTemplate VALUES (20, $0), (21, '')", "<t>%%=MESSAGE=%%</t>");
            PMSOutBoundChannel channel = new PMSOutBoundChannel();
            channel.Initialize(Channel(20, "ServicePath>http://127.0.0.1:1/pms^Method>POST^Function>F"));
            Assert.True(channel.LoadChannelFormatter());
            Assert.Equal("<t>%%=MESSAGE=%%</t>", channel.ChannelFormatter.body);

            foreach (int channelId in new[] { 21, 22 })
            {
                channel = new PMSOutBoundChannel();
                channel.Initialize(Channel(channelId, "ServicePath>http://127.0.0.1:1/pms^Method>POST^Function>F"));
                Assert.False(channel.LoadChannelFormatter());
                Assert.Equal("%%=MESSAGE=%%", channel.ChannelFormatter.body);
            }
        }

        [Fact]
        public void ProgramPostsEachLineFormattedAsJsonAndLogsIt()
        {
            int port = FreePort();
            List<string> received = Listen(port);
            Execute("INSERT INTO ChannelDefaultTemplate VALUES (30, $0)", "<t>%%=MESSAGE=%%</t>");

            // Two input lines make two requests. The quote in a"b must come out escaped in the
            // JSON, and ServicePath /pms joined with TradeDetails gives /pms/TradeDetails.
            int exitCode = Program.Run(Channel(30, "ServicePath>http://127.0.0.1:" + port + "/pms^Method>POST^Function>TradeDetails"), new StringReader("a\"b\nsecond\n"));

            Assert.Equal(0, exitCode);
            Assert.Equal(new[]
            {
                "POST /pms/TradeDetails application/json {\"transdetails\":\"<t>a\\\"b</t>\"}",
                "POST /pms/TradeDetails application/json {\"transdetails\":\"<t>second</t>\"}"
            }, received);
            // The log holds the templated text, not the raw line.
            Assert.Equal(1, Execute("SELECT COUNT(*) FROM MessageLog WHERE MessageContent = $0 AND MessageType = 'OUTBOUND'", "<t>a\"b</t>"));
        }

        [Fact]
        public void GetMethodSendsAGetToTheJoinedPath()
        {
            int port = FreePort();
            List<string> received = Listen(port);
            // The trailing slash must not double: /pms/ plus TradeDetails still yields
            // /pms/TradeDetails.
            StartChannel(Channel(40, "ServicePath>http://127.0.0.1:" + port + "/pms/^Method>GET^Function>TradeDetails"));

            Send(40, "x");

            Assert.Equal(new[] { "GET /pms/TradeDetails  " }, received);
        }

        [Fact]
        public void FailedDeliveryIsSkippedAndStoppedChannelForwardsNothing()
        {
            int port = FreePort();
            PMSOutBoundChannel channel = StartChannel(Channel(50, "ServicePath>http://127.0.0.1:" + port + "/pms^Method>POST^Function>F"));

            // Nothing listens yet, so this delivery fails. Send must still return, and the final
            // count expects no log row for it.
            Send(50, "unanswered");
            List<string> received = Listen(port);
            Send(50, "answered");
            channel.StopChannel();
            // This message is queued after StopChannel and must not be forwarded.
            Send(50, "after stop");

            Assert.Equal(new[] { "POST /pms/F application/json {\"transdetails\":\"answered\"}" }, received);
            Assert.Equal(0, Execute("SELECT COUNT(*) FROM MessageLog WHERE MessageContent = 'unanswered'"));
        }
    }
}
