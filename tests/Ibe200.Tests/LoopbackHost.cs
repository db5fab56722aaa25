using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Ibe200.Tests
{
	/// <summary>
	/// An HTTP partner on 127.0.0.1 (a port the system picks): an HttpListener whose requests the
	/// subclass answers (Handle) on a background thread. An exception there is kept in LastError and
	/// answered with status 500 and its message.
	/// </summary>
	public abstract class LoopbackHost : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();
		public readonly string Url;
		public Exception LastError;

		protected LoopbackHost(string path)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port + path;
			listener.Prefixes.Add(Url);
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		protected abstract void Handle(HttpListenerContext context);

		/// <summary>The request's headers as "Name: value" lines.</summary>
		protected static string HeaderText(HttpListenerRequest request)
		{
			StringBuilder headers = new StringBuilder();
			foreach (string name in request.Headers.AllKeys)
			{
				headers.Append(name).Append(": ").Append(request.Headers[name]).Append("\r\n");
			}
			return headers.ToString();
		}

		protected static byte[] Body(HttpListenerRequest request)
		{
			MemoryStream body = new MemoryStream();
			request.InputStream.CopyTo(body);
			return body.ToArray();
		}

		private void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Handle(context);
				}
				catch (Exception ex)
				{
					LastError = ex;
					context.Response.StatusCode = 500;
					byte[] text = Encoding.UTF8.GetBytes(ex.Message);
					context.Response.OutputStream.Write(text, 0, text.Length);
				}
				context.Response.Close();
			}
		}

		public void Dispose()
		{
			listener.Stop();
			listener.Close();
		}
	}
}
