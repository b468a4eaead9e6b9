/*
 * Runs one HTTP request on thread-pool threads and lets a Unity coroutine wait on it as a yield
 * instruction. Start queues either a step that writes the request body and then asks for the
 * response, or the response request alone. Each queued begin step also registers a wait that
 * aborts the request if its async handle is not signalled within the timeout. EndGetResponse
 * records the response or exception and sets the done flag last, and the public getters block the
 * calling thread until that flag is set before reading the shared fields.
 */
using System;
using System.IO; 
using System.Net;
using System.Threading; 
using UnityEngine; 

namespace UnityEngine 
{ 
	/// <summary> 
	/// Expanded version of Unity's WWW class (relatively speaking). 
	/// </summary> 
	/// <remarks> 
	/// Differences include: 
	/// * Properties for HttpWebResponse.StatusCode and WebExceptionStatus make it easier to switch based on the results of a request. 
	/// * Support for custom HTTP methods and request content types. 
	/// </remarks> 
	public class WWWEx : CustomYieldInstruction, IDisposable
	{ 
		#region Fields
		private HttpWebRequest _request;
		private HttpWebResponse _response;
		private byte[] _requestData;
		private Exception _responseException;
		/// <summary>
		/// Volatile and set only after a memory barrier, so a thread that sees true also sees the
		/// stored response and exception.
		/// </summary>
		private volatile bool _done;
		private string _responseString;
		private bool _disposed;
		private int _msTimeout;
		private RegisteredWaitHandle _abortGetStream;
		private RegisteredWaitHandle _abortGetResponse;
		#endregion

		#region Constructors
		/// <summary>
		/// A non-null optContent makes the request send that body before asking for the response;
		/// msTimeout bounds each wait step and defaults to 5000 ms.
		/// </summary>
		public WWWEx(string url, string method, string contentType, byte[] optContent, int msTimeout = 5000)
		{
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = method;
			request.ContentType = contentType;
			Start(request, optContent, msTimeout);
		}

		public WWWEx(HttpWebRequest request, byte[] optContent, int msTimeout = 5000)
		{
			Start(request, optContent, msTimeout);
		}
		#endregion

		#region Properties
		public bool IsDone { get { return _done; } }

		/// <summary>
		/// Unity keeps the yielding coroutine suspended while this is true, so it resumes once a
		/// response or failure is recorded.
		/// </summary>
		public override bool keepWaiting {
			get {
				return !IsDone;
			}
		}
		#endregion

		#region Methods
		public void Dispose() 
		{
			// Only a received response is closed; with none, nothing happens and the object stays
			// undisposed.
			if (!_disposed && _response != null)
			{
				_response.Close();
				_disposed = true;
			}
		}

		/// <summary>
		/// Blocks until done; null when no response exists, while an HTTP error status still yields
		/// a code because the WebException's response is kept.
		/// </summary>
		public HttpStatusCode? HttpStatusCode 
		{
			get 
			{
				BusyWaitUntilDone();
				return _response != null ? (HttpStatusCode?)_response.StatusCode : null;
			}
		}

		public WebExceptionStatus? WebExceptionStatus
		{
			get
			{
				BusyWaitUntilDone();
				var wcex = _responseException as WebException;
				if (wcex != null)
				{
					return wcex.Status;
				}
				return null;
			}
		}

		/// <summary>
		/// Blocks, then reads the body once and caches it; a response with no positive
		/// ContentLength, or no response at all, yields an empty string.
		/// </summary>
		public string ResponseText 
		{
			get 
			{
				if (_responseString == null)
				{
					BusyWaitUntilDone();
					if (_response != null && _response.ContentLength > 0)
					{
						using (var reader = new StreamReader(_response.GetResponseStream()))
						{
							_responseString = reader.ReadToEnd();
						}
					}
					else
					{
						_responseString = string.Empty;
					}
				}
				return _responseString;
			}
		}

		#endregion

		#region Worker Methods

		private void BusyWaitUntilDone()
		{
			// Sleeps 1 ms per check on the calling thread, so reading a result from Unity's main
			// thread stalls the frame until the request ends.
			while (!IsDone)
			{
				Thread.Sleep(1);
			}
		}

		~WWWEx()
		{
			Dispose();
		}

		private void Start(HttpWebRequest request, byte[] optContent, int msTimeout)
		{
			_msTimeout = msTimeout;
			_request = request;
			_requestData = optContent;
			WaitCallback start = optContent != null ? BeginWriteRequestStream : BeginGetResponse;
			ThreadPool.QueueUserWorkItem(start, this);
		}

		private static WaitCallback BeginWriteRequestStream = (object self) =>
		{
			var _this = (WWWEx)self;

			var ar = _this._request.BeginGetRequestStream(EndWriteRequestStream, self);
			// Runs the abort callback once, on completion or after _msTimeout milliseconds. The callback can run on
			// another thread before the handle is stored here (a request done at once), so both take this lock.
			lock (_this)
			{
				_this._abortGetStream = ThreadPool.RegisterWaitForSingleObject(
					ar.AsyncWaitHandle, AbortGetStreamOnTimeout, _this, _this._msTimeout, true);
			}
		};

		private static AsyncCallback EndWriteRequestStream = (IAsyncResult result) =>
		{
			var _this = (WWWEx)result.AsyncState;
			try
			{
				using (var stream = _this._request.EndGetRequestStream(result))
				{
					stream.Write(_this._requestData, 0, _this._requestData.Length);
				}
				_this._request.BeginGetResponse(EndGetResponse, _this);
			}
			catch (Exception ex)
			{
				_this._responseException = ex;
				Thread.MemoryBarrier();
				_this._done = true;
			}
		};

		private static WaitOrTimerCallback AbortGetStreamOnTimeout = new WaitOrTimerCallback(
		(object context, bool timeOut) =>
		{
			var _this = context as WWWEx;
			// A timeout means the handle was not signalled within _msTimeout; Abort makes the
			// pending End call throw, which ends the request through the catch paths.
			if (timeOut)
			{
				_this._request.Abort();
			}
			// Releases the wait registration whether or not it timed out, once it is stored.
			lock (_this)
			{
				_this._abortGetStream.Unregister(null);
			}
		});

		private static WaitOrTimerCallback AbortGetResponseOnTimeout = new WaitOrTimerCallback(
			(object context, bool timeOut) => 
			{
				var _this = context as WWWEx;
				if (timeOut)
				{
					_this._request.Abort();
				}
				lock (_this)
				{
					_this._abortGetResponse.Unregister(null);
				}
			});

		private static WaitCallback BeginGetResponse = (object self) =>
		{
			var _this = (WWWEx)self;
			var ar = _this._request.BeginGetResponse(EndGetResponse, self);
			lock (_this)
			{
				_this._abortGetResponse = ThreadPool.RegisterWaitForSingleObject(
					ar.AsyncWaitHandle, AbortGetResponseOnTimeout, _this, _this._msTimeout, true);
			}
		};

		private static AsyncCallback EndGetResponse = (IAsyncResult result) =>
		{
			var _this = (WWWEx)result.AsyncState;
			try
			{
				_this._response = (HttpWebResponse)_this._request.EndGetResponse(result);
			}
			catch (WebException webException)
			{
				_this._responseException = webException;
				// Error statuses arrive as a WebException that can carry the response; network
				// failures leave it null.
				_this._response = (HttpWebResponse)webException.Response;
			}
			catch (Exception ex)
			{
				_this._responseException = ex;
			}
			Thread.MemoryBarrier();
			_this._done = true;
		};

		#endregion
	}
} 
