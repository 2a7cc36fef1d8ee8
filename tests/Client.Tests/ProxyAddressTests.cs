using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Client.Network;
using Xunit;

namespace Client.Tests
{
    public class ProxyAddressTests
    {
        [Fact]
        public void GetUdpReadsThePortFromTheReplyAndTheAddressFromItsSource()
        {
            using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Answers a single datagram, echoing it back to its sender with "/4567" appended.
                var serverThread = new Thread(() =>
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var request = Encoding.ASCII.GetString(server.Receive(ref from));
                    var reply = Encoding.ASCII.GetBytes(request + "/4567");
                    server.Send(reply, reply.Length, from);
                });
                serverThread.Start();
                // The socket was bound to port 0, so the system chose a free port; it is read back
                // from the bound socket.
                ProxyAddress.addressServerEndPoint = (IPEndPoint)server.Client.LocalEndPoint;

                var result = ProxyAddress.GetUdp("7", new IPEndPoint(IPAddress.Loopback, 1000));

                // The 2000 ms limit keeps a lost request from hanging the test.
                serverThread.Join(2000);
                Assert.Equal(new IPEndPoint(IPAddress.Loopback, 4567), result);
            }
        }

        [Fact]
        public void GetTcpWithoutAnAnswerGivesUpWithAnEmptyEndPoint()
        {
            using (var silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                ProxyAddress.addressServerEndPoint = (IPEndPoint)silent.Client.LocalEndPoint;
                // Two tries 10 ms apart keep the wait short; these fields are static, so the
                // finally block puts back 20 and 100 for the other tests.
                ProxyAddress.tryCount = 2;
                ProxyAddress.retryDelayMs = 10;
                try
                {
                    Assert.Equal(new IPEndPoint(0, 0), ProxyAddress.GetTcp(new IPEndPoint(IPAddress.Loopback, 1000)));
                }
                finally
                {
                    ProxyAddress.tryCount = 20;
                    ProxyAddress.retryDelayMs = 100;
                }
            }
        }
    }
}
