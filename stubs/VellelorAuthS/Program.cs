/*
 * Stand-in for the VellelorAuthS server: listens on 127.0.0.1:54505, takes one client, sends each
 * line typed on standard input (such as LOGIN|1|a|b|c|d) to it as one frame, and prints the body
 * of each frame that it receives. End of input closes the connection.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using VellelorTcpClient;

namespace VellelorAuthS
{
	static class Program
	{
		const int				PORT				=	54505;

		static void Main () {
			var listener		= new TcpListener (IPAddress.Loopback, PORT);
			listener.Start ();
			Console.WriteLine ("Listening on 127.0.0.1:" + PORT);
			var socket			= listener.AcceptSocket ();
			Console.WriteLine ("Client connected.");

			var receiver		= new Thread (() => {
				var client		= socket;
				EndPoint ep		= client.RemoteEndPoint;
				ArrayList[] frame;
				while ((frame = TcpRevc.getRecvData (ref client, ref ep)) != null)
					Console.WriteLine ("Received: " + Encoding.UTF8.GetString ((byte[])frame[1].ToArray (typeof (byte))));
				Console.WriteLine ("Client disconnected.");
			});
			receiver.IsBackground	= true;
			receiver.Start ();

			string line;
			while ((line = Console.ReadLine ()) != null)
				TcpData.sendtcpcmd (TcpData.getPackage (new byte[10], line), ref socket);
			socket.Close ();
			listener.Stop ();
		}
	}
}
