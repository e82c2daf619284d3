// Stand-in for Unity's WWW and WWWForm: real HTTP through HttpClient. A coroutine that yields a
// WWW resumes when it is done.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly StringBuilder body = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (body.Length > 0) body.Append('&');
			body.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? string.Empty));
		}

		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public byte[] data { get { return Encoding.UTF8.GetBytes(body.ToString()); } }
	}

	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task task;

		public string text { get; private set; }
		public string error { get; private set; }
		public bool isDone { get { return task.IsCompleted; } }

		public WWW(string url)
		{
			task = Task.Run(() => Send(() => client.GetAsync(url)));
		}

		public WWW(string url, WWWForm form)
		{
			var content = new ByteArrayContent(form.data);
			content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			task = Task.Run(() => Send(() => client.PostAsync(url, content)));
		}

		async Task Send(Func<Task<HttpResponseMessage>> request)
		{
			try
			{
				HttpResponseMessage response = await request();
				text = await response.Content.ReadAsStringAsync();
				if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e)
			{
				text = string.Empty;
				error = e.Message;
			}
		}

		/// <summary>Blocks until the request ends, so the frame that resumes on it is repeatable.</summary>
		internal void Wait() { task.Wait(); }
	}
}
