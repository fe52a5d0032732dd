/*
 * Collects small helpers: hex formatting of MAC bytes, a ping check, a readable duration text, and
 * version lookups over HTTP.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace GaldaRia
{
	public static class Tools
	{
		public static string ToMacAddress(this byte[] bytes)
		{
			// Bytes {0x00, 0x1A, 0xFF} give "00-1A-FF", and an empty array gives an empty string.
			return string.Join("-", bytes.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)).ToArray());
		}

		/// <summary>
		/// Returns true only for a Success reply. A PingException gives false, and other exception
		/// types are not caught.
		/// </summary>
		public static bool PingHost(string nameOrAddress)
		{
			Log.WriteLine(LogLevel.Info, "Pinging " + nameOrAddress);

			var pingable = false;
			Ping pinger = null;

			try
			{
				pinger = new Ping();
				var reply = pinger.Send(nameOrAddress);
				pingable = (reply?.Status == IPStatus.Success);
				if (pingable)
				{
					Log.WriteLine(LogLevel.Info, "Device is online " + nameOrAddress);
				}
			}
			catch (PingException)
			{
				// Discard PingExceptions and return false;
			}
			finally
			{
				pinger?.Dispose();
			}

			return pingable;
		}

		/// <summary>
		/// The hours, minutes and seconds components are used, with whole days taken from
		/// TotalDays. Zero parts are dropped, and the seconds part is dropped if four remain. The
		/// last part is joined with "and", so 1 day 2:03:04 gives "1 day, 2 hours and 3 minutes". A
		/// zero span gives "".
		/// </summary>
		public static string FormatTimeSpan(TimeSpan? timeSpan)
		{
			if (timeSpan == null) return null;
			Func<Tuple<int, string>, string> formatTimePair = (t) => $"{t.Item1} {t.Item2 + (t.Item1 == 1 ? string.Empty : "s")}";
			var parts = new List<Tuple<int, string>>
			{
				Tuple.Create((int) timeSpan?.TotalDays, "day"),
				Tuple.Create(timeSpan?.Hours ?? 0, "hour"),
				Tuple.Create(timeSpan?.Minutes ?? 0, "minute"),
				Tuple.Create(timeSpan?.Seconds ?? 0, "second"),

			};
			parts.RemoveAll(i => i.Item1 == 0);

			var last = "";
			if (parts.Count > 1)
			{
				if (parts.Count > 3)
				{
					parts.RemoveAt(parts.Count - 1);
				}
				var lastPart = parts[parts.Count - 1];
				parts.RemoveAt(parts.Count - 1);
				last = " and " + formatTimePair(lastPart);
			}

			return String.Join(", ", parts.Select(formatTimePair)) + last;
		}

		/// <summary>
		/// Reads the text between "Version: " and "&lt;/div&gt;" on the device page. A network
		/// error, a missing anchor or an unparsable version all return the fixed fallback.
		/// </summary>
		public static async Task<Version> GetWebAppVersion(string ip)
		{
			try
			{
				var url = $"http://{ip}/webapp/";
				using (var client = new HttpClient())
				using (var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Get, url))
				using (var response = await client.SendAsync(request).ConfigureAwait(false))
				{
					var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
					return new Version(responseString.Between("Version: ", "</div>"));
				}
			}
			catch (Exception)
			{
				return new Version(0, 19, 101, 0);
			}
		}

		/// <summary>
		/// The version comes from the Last-Modified header: minor is the year minus 2000 and build
		/// is month * 100 + day, so month 7, day 4 gives build 704. A non-OK reply or a missing
		/// header gives 1.1.1.1. A timeout after 5 seconds is not caught.
		/// </summary>
		public static async Task<Version> GetLatestFirmwareVersion(string url)
		{
			var client = new HttpClient();
			var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Head, url);
			var response = await client.SendAsync(request, new System.Threading.CancellationTokenSource(5000).Token).ConfigureAwait(false);
			if (response.StatusCode == HttpStatusCode.OK)
			{
				if (response.Content.Headers.LastModified.HasValue)
				{
					var timeStamp = response.Content.Headers.LastModified.Value;
					return new Version(1, timeStamp.Year - 2000, timeStamp.Month * 100 + timeStamp.Day);
				}
			}
			return new Version(1, 1, 1, 1);
		}
	}

}
