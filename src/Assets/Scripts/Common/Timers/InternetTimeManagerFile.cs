using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;

namespace Assets.Plugins.TimeEvents
{
	// The internet time taken from the game server: the Date of its answer to a request for its file (the
	// admin server's address, ModelGame.Pathes), kept going with the real time elapsed since. Not valid until
	// an answer came (or after Reset); a failed request leaves the last time as it was.
	internal class InternetTimeManagerFile : IInternetTimeManager
	{
		private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

		private readonly object _lock = new object();
		private DateTime _serverTime;
		private Stopwatch _since;
		private bool _requesting;

		public DateTime Now
		{
			get
			{
				lock (_lock)
					return _since == null ? DateTime.MinValue : _serverTime + _since.Elapsed;
			}
		}

		public bool IsValidDate
		{
			get
			{
				lock (_lock)
					return _since != null;
			}
		}

		public void StartUpdateInternetTime()
		{
			lock (_lock)
			{
				if (_requesting)
					return;
				_requesting = true;
			}
			var url = ModelGame.Pathes.AdminUrl;
			Task.Run(() => Request(url));
		}

		private async Task Request(string url)
		{
			try
			{
				using (var response = await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
				{
					var date = response.Headers.Date;
					if (date.HasValue)
					{
						lock (_lock)
						{
							_serverTime = date.Value.UtcDateTime;
							_since = Stopwatch.StartNew();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Utils.Log("InternetTimeManagerFile: no answer from", url, ex.Message);
			}
			finally
			{
				lock (_lock)
					_requesting = false;
			}
		}

		public void Reset()
		{
			lock (_lock)
				_since = null;
		}
	}
}
