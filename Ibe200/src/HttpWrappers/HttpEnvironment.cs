using System;

namespace HttpWrappers
{
    /// <summary>
    /// Flush forwards to the response wrapper's Flush when built from a response, and otherwise
    /// to the request wrapper's FlushBody.
    /// </summary>
    public class ResponseFlusher
    {
        private HttpRequestData request;
        private HttpResponse response;
        public ResponseFlusher(HttpRequestData wr) { request = wr; }
        public ResponseFlusher(HttpResponse resp) { response = resp; }
        public void Flush() { if (response != null) response.Flush(); else request.FlushBody(); }
    }
}
namespace HttpWrappers
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using Microsoft.AspNetCore.Http;
    using Microsoft.Extensions.Primitives;

		using System.IO;


    /// <summary>
    /// Wraps an ASP.NET Core request so the receiver can read the body synchronously and read
    /// headers as a NameValueCollection.
    /// </summary>
    public class HttpRequestData
    {
        HttpRequest request;

        NameValueCollection headers;

        SynchronousStream syncStream;

        /// <summary>
        /// Creates a new HttpRequestData instance.
        /// </summary>
        public HttpRequestData(HttpRequest request, bool use_sync) {
            this.request = request;

            // When the host forbids synchronous I/O, reads go through SynchronousStream, which
            // blocks on the async calls. Otherwise the raw body is handed out and synchronous
            // reads go straight to it.
            if(!use_sync) {
                this.syncStream = new SynchronousStream(this.request.Body);
            }
        }

        /// <summary>
        /// Returns a stream for reading the contents of the request from the client.
        /// </summary>
        public Stream Body {
            get {
                if (syncStream != null)
                    return syncStream;
                return request.Body;
            }
        }

        /// <summary>
        /// Returns the host name.
        /// </summary>
        public string HostName {
            get { return request.Host.Host; }
        }

        /// <summary>
        /// Returns the address of the client.
        /// </summary>
        public string RemoteAddress {
            get { return System.Convert.ToString(request.HttpContext.Connection.RemoteIpAddress); }
        }

        /// <summary>
        /// Returns the physical directory of the server application.
        /// </summary>
        public string WorkingDirectory {
            get { return System.Environment.CurrentDirectory; }

        }

        /// <summary>
        /// Returns a collection of all HTTP headers.
        /// </summary>
        public NameValueCollection Headers {
            // Each call clears and refills the same collection, so a reference kept from an
            // earlier call shows the latest snapshot, and any edits made to it are lost on the
            // next get.
            get {
                if (headers == null)
                    headers = new NameValueCollection();
                else
                    headers.Clear();

                // StringValues.ToString joins a header sent with several values into one
                // comma-separated entry, so each name appears once.
                foreach (KeyValuePair<string, StringValues> header in request.Headers)
                    headers.Add(header.Key.ToString(), header.Value.ToString());

                return headers;
            }
        }

        /// <summary>
        /// Adds an HTTP header to the request.
        /// </summary>
        public void AddHeader(string name, string value) {
            request.Headers.Add(name, value);
        }

        /// <summary>
        /// Flushes the request.
        /// </summary>
        public void FlushBody() {
            request.Body.Flush();
        }
    }

    /// <summary>
    /// Stream that passes read operations along to the server. HttpContext does not natively support sync reads and writes.
    /// </summary>
    internal class SynchronousStream:System.IO.Stream
    {
        /// <summary>
        /// Turns each synchronous Read, Write and Flush into a blocking wait on the async
        /// counterpart. Seek, Length, Position and SetLength pass straight through and behave as
        /// the inner stream does.
        /// </summary>
        System.IO.Stream inner = null;

        public SynchronousStream(System.IO.Stream stream) {
            inner = stream;
        }

        public override bool CanRead
        {
            get { return inner.CanRead; }
        }

        public override bool CanSeek
        {
            get { return inner.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return inner.CanWrite; }
        }

        public override long Length
        {
            get { return inner.Length; }
        }

        public override long Position
        {
            get
            {
                return inner.Position;
            }
            set
            {
                inner.Position = value;
            }
        }

        public override void Flush()
        {
            // Blocks the calling thread until the asynchronous flush completes.
            inner.FlushAsync().GetAwaiter().GetResult();
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            return inner.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            inner.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            inner.WriteAsync(buffer, offset, count).GetAwaiter().GetResult();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return inner.ReadAsync(buffer, offset, count).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Allocates a one-byte buffer on every call. Zero bytes read means end of stream, which
        /// the Stream contract reports as -1.
        /// </summary>
        public override int ReadByte()
        {
            byte[] buffer = new byte[1];
            int read = Read(buffer, 0, 1);
            return read == 0 ? -1 : buffer[0];
        }
    }
}
namespace HttpWrappers
{
    using Microsoft.AspNetCore.Http;
    using Microsoft.Extensions.Primitives;


    /// <summary>
    /// Shares its name with the ASP.NET Core type, so the wrapped field is fully qualified.
    /// </summary>
    public class HttpResponse
    {
        Microsoft.AspNetCore.Http.HttpResponse response;
        SynchronousStream syncStream;
        bool allowSync = true;

        public HttpResponse(Microsoft.AspNetCore.Http.HttpResponse response, bool allowSync) {
            this.response = response;
            this.allowSync = allowSync;

            // Same rule as the request: the blocking wrapper is used only when synchronous I/O is
            // disallowed.
            if (!allowSync) {
                this.syncStream = new SynchronousStream(this.response.Body);
            }
        }


        /// <summary>
        /// Gets/sets the status code for the response.
        /// </summary>
        public int StatusCode {
            get { return response.StatusCode; }
            set { response.StatusCode = value; }
        }

        /// <summary>
        ///  Returns a stream for writing the response to the client.
        /// </summary>
        public System.IO.Stream Body {
            get {
                if (syncStream != null)
                    return syncStream;
                return response.Body;
            }
        }

        /// <summary>
        /// Sets the value of an HTTP header.
        /// </summary>
        public void AddHeader(string name, string value) {
            response.Headers.Add(name, value);
        }

        /// <summary>
        /// Writes a byte array to the client.
        /// </summary>
        public void WriteBytes(Byte[] data) {
            // Writes to response.Body directly rather than through Body, blocking on WriteAsync
            // when synchronous I/O is disallowed. A null array throws at data.Length.
            if (allowSync) {
                response.Body.Write(data, 0, data.Length);
            } else {
                response.Body.WriteAsync(data, 0, data.Length).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Flushes the response content.
        /// </summary>
        public void Flush() {
            if (allowSync) {
                response.Body.Flush();
            } else {
                response.Body.FlushAsync().GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Closes the connection to the client.
        /// </summary>
        public void Close() {
            response.Body.Close();
        }
        /// <summary>
        /// Writes a string to the client.
        /// </summary>
        public void WriteText(string output) {
            // The text-to-byte encoding is decided by StringUtil.ToBytes, not here.
            byte[] bytes = Ibe200.Database.StringUtil.GetBytes(output);
            WriteBytes(bytes);
        }

        /// <summary>
        /// End is not supported for CoreCLR.
        /// </summary>
        public void EndResponse()
        {
            // Always throws, so any caller that reaches it fails the request.
            throw new System.Exception("End() is not supported for CoreCLR.");
        }
    }

		/// <summary>
		/// Builds the request, response and flusher once per context, and all three share one
		/// decision about synchronous I/O.
		/// </summary>
		public class HttpEnvironment
		{
			HttpContext context;
			HttpRequestData request;
			HttpResponse response;
			ResponseFlusher flusher;
			/// <summary>
			/// Always returns null; no current context is available.
			/// </summary>
			public static HttpEnvironment Current {
				get {
					return null;

				}
			}

			/// <summary>
			/// Creates a new HttpEnvironment instance.
			/// </summary>
			public HttpEnvironment(HttpContext context) {
				this.context = context;

				// Stays true when the body-control feature is absent or the lookup throws, and
				// then the body streams are used without the blocking wrapper.
				bool allow_sync = true;

				try{
					var bodyControl = this.context.Features.Get<Microsoft.AspNetCore.Http.Features.IHttpBodyControlFeature>();
					if (bodyControl != null)
						allow_sync = bodyControl.AllowSynchronousIO;

				}catch{
					//Just in case a future .Net code removes Microsoft.AspNetCore.Http.Features
				}

				// The response must exist before the flusher, which keeps a reference to it.
				this.request = new HttpRequestData(this.context.Request, allow_sync);
				this.response = new HttpResponse(this.context.Response, allow_sync);
				this.flusher = new ResponseFlusher(this.response);
			}

			/// <summary>
			/// Gets the HttpRequestData object associated with the current request.
			/// </summary>
			public HttpRequestData Request {
				get { return request; }
			}

			/// <summary>
			/// Gets the HttpResponse object associated with the current request.
			/// </summary>
			public HttpResponse Response {
				get { return response; }
			}

			public ResponseFlusher Flusher {
				get { return flusher; }
			}
		}
}
