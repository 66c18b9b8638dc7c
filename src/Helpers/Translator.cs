/*
 * Sends text to the Microsoft Translator TranslateArray endpoint and returns Portuguese
 * translations. Both Translate overloads JSON-encode their input as an array, URL-encode it into a
 * GET query with an empty source language, and pass the URL to Download. Download returns the
 * response body as a UTF-8 string, or null when the status is neither 200 nor 400 or the request
 * fails. Each overload then cuts the body from its first "[{", HTML-decodes it, wraps it as
 * {"translates": ...} and decodes it into TranslatorObject.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

using System.Linq;
using Android.Content.PM;
using Android.Views;

using RennoTo.Helpers;

namespace RennoTo.Helpers
{
	public class Translator
	{
		/// <summary>
		/// Returns the translated texts in response order, or an empty list when the download
		/// fails, the response cannot be parsed, or the number of translations differs from
		/// lista.Count. Exceptions during parsing are logged, not thrown.
		/// </summary>
		public async Task<List<string>> Translate(List<string> lista)
		{
			string str = HelperClass.JsonEncode(lista);

			string strA = WebUtility.UrlEncode(str);
			// strB removes the U+FFFE and U+FFFF noncharacters before encoding; strA is sent only
			// if that leaves an empty string.
			string strB = WebUtility.UrlEncode
						(str.Replace("\uFFFE", "", StringComparison.OrdinalIgnoreCase).
						Replace("\uFFFF", "", StringComparison.OrdinalIgnoreCase));

			string url = "https://api.microsofttranslator.com/V2/Ajax.svc/TranslateArray"
						+ "?appId=YOUR_TRANSLATOR_APP_ID&from=&texts="
						+ (string.IsNullOrEmpty(strB) ? strA : strB)
						+ "&to=pt";

			string ret = await Download(url);

			List<string> _lista = new List<string>();

			try
			{
				if (!string.IsNullOrEmpty(ret))
				{
					// Wrapping the text from the first "[{" gives a JSON object whose translates
					// property holds the array. If "[{" is absent, IndexOf returns -1 and
					// Substring throws, which the catch below logs.
					ret = "{\"translates\": " + WebUtility.HtmlDecode(ret.Substring(ret.IndexOf("[{", StringComparison.CurrentCulture)).Trim()) + "}";

					TranslatorObject obj = HelperClass.JsonDecode<TranslatorObject>(ret, new TranslatorObject());

					// Equal counts keep each output index paired with the same input index; a
					// partial answer yields an empty list rather than a shifted one.
					if (obj != null && obj.translates != null && obj.translates.Count == lista.Count)
					{
						foreach (Translates translate in obj.translates)
						{
							_lista.Add(translate.TranslatedText);
						}
					}
				}
			}
			catch (Exception ex)
			{
				HelperClass.Log("Translate Exception: " + ex.Message + " -> " + ex.StackTrace);
			}

			return _lista;
		}

		/// <summary>
		/// Returns str unchanged whenever the download, the "[{" check or the single-result check
		/// fails.
		/// </summary>
		public async Task<string> Translate(string str)
		{
			// The text is sent as a one-item JSON array, so quotes, backslashes and newlines are
			// escaped.
			string strA = WebUtility.UrlEncode(HelperClass.JsonEncode(new[] { str }));

			string url = "https://api.microsofttranslator.com/V2/Ajax.svc/TranslateArray"
						+ "?appId=YOUR_TRANSLATOR_APP_ID&from=&texts="
						+ strA
						+ "&to=pt";

			string ret = await Download(url);

			string _str = str;

			if (!string.IsNullOrEmpty(ret) && ret.IndexOf("[{", StringComparison.CurrentCulture) >= 0)
			{
				ret = "{\"translates\": " + WebUtility.HtmlDecode(ret.Substring(ret.IndexOf("[{", StringComparison.CurrentCulture)).Trim()) + "}";

				TranslatorObject obj = HelperClass.JsonDecode<TranslatorObject>(ret, new TranslatorObject());

				if (obj != null && obj.translates != null && obj.translates.Count == 1)
				{
					_str = obj.translates[0].TranslatedText;
				}
			}

			return _str;
		}

		/// <summary>
		/// Sends GET when data is null, otherwise POSTs data as JSON with the HelperClass.cancelAll
		/// token. The client gives up after 10 seconds through HttpClient.Timeout.
		/// </summary>
		private async Task<string> Download(string url, string data = null)
		{
			string ret = null;

			try
			{
				TimeSpan timeout = TimeSpan.FromMilliseconds(10000);

				HttpRequestMessage request = null;

				// Passing false leaves the shared HelperClass.MyHttpHandler undisposed when this
				// client is disposed, so later calls can reuse it.
				using (HttpClient httpClient = new HttpClient(HelperClass.MyHttpHandler, false))
				{
					httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (Windows NT 10.0; WOW64; rv:63.0) Gecko/20100101 Firefox/63.0");

					httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Accept-Language", "pt-BR,pt;q=0.8,en-US;q=0.5,en;q=0.3");
					httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Referer", "https://t.17track.net/pt");
					httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Origin", "https://t.17track.net");
					httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Accept", "*/*");
					httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");
					httpClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "Mozilla/5.0 (Windows NT 10.0; WOW64; rv:63.0) Gecko/20100101 Firefox/63.0");
					httpClient.DefaultRequestHeaders.TryAddWithoutValidation("X-ClientTraceId", "7290fbd5f9a048fbb6da505a9dd85361");
					httpClient.DefaultRequestHeaders.TryAddWithoutValidation("X-MT-Signature", "YOUR_MT_SIGNATURE");

					httpClient.Timeout = timeout;

					HttpResponseMessage response = null;

					if (data == null)
					{
						request = new HttpRequestMessage(HttpMethod.Get, url);
						response = await httpClient.SendAsync(request);
					}
					else
					{
						StringContent content = new StringContent(data, UnicodeEncoding.UTF8, "application/json");

						response = await httpClient.PostAsync(new Uri(url), content, HelperClass.cancelAll.Token);
					}

					if (response != null)
					{
						// A 400 body is also read and returned; it lacks the expected array, so
						// the Translate methods end with their empty or unchanged fallback.
						if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.BadRequest)
						{
							if (response.StatusCode == System.Net.HttpStatusCode.OK)
								response.EnsureSuccessStatusCode();

							try
							{
								byte[] buffer = await response.Content.ReadAsByteArrayAsync();
								ret = Encoding.GetEncoding("utf-8").GetString(buffer, 0, buffer.Length);
								response.Dispose(); httpClient.Dispose(); response = null; request = null;
							}
							catch (Exception ex)
							{
								HelperClass.Log("Translate.Api.Download: " + ex.Message);
							}
						}
					}
				}
			}
			catch (OperationCanceledException)
			{
				// HttpClient reports its timeout, and cancellation through cancelAll, as
				// TaskCanceledException, a subclass of the type caught here.
				HelperClass.Log("Translate.Api.Timeout");
			}
			catch (Exception ex)
			{
				HelperClass.Log("Translate.Api.Download #2: " + ex.Message);
			}

			return ret;
		}

		/// <summary>
		/// Target of the wrapped response; translates matches the key added by the Translate
		/// methods.
		/// </summary>
		private class TranslatorObject
		{
			public List<Translates> translates { get; set; }
		}

		/// <summary>
		/// One element of the response array; only TranslatedText is read.
		/// </summary>
		private class Translates
		{
			public string From { get; set; }
			public List<int> OriginalTextSentenceLengths { get; set; }
			public string TranslatedText { get; set; }
			public List<int> TranslatedTextSentenceLengths { get; set; }
		}
	}
}
