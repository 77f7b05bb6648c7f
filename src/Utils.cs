/*
 * Fetches a URL with a blocking GET on one shared HttpClient and returns the body as text or
 * bytes, or null with the exception message in errMsg.
 */
using System;
using System.Net.Http;

namespace web2book {
	public static class Utils {
		static readonly HttpClient client = new HttpClient();

		// The whole response of a successful GET; on any failure errMsg tells why and null is returned.
		static HttpContent Get (string url, ref string errMsg) {
			try {
				HttpResponseMessage rsp = client.GetAsync(url).GetAwaiter().GetResult();
				// Throws for a non-success status code, so an HTTP error takes the same catch path
				// as a network error.
				rsp.EnsureSuccessStatusCode();
				return rsp.Content;
			}
			catch (Exception e) {
				errMsg = e.Message;
				return null;
			}
		}

		/// <summary>
		/// On success errMsg is left as the caller passed it.
		/// </summary>
		public static string ReadWebPage (string url, ref string errMsg) {
			HttpContent content = Get(url, ref errMsg);
			return content == null ? null : content.ReadAsStringAsync().GetAwaiter().GetResult();
		}

		public static byte[] GetBinaryFileFromWeb (string url, ref string errMsg) {
			HttpContent content = Get(url, ref errMsg);
			return content == null ? null : content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
		}
	}

}
