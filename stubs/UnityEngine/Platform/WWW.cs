// Stand-in for the engine's WWW: a real HTTP GET, started when it is made, through the proxy the environment names (http_proxy).
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient s_client = new HttpClient();

		readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
		readonly Task<string> m_task;
		string m_error;

		public WWW(string url)
		{
			m_task = Get(url);
		}

		async Task<string> Get(string url)
		{
			try
			{
				using (var response = await s_client.GetAsync(url, m_cancel.Token).ConfigureAwait(false))
				{
					string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode) m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
					return body;
				}
			}
			catch (Exception e)
			{
				m_error = e.Message;
				return "";
			}
		}

		public bool isDone { get { return m_task.IsCompleted; } }
		/// <summary>Null on success, else what went wrong.</summary>
		public string error { get { return isDone ? m_error : null; } }
		public string text { get { return isDone ? m_task.Result : ""; } }
		public override bool keepWaiting { get { return !isDone; } }

		public void Dispose() { m_cancel.Cancel(); }

		/// <summary>URL-encodes s, spaces as '+'.</summary>
		public static string EscapeURL(string s) { return System.Net.WebUtility.UrlEncode(s); }
	}
}
