/*
 * Asks an address server over UDP for the endpoint to use for a target address, resending until a
 * valid answer arrives or the tries run out. Get sends an ASCII request on a new UdpClient and
 * polls a shared Context, while OnDataReceive runs on the socket's callback thread, checks replies
 * and stores the result there. addressServerEndPoint must be set before any call.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Client.Network
{
	public static class ProxyAddress
	{
		public static IPEndPoint addressServerEndPoint;
		public static byte tryCount = 20;
		public static ushort retryDelayMs = 100;

		private class Context
		{
			internal readonly UdpClient socket;
			internal readonly string request;

			internal volatile string result;

			internal Context(UdpClient socket, string request)
			{
				this.socket = socket;
				this.request = request;
			}
		}

		public static IPEndPoint GetTcp(IPEndPoint address)
		{
			return Get("tcp", null, address);
		}

		public static IPEndPoint GetUdp(string id, IPEndPoint address)
		{
			return Get("udp", id, address);
		}

		private static IPEndPoint Get(string protocol, string id, IPEndPoint address)
		{
			var request = protocol + address;
			if(!string.IsNullOrEmpty(id))
				request += ":" + id;

			var context = new Context(new UdpClient(addressServerEndPoint.Address.ToString(), addressServerEndPoint.Port), request);
			context.socket.BeginReceive(OnDataReceive, context);

			var data = Encoding.ASCII.GetBytes(context.request);
			// By default this waits up to 20 * 100 = 2000 ms, plus the time spent sending.
			for(int i = 0; i < tryCount; i++)
			{
				context.socket.Send(data, data.Length);
				Thread.Sleep(retryDelayMs);

				if(context.result != null)
				{
					context.socket.Close();

					var parts = context.result.Split(':');
					return new IPEndPoint(IPAddress.Parse(parts[0]), ushort.Parse(parts[1]));
				}
			}

			context.socket.Close();
			// Returned when no reply was accepted in time.
			return new IPEndPoint(0, 0);
		}

		private static void OnDataReceive(IAsyncResult result)
		{
			var context = (Context)result.AsyncState;
			if(context.result == null)
			{
				try
				{
					var source = new IPEndPoint(0, 0);
					var data = context.socket.EndReceive(result, ref source);

					// A reply is accepted only as "<request>/<port>" that echoes this request
					// exactly. The address comes from the packet's sender, not from the text.
					if(data != null && data.Length > 4)
					{
						var response = Encoding.ASCII.GetString(data).Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
						ushort port;
						if(response.Length == 2 && response[0] == context.request && ushort.TryParse(response[1], out port))
						{
							context.result = source.Address + ":" + port;
							return;
						}
					}
				}
				catch
				{
					// A failed receive, such as after Close, ends the receive loop.
					return;
				}
			}

			try
			{
				// Rejected replies re-arm the receive so that later packets can still be read.
				context.socket.BeginReceive(OnDataReceive, context);
			}
			catch { }
		}
	}
}
