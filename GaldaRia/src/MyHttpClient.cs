/*
 * Sends JSON, form and multipart HTTP requests and returns the response status together with the
 * body. Each HttpClient-based call gets a new client from GetClient, which picks authentication
 * from the credentials, and disposes it once the body is read. The string methods in the STRING
 * regions make the requests. The generic overloads await them and deserialize the body with
 * Json.NET, and the synchronous ones block on .Result of the async versions. File uploads build a
 * multipart body by hand on WebRequest, and DownloadFile retries a WebClient download.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace GaldaRia
{
	public static class MyHttpClient
	{
		#region request helpers
		/// <summary>
		/// Chooses authentication by AuthType. Null credentials give a client with no auth. The
		/// exact string "Basic" sets an Authorization header holding base64 of UTF-8
		/// "user:password". Any other scheme goes into a CredentialCache on the handler. The caller
		/// disposes the returned client.
		/// </summary>
		private static HttpClient GetClient(Uri url, MyCredentials credentials)
		{
			if (credentials == null)
			{
				return new HttpClient();
			}

			if (credentials.AuthType == "Basic")
			{
				string usernamePassword = credentials.Credentials.UserName + ":" + credentials.Credentials.Password;
				string token = Convert.ToBase64String(Encoding.UTF8.GetBytes(usernamePassword));
				return new HttpClient { DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Basic", token) } };
			}

			var cache = new CredentialCache
			{
				{new Uri(url.GetLeftPart(UriPartial.Authority)), credentials.AuthType, credentials.Credentials},
			};

			return new HttpClient(new HttpClientHandler { Credentials = cache, PreAuthenticate = true });

		}
		#endregion
		#region synchronous

		/// <summary>
		/// Blocks on the async call with no cancellation, and Task.Result wraps any failure in an
		/// AggregateException.
		/// </summary>
		public static (HttpStatusCode status, string data) PostJson(object o, Uri url, MyCredentials cred)
		{
			return PostJsonAsync(o, url, cred, CancellationToken.None).Result;
		}

		public static (HttpStatusCode status, string data) PutJson(object o, Uri url, MyCredentials cred)
		{
			return PutJsonAsync(o, url, cred, CancellationToken.None).Result;
		}

		public static (HttpStatusCode status, T data) Get<T>(Uri url, MyCredentials cred)
		{
			return GetAsync<T>(url, cred, CancellationToken.None).Result;

		}

		public static async Task<(HttpStatusCode status, T data)> UploadFileAsync<T>(Uri url, string file,
			 NameValueCollection values, MyCredentials cred, CancellationToken token)
		{
			(var status, var body) = await UploadFileAsync(url, file, values, cred, token).ConfigureAwait(false);
			// A null body, which the non-generic upload returns when its request failed, yields
			// default(T) instead of being parsed.
			var data = body == null ? default(T) : JsonConvert.DeserializeObject<T>(body);
			return (status, data);
		}

		public static (HttpStatusCode status, T data) PostJson<T>(object o, Uri url, MyCredentials cred)
		{
			return PostJsonAsync<T>(o, url, cred, CancellationToken.None).Result;
		}

		public static (HttpStatusCode status, T data) PutJson<T>(object o, Uri url, MyCredentials cred)
		{
			return PutJsonAsync<T>(o,url, cred, CancellationToken.None).Result;
		}

		#endregion

		#region asynchronous

		public static async Task<(HttpStatusCode status, T data)> GetAsync<T>(Uri url, MyCredentials cred, CancellationToken token)
		{
			(HttpStatusCode status, string body) = await GetAsync(url, cred, token).ConfigureAwait(false);
			// The body is deserialized whatever the status, so an error page that is not JSON
			// makes DeserializeObject throw rather than the status being returned.
			var data = JsonConvert.DeserializeObject<T>(body);
			return (status, data);
		}


		public static async Task<(HttpStatusCode status, T data)> PostJsonAsync<T>(object o, Uri url, MyCredentials cred, CancellationToken token)
		{
			(HttpStatusCode status, string body) = await PostJsonAsync(o, url, cred, token).ConfigureAwait(false);
			var data = JsonConvert.DeserializeObject<T>(body);
			return (status, data);
		}

		public static async Task<(HttpStatusCode status, T data)> PutJsonAsync<T>(object o, Uri url, MyCredentials cred, CancellationToken token)
		{
			(HttpStatusCode status, string body) = await PutJsonAsync(o, url, cred, token).ConfigureAwait(false);
			var data = JsonConvert.DeserializeObject<T>(body);
			return (status, data);
		}


		public static async Task<(HttpStatusCode status, T data)> PostAsync<T>(Uri url, Dictionary<string, string> values, MyCredentials cred, CancellationToken token)
		{
			(HttpStatusCode status, string body) = await PostAsync(url, values, cred, token).ConfigureAwait(false);
			var data = JsonConvert.DeserializeObject<T>(body);
			return (status, data);
		}

		public static async Task<(HttpStatusCode status, T data)> PutAsync<T>(Uri url, Dictionary<string, string> values, MyCredentials cred, CancellationToken token)
		{
			(HttpStatusCode status, string body) = await PutAsync(url, values, cred, token).ConfigureAwait(false);
			var data = JsonConvert.DeserializeObject<T>(body);
			return (status, data);
		}
		#endregion

		#region STRING--synchronous

		public static (HttpStatusCode, string) Get(Uri url, MyCredentials cred)
		{
			return GetAsync(url, cred, CancellationToken.None).Result;
		}

		public static (HttpStatusCode, string) Post(Uri url, Dictionary<string, string> values,
			MyCredentials credentials)
		{
			return PostAsync(url, values, credentials, CancellationToken.None).Result;
		}

		public static (HttpStatusCode, string) Put(Uri url, Dictionary<string, string> values, MyCredentials cred)
		{
			return PutAsync(url, values, cred, CancellationToken.None).Result;
		}
		#endregion

		#region STRING--asynchronous

		/// <summary>
		/// Serializes with default Json.NET settings, so null properties are sent as JSON null,
		/// unlike PutJsonAsync. An error status does not throw: it is returned with whatever body
		/// came back. The token covers the send but is not passed to the body read.
		/// </summary>
		public static async Task<(HttpStatusCode, string)> PostJsonAsync(object o, Uri url, MyCredentials cred, CancellationToken token)
		{
			Log.WriteLine(LogLevel.Info, "PostJSON: " + url);
			using (var content = new StringContent(JsonConvert.SerializeObject(o), Encoding.UTF8, "application/json"))
			using (var httpClient = GetClient(url, cred))
			{
				var response = await httpClient.PostAsync(url, content, token).ConfigureAwait(false);
				var status = response.StatusCode;
				var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				return (status, responseContent);

			}
		}

		public static async Task<(HttpStatusCode, string)> PutJsonAsync(object o, Uri url, MyCredentials cred, CancellationToken token)
		{
			Log.WriteLine(LogLevel.Info, "PutJSON: " + url);

			// Null properties are dropped from the payload, so an object with A = 1 and B = null
			// is sent as {"A":1}.
			var json = JsonConvert.SerializeObject(o, Formatting.None,
				new JsonSerializerSettings
				{
					NullValueHandling = NullValueHandling.Ignore
				});

			using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
			using (var httpClient = GetClient(url, cred))
			{
				var response = await httpClient.PutAsync(url, content, token).ConfigureAwait(false);
				var status = response.StatusCode;
				var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				return (status, responseContent);

			}
		}


		public static async Task<(HttpStatusCode, string)> GetAsync(Uri url, MyCredentials cred, CancellationToken token)
		{
			// The query is left out: change_pas.cgi carries the old and new password in it.
			Log.WriteLine(LogLevel.Info, "GET: " + url.GetLeftPart(UriPartial.Path));
			using (HttpClient httpClient = GetClient(url, cred))
			{
				var response = await httpClient.GetAsync(url, token).ConfigureAwait(false);
				var status = response.StatusCode;
				var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				return (status, responseContent);
			}
		}


		public static async Task<(HttpStatusCode, string)> PostAsync(Uri url, Dictionary<string, string> values, MyCredentials credentials, CancellationToken token)
		{
			Log.WriteLine(LogLevel.Info, "POST: " + url);
			using (var httpClient = GetClient(url, credentials))
			{
				// FormUrlEncodedContent escapes each pair, so {a: "1 2", b: "x"} is sent as
				// a=1+2&b=x. A null dictionary makes its constructor throw.
				var response = await httpClient.PostAsync(url, new FormUrlEncodedContent(values), token).ConfigureAwait(false);
				var status = response.StatusCode;
				var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				return (status, responseContent);
			}
		}

		public static async Task<(HttpStatusCode, string)> PutAsync(Uri url, Dictionary<string, string> values, MyCredentials credentials, CancellationToken token)
		{
			Log.WriteLine(LogLevel.Info, "PUT: " + url);
			using (var httpClient = GetClient(url, credentials))
			{
				var response = await httpClient.PutAsync(url, new FormUrlEncodedContent(values), token).ConfigureAwait(false);
				var status = response.StatusCode;
				var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				return (status, responseContent);
			}
		}
		#endregion

		/// <summary>
		/// The file is read fully into memory before the task starts, so a missing or locked file
		/// throws straight to the caller. Every error inside the task instead becomes a returned
		/// status. The request runs as a long-running task because WebRequest calls block.
		/// </summary>
		public static Task<(HttpStatusCode status, string data)> UploadFileAsync(Uri url, string file,
		   NameValueCollection values, MyCredentials cred,
		   CancellationToken token)
		{
			AsyncOperationManager.CreateOperation(null);
			var ms = new MemoryStream();
			using (FileStream fileStream = File.OpenRead(file)) fileStream.CopyTo(ms);

			// Rewinds the copy so that ms.CopyTo at the file part sends the whole file rather than
			// nothing.
			ms.Position = 0;
			return Task.Factory.StartNew(() =>
			{
				try
				{
					var request = WebRequest.Create(url);
					request.Method = "POST";

					if (cred != null)
					{
						string credentials = Convert.ToBase64String(
							Encoding.UTF8.GetBytes(cred.Credentials.UserName + ":" + cred.Credentials.Password));

						request.Headers.Add(HttpRequestHeader.Authorization, "Basic " + credentials);
					}

					// The boundary is 27 dashes plus the current tick count in hex. The header
					// declares it without the extra leading "--" that each delimiter line in the
					// body carries.
					string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x", NumberFormatInfo.InvariantInfo);
					request.ContentType = "multipart/form-data; boundary=" + boundary;

					boundary = "--" + boundary;
					var content = new MemoryStream();
					// Each field becomes one part: the delimiter, a Content-Disposition line, an
					// empty line, then the UTF-8 value. With Environment.NewLine as CRLF, key "id"
					// and value "7" write the delimiter, then Content-Disposition: form-data;
					// name="id", a blank line and 7, each ended by CRLF.
					foreach (string key in values.Keys)
					{
						byte[] bytes = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
						content.Write(bytes, 0, bytes.Length);
						bytes = Encoding.ASCII.GetBytes($"Content-Disposition: form-data; name=\"{key}\"{Environment.NewLine}{Environment.NewLine}");
						content.Write(bytes, 0, bytes.Length);
						bytes = Encoding.UTF8.GetBytes(values[key] + Environment.NewLine);
						content.Write(bytes, 0, bytes.Length);
					}

					{
						byte[] bytes = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
						content.Write(bytes, 0, bytes.Length);
						bytes = Encoding.UTF8.GetBytes($"Content-Disposition: form-data; name=\"file_blob\"; filename=\"blob\"{Environment.NewLine}");
						content.Write(bytes, 0, bytes.Length);
						bytes = Encoding.ASCII.GetBytes("Content-Type: application/octet-stream" + Environment.NewLine + Environment.NewLine);
						content.Write(bytes, 0, bytes.Length);
					}
					ms.CopyTo(content);
					{
						// A CRLF ends the file data, and "--" after the delimiter closes the body.
						// The whole body is buffered and rewound so that ContentLength can be set
						// before the request stream is opened.
						byte[] bytes = Encoding.ASCII.GetBytes(Environment.NewLine);
						content.Write(bytes, 0, bytes.Length);

						bytes = Encoding.ASCII.GetBytes(boundary + "--");
						content.Write(bytes, 0, bytes.Length);
						content.Position = 0;
						request.ContentLength = content.Length;
					}
					using (var requestStream = request.GetRequestStream())
						content.CopyTo(requestStream);
					// GetResponse throws WebException for error statuses, so only success replies
					// reach this block.
					using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
					using (Stream stream = response.GetResponseStream())
					using (var body = new MemoryStream())
					{
						stream.CopyTo(body);
						return (response.StatusCode, Encoding.UTF8.GetString(body.ToArray()));
					}

				}
				catch (Exception)
				{
					// Any exception, error statuses included, becomes status 666 with a null body,
					// so callers must check the status rather than catch.
					return ((HttpStatusCode)666, null);
				}
			}, CancellationToken.None,
				TaskCreationOptions.LongRunning, TaskScheduler.Default);
		}

		/// <summary>
		/// Copies in 64 KB chunks and reports after each chunk a text and a rounded percentage of
		/// source.Length, so the source must support Length. For a 204800-byte source, the first
		/// 65536-byte chunk reports "Uploading... 64KB of 200KB" and 32. An empty source makes no
		/// report.
		/// </summary>
		public static void CopyToWithProgress(Stream source, Stream target, Action<string, int> onProgress)
		{
			if (source == null) throw new ArgumentNullException("source");
			if (target == null) throw new ArgumentNullException("target");

			long total = source.Length;
			byte[] buffer = new byte[0x10000]; // 64kB
			long copied = 0;
			int read;
			while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
			{
				target.Write(buffer, 0, read);
				copied += read;
				var progress = (string.Format("Uploading... {0}KB of {1}KB", (copied / 1024), (total / 1024)));
				var progressPercentage = (int)Math.Round(100.0 * copied / total);
				onProgress?.Invoke(progress, progressPercentage);
			}
		}


		#region Synchronous

		/// <summary>
		/// Writes the same multipart layout as UploadFileAsync, but straight to the request stream.
		/// A null file skips the file part, exceptions reach the caller, and the raw response bytes
		/// are returned.
		/// </summary>
		public static byte[] UploadFile(Uri url, string file, NameValueCollection values, MyCredentials cred)
		{
			WebRequest request = WebRequest.Create(url);
			request.Method = "POST";
			if (cred != null)
			{
				string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(cred.Credentials.UserName + ":" + cred.Credentials.Password));
				request.Headers.Add(HttpRequestHeader.Authorization, "Basic " + credentials);
			}

			string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x", NumberFormatInfo.InvariantInfo);
			request.ContentType = "multipart/form-data; boundary=" + boundary;

			boundary = "--" + boundary;
			using (Stream requestStream = request.GetRequestStream())
			{
				foreach (string key in values.Keys)
				{
					byte[] bytes = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
					requestStream.Write(bytes, 0, bytes.Length);
					bytes = Encoding.ASCII.GetBytes($"Content-Disposition: form-data; name=\"{key}\"{Environment.NewLine}{Environment.NewLine}");
					requestStream.Write(bytes, 0, bytes.Length);
					bytes = Encoding.UTF8.GetBytes(values[key] + Environment.NewLine);
					requestStream.Write(bytes, 0, bytes.Length);
				}

				if (file != null)
				{
					byte[] bytes = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
					requestStream.Write(bytes, 0, bytes.Length);
					bytes = Encoding.UTF8.GetBytes($"Content-Disposition: form-data; name=\"file_blob\"; filename=\"blob\"{Environment.NewLine}");
					requestStream.Write(bytes, 0, bytes.Length);
					bytes = Encoding.ASCII.GetBytes("Content-Type: application/octet-stream" + Environment.NewLine + Environment.NewLine);
					requestStream.Write(bytes, 0, bytes.Length);
					using (FileStream fileStream = File.OpenRead(file)) fileStream.CopyTo(requestStream);
					bytes = Encoding.ASCII.GetBytes(Environment.NewLine);
					requestStream.Write(bytes, 0, bytes.Length);
				}

				// The closing delimiter is always written, so with no fields and no file the body
				// is only --boundary--.
				byte[] trailer = Encoding.ASCII.GetBytes(boundary + "--");
				requestStream.Write(trailer, 0, trailer.Length);
			}

			using (WebResponse response = request.GetResponse())
			using (Stream stream = response.GetResponseStream())
			using (var ms = new MemoryStream())
			{
				stream?.CopyTo(ms);
				return ms.ToArray();
			}
		}

		#endregion
		/// <summary>
		/// Makes up to three attempts, each with a new WebClient and no pause between them. The
		/// first success returns true. After three failures the last exception is rethrown, and the
		/// earlier ones are lost.
		/// </summary>
		public static async Task<bool> DownloadFile(Uri url, string fileName)
		{
			Exception lastException = null;
			for (var i = 0; i < 3; ++i)
			{
				try
				{
					using (WebClient wc = new WebClient())
					{
						await wc.DownloadFileTaskAsync(url, fileName).ConfigureAwait(false);
						return true;
					}
				}
				catch (Exception ex)
				{
					lastException = ex;
				}
			}
			if (lastException != null)
			{
				throw lastException;
			}
			return false;
		}
	}

}
