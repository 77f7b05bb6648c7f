/*
 * Test web server that loads every file in the site folder beside the test binaries into Files,
 * keyed by a slash plus the file name. It answers each request from that map on a loopback port.
 * The map is read on every request, so a test may change or add entries after construction. A
 * background thread runs the loop until Dispose closes the listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace web2book {
	// Serves the files of stubs/site, and any a test puts in Files, on 127.0.0.1 at a free port.
	class Site : IDisposable {
		public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
		public string Root;
		HttpListener listener = new HttpListener();

		public Site () {
			foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "site"))) {
				Files["/" + Path.GetFileName(file)] = File.ReadAllBytes(file);
			}
			Root = "http://127.0.0.1:" + FreePort() + "/";
			listener.Prefixes.Add(Root);
			listener.Start();
			Thread thread = new Thread(Serve);
			// A background thread does not keep the test process alive once the tests end.
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Binding port 0 lets the system pick an unused port, which is read and then released so
		/// the listener can take it.
		/// </summary>
		public static int FreePort () {
			TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
			tcp.Start();
			int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
			tcp.Stop();
			return port;
		}

		void Serve () {
			try {
				while (true) {
					// Blocks until a request comes; closing the listener makes this throw, which
					// the catches below turn into the end of the thread.
					HttpListenerContext ctx = listener.GetContext();
					byte[] body;
					// Only the path is looked up, so a query string is ignored; an unknown path
					// gets 404 with an empty body.
					if (!Files.TryGetValue(ctx.Request.Url.AbsolutePath, out body)) {
						ctx.Response.StatusCode = 404;
						body = new byte[0];
					}
					ctx.Response.OutputStream.Write(body, 0, body.Length);
					ctx.Response.Close();
				}
			}
			catch (HttpListenerException) {
			}
			catch (ObjectDisposedException) {
			}
		}

		public void Dispose () {
			listener.Close();
		}
	}

}
