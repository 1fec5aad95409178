/*
 * Replacement for the VellelorTcpClient library, which no registry serves: only the members that
 * PSTVController and the VellelorAuthS stand-in call. A frame is a 10-byte packet number, the
 * length of the UTF-8 body as 2 bytes big-endian, then the body.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace VellelorTcpClient
{
	public static class ClientConnect
	{
		/// <summary>
		/// Connects a TCP socket to the address and port; false when it can't.
		/// </summary>
		public static bool ConnServer (string address, string port, ref Socket socket, ref IPEndPoint endPoint) {
			try {
				endPoint	= new IPEndPoint (IPAddress.Parse (address), int.Parse (port));
				socket		= new Socket (endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				socket.Connect (endPoint);
				return true;
			} catch (Exception ex) {
				Console.WriteLine (ex.Message);
				return false;
			}
		}
	}

	public static class TcpData
	{
		public static byte[] getPackage (byte[] packNumber, string data) {
			var body		= Encoding.UTF8.GetBytes (data);
			var packet		= new byte[12 + body.Length];
			Array.Copy (packNumber, packet, 10);
			packet[10]		= (byte)(body.Length >> 8);
			packet[11]		= (byte)body.Length;
			Array.Copy (body, 0, packet, 12, body.Length);
			return packet;
		}

		public static void sendtcpcmd (byte[] packet, ref Socket socket) {
			try {
				socket.Send (packet);
			} catch (Exception ex) {
				Console.WriteLine (ex.Message);
			}
		}
	}

	public static class TcpRevc
	{
		/// <summary>
		/// Reads one whole frame and returns its 12 head bytes and its body bytes, each a boxed
		/// byte; null when the peer closes the connection or a read fails.
		/// </summary>
		public static ArrayList[] getRecvData (ref Socket socket, ref EndPoint endPoint) {
			try {
				var head	= receive (socket, 12);
				if (head == null)
					return null;
				var body	= receive (socket, head[10] * 256 + head[11]);
				if (body == null)
					return null;
				return new ArrayList[] { new ArrayList (head), new ArrayList (body) };
			} catch (Exception ex) {
				Console.WriteLine (ex.Message);
				return null;
			}
		}

		static byte[] receive (Socket socket, int count) {
			var buffer		= new byte[count];
			for (int read = 0; read < count; ) {
				int n		= socket.Receive (buffer, read, count - read, SocketFlags.None);
				if (n == 0)
					return null;
				read		+= n;
			}
			return buffer;
		}
	}
}
