/*
 * Runs HTTP requests on a background thread and reports the outcome through callbacks. Start or
 * StartPermanent checks Url, both callbacks and Timeout, then launches MainWork. MainWork loops
 * while there is request text, and SendRequest performs each request. _requestText is the state
 * the caller and the worker share: Start or SetRequest fills it, and the worker clears it once a
 * request has finished. Stop aborts the thread.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.IO;

class HttpRequestInThread : LogBase, IDisposable
{
	public string Url;
	/// <summary>
	/// In SingleShot mode the returned string is ignored; in the other modes it becomes the next
	/// request text, and null means there is none.
	/// </summary>
	public Func<string, string> OnSuccess;
	public Action<string> OnError;

	bool _getFile;
	string _requestText;
	Action _onFree;

	Thread _thread;
	bool _stoped;

	public int Timeout = 40000;
	public string TimeoutMessage = "exit by timeout";

	public enum ModeE
	{
		SingleShot,
		/// <summary>
		/// Each OnSuccess result is sent as the next request, until OnSuccess returns null.
		/// </summary>
		WhileRequestResultNotNull,
		Permanent
	}

	public ModeE Mode
	{
		get;
		private set;
	}

	#region IDisposable implementation
	void IDisposable.Dispose ()
	{
		OnSuccess = null;
		OnError = null;
		Stop ();
	}
	#endregion

	static void Trace(string text)
	{
		Utils.LogNoFrameInfo ("T:" + Thread.CurrentThread.GetHashCode () + ": " + text);
	}

	void ValidateStart()
	{
		Invs.Inv (!String.IsNullOrEmpty(Url), "!string.IsNullOrEmpty(_url)");
		Invs.Inv (OnError != null, "_onError != null");
		Invs.Inv (OnSuccess != null, "_onSuccess != null");
		Invs.Inv (Timeout > 0, "Timeout > 0");
	}

	public void Start(string requestText, ModeE mode, bool getFile = false)
	{
		ValidateStart ();

		Mode = mode;
		_getFile = getFile;
		_requestText = requestText;
			
		_thread = new Thread (MainWork);
		_thread.Start ();
	}

	public void StartPermanent(Action onFree)
	{
		ValidateStart ();
	
		Mode = ModeE.Permanent;
		_onFree = onFree;
			
		_thread = new Thread (MainWork);
		_thread.Start ();
	}

	public void Stop()
	{
		if (_thread != null && !_stoped) 
		{
			_stoped = true;
			// Stop never resets _stoped, so once a thread has been aborted, later Stop calls do
			// nothing.
			_thread.Abort ();
			_thread = null;
		}
	}

	public void SetRequest(string requestText, bool getFile = false)
	{
		// A new request may only be set after the worker has cleared the previous one.
		Invs.Inv (_requestText == null, "_requestText == null");
		_requestText = requestText;
		_getFile = getFile;
	}

	string SendRequest()
	{
		WebResponse response = null;
		try 
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create (Url);
			// With getFile set, no body is written and the request keeps WebRequest's default
			// method, GET.
			if (!_getFile) 
			{
				request.ContentType = "application/x-www-form-urlencoded";
				request.Method = "POST";
				request.KeepAlive = false;
				request.Credentials = CredentialCache.DefaultCredentials;
				request.Timeout = Timeout;
				request.ReadWriteTimeout = Timeout;
                using (Stream stream = request.GetRequestStream())
				{
                    Log("SEND URL=", GetHashCode(),GetHashCode(),Url, "TEXT=", _requestText);
				    byte[] bytes = Encoding.UTF8.GetBytes (_requestText);
				    stream.Write (bytes, 0, bytes.Length);
                    stream.Close();
				}
			}
            string answer = string.Empty;
			response = request.GetResponse ();
			using (Stream stream = response.GetResponseStream()) 
			using (StreamReader sr = new StreamReader (stream)) 
			{
				string text = sr.ReadToEnd ();
                answer = text;
			}
            return answer;
		} 
		catch (Exception e) 
		{
            Trace("HTTPREQUEST error " + e.Message);
		    // The exception is rethrown so that MainWork can tell a timeout from other failures.
		    throw;
		} 
		finally 
		{
			if (response != null)
			{
				response.Close ();
				response = null;
			}
		}
	}

	void MainWork()
	{
		for (;;) 
		{
			if (_requestText == null && Mode != ModeE.Permanent)
				break;

			if (_requestText != null)
			{
                string text = null;
                bool haveError = false;
                bool haveTimeout = false;
			    
                try
                {
                    text = SendRequest();
                } catch (Exception e)
                {
                    var webEx = e as WebException;
                    haveTimeout = webEx != null && webEx.Status == WebExceptionStatus.Timeout;
                    // A timeout leaves _requestText set, so the same request is sent again, with
                    // no limit on retries.
                    if (haveTimeout)
                        continue;

                    haveError = true;
                    // Clearing the request text makes a non-Permanent loop exit on its next check.
                    _requestText = null;
                    if (OnError != null)
                        OnError(e.Message);
                }
                
                if (haveError || haveTimeout)
                    continue;
                
                // The request text is cleared before OnSuccess runs, so a SingleShot loop ends
                // after the callback.
                _requestText = null;
				if (Mode == ModeE.SingleShot)
				{
					OnSuccess (text);
				} 
				else 
				{
					_requestText = OnSuccess (text);
				}
			}
			else if (Mode == ModeE.Permanent)
			{
				// While idle in Permanent mode, the worker polls every 10 ms and calls _onFree on
				// this thread, where the caller can queue work through SetRequest.
				Thread.Sleep (10);
				_onFree ();
			}
			else
				break;
		}
	}
}
