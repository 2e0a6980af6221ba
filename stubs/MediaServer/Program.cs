// Stand-in for the media server that TalteTix polls; the real server can't be had here.
// It listens on 127.0.0.1 and answers each 'a' it reads on a connection with the "key: value"
// lines of a state file, read anew for every request, each ending in "\r\n", then an empty line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MediaServer {
	public class Server {
		private TcpListener listener;
		private List<TcpClient> clients = new List<TcpClient>();
		private string stateFile;

		public Server(string stateFile, int port) {
			this.stateFile = stateFile;
			listener = new TcpListener(IPAddress.Loopback, port);
		}

		public void Start() {
			listener.Start();
			new Thread(Accept) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Stops listening and drops every open connection, as a server that goes down.
		/// </summary>
		public void Stop() {
			listener.Stop();
			lock (clients) {
				foreach (TcpClient client in clients) {
					client.Close();
				}
				clients.Clear();
			}
		}

		private void Accept() {
			try {
				while (true) {
					TcpClient client = listener.AcceptTcpClient();
					lock (clients) {
						clients.Add(client);
					}
					new Thread(() => Serve(client)) { IsBackground = true }.Start();
				}
			} catch (SocketException) {
				// The listener was stopped.
			}
		}

		private void Serve(TcpClient client) {
			try {
				Stream stream = client.GetStream();
				int request;
				while ((request = stream.ReadByte()) != -1) {
					if (request != 'a') {
						continue;
					}
					StringBuilder reply = new StringBuilder();
					foreach (string line in File.ReadAllLines(stateFile)) {
						if (line.Length > 0 && !line.StartsWith("#")) {
							reply.Append(line + "\r\n");
						}
					}
					byte[] bytes = Encoding.UTF8.GetBytes(reply.Append("\r\n").ToString());
					stream.Write(bytes, 0, bytes.Length);
				}
			} catch (Exception) {
				// The connection was closed.
			} finally {
				client.Close();
			}
		}

		public static void Main(string[] args) {
			new Server(args[0], 20000).Start();
			Console.WriteLine("Serving {0} on 127.0.0.1:20000", args[0]);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
