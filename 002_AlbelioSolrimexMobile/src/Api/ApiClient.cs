/*
 * Static helpers that send JSON and file requests to the app's server API through one shared
 * HttpClient. Instance builds that client on first use from the customer server address, and it
 * also creates the shared JSON options used to read and write bodies. On every access it copies
 * the stored auth token into the Authorization header. The GET and PUT helpers retry certain
 * connection failures, matched by the text of the exception message. The upload methods send a
 * file's bytes as a multipart POST and count only HTTP 200 as success.
 */
using Albelio.Solrimex.MobileMaui;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

namespace Albelio.Solrimex.Mobile.Api
{
	public class ApiClient
	{
		static HttpClient client;
		static HttpClient downloadclient;
		static HttpClient uploadclient;
		/// <summary>
		/// Created together with the client inside Instance, so it stays null until Instance has
		/// been read once. It enables case-insensitive property matching and public fields.
		/// </summary>
		static JsonSerializerOptions options;
		public static HttpClient Instance
		{
			get
			{
				if (client == null)
				{
					options = new JsonSerializerOptions() { PropertyNameCaseInsensitive = true, IncludeFields = true };
					client = new HttpClient(new HttpClientHandler
					{
						AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
						ServerCertificateCustomValidationCallback = (message, cert, chain, errors) =>
						{
							return errors == SslPolicyErrors.None;
						}
					}) ;

					ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
					
					// Sends Connection: close on each request, so connections are not kept open
					// between calls.
					client.DefaultRequestHeaders.ConnectionClose = true;
					client.Timeout = new TimeSpan(0, 3, 0);  // 3 minutes
					client.BaseAddress = new Uri($"{App.CustomerSettings.ServerApiAddress}/");
					client.DefaultRequestHeaders.Accept.Clear();
					client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
					client.DefaultRequestHeaders.Add("ApiKey", "YOUR_API_KEY");
					client.DefaultRequestHeaders.Add("version", ServiceSettings.Version);
				}

				// Runs on every access, not only at creation, so a token saved to Preferences
				// after the client was built is sent on the next call. When the key is absent, any
				// header set earlier stays on the client.
				if(Preferences.ContainsKey("AuthToken"))
					client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Preferences.Get("AuthToken", ""));

				return client;
			}
		}

		/// <summary>
		/// Has no try block, so network exceptions reach the caller. A non-success status or a
		/// blank body returns null.
		/// </summary>
		public static async Task<T> GetSingleAsync<T>(string path) where T : class
		{
			HttpResponseMessage httpResponse = null;
			httpResponse = await Instance.GetAsync(path);
			if (httpResponse != null && httpResponse.IsSuccessStatusCode)
			{
				var content = await httpResponse.Content.ReadAsStringAsync();
				if (!string.IsNullOrWhiteSpace(content))
				{
					var objects = System.Text.Json.JsonSerializer.Deserialize<T>(content, options);
					return objects;
				}
			}
			return default(T);
		}

		public static async Task<List<T>> GetMultipleAsync<T>(string path) where T : class
		{
			HttpResponseMessage httpResponse = null;
			try
			{
				httpResponse = await Instance.GetAsync(path);
			}
			catch (Exception ec)
			{
				Console.WriteLine(ec.ToString());
				// Only failures whose message contains one of these fragments are retried; any
				// other exception leaves httpResponse null, and the method returns null. For
				// example, a "Failed to connect" error leads to up to three more attempts, each
				// after a 750 ms pause (2.25 s of waiting in all), and null if all three fail.
				if (ec.Message.ToLower().Contains("failed to connect") || ec.Message.ToLower().Contains("read error") || ec.Message.ToLower().Contains("unexpected end of stream") || ec.Message.ToLower().Contains("eofexception"))
				{
					var times = 3;
					int i = 0;
					while (i < times)
					{
						await Task.Delay(750);
						try
						{
							httpResponse = await Instance.GetAsync(path);
							// Setting i to times and breaking both end the loop once a request
							// completes, whatever its status code.
							i = times;
							break;
						}
						catch
						{
							i++;
						}
					}
				}
			}


			if (httpResponse != null && httpResponse.IsSuccessStatusCode)
			{
				var content = await httpResponse.Content.ReadAsStringAsync();
				if (!string.IsNullOrWhiteSpace(content))
				{
					var objects = System.Text.Json.JsonSerializer.Deserialize<List<T>>(content, options);
					return objects;
				}
			}
			return null;
		}

		/// <summary>
		/// Uses the same retry rule as GetMultipleAsync but returns the raw response. It returns
		/// null when the first attempt fails with an unmatched message or when every retry throws.
		/// </summary>
		public static async Task<HttpResponseMessage> GetAsync(string path)
		{
			HttpResponseMessage httpResponse = null;
			try
			{
				httpResponse = await Instance.GetAsync(path);
			}
			catch (Exception ec)
			{
				if (ec.Message.ToLower().Contains("failed to connect") || ec.Message.ToLower().Contains("read error") || ec.Message.ToLower().Contains("unexpected end of stream") || ec.Message.ToLower().Contains("eofexception"))
				{
					var times = 3;
					int i = 0;
					while (i < times)
					{
						await Task.Delay(750);
						try
						{
							httpResponse = await Instance.GetAsync(path);
							i = times;
							break;
						}
						catch
						{
							i++;
						}
					}
				}
			}


			return httpResponse;
		}
		/// <summary>
		/// Serializes with Newtonsoft.Json defaults rather than the shared options, so member
		/// naming can differ from the generic Post&lt;T&gt; and Put&lt;T&gt;.
		/// </summary>
		public static Task<HttpResponseMessage> Post(string url, object data)
		{
			var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");
			return Instance.PostAsync(url, content);
		}

		/// <summary>
		/// Sends no body and returns only whether the status is a success code. A null response
		/// gives false.
		/// </summary>
		public static async Task<bool> Post<T>(string url) where T : class
		{
			var response = await Instance.PostAsync(url, null);
			if (response != null)
			{
				var jsonResponse = await response.Content.ReadAsStringAsync();
				return response.IsSuccessStatusCode;
			}
			return false;
		}

		public static async Task<T> Post<T>(string url, object data) where T : class
		{
			// The body is serialized before Instance is read, so options is non-null only if the
			// client already exists. With null options, System.Text.Json falls back to its default
			// settings.
			var serialized = System.Text.Json.JsonSerializer.Serialize(data, options);
			var content = new StringContent(serialized, System.Text.Encoding.UTF8, "application/json");
			var response = await Instance.PostAsync(url, content);
			if (response != null)
			{
				var jsonResponse = await response.Content.ReadAsStringAsync();
				if (response.IsSuccessStatusCode)
				{
					if (!string.IsNullOrWhiteSpace(jsonResponse))
					{
						var o = System.Text.Json.JsonSerializer.Deserialize<T>(jsonResponse, options);
						return o;
					}
				}
				else
				{
					// Error bodies are written to the console, and the caller receives null in the
					// same way as for an empty success body.
					Console.WriteLine(jsonResponse);
				}
			}
			return null;
		}

		public static async Task<T> Put<T>(string url, object data) where T : class
		{

			var content = new StringContent(System.Text.Json.JsonSerializer.Serialize(data, options), System.Text.Encoding.UTF8, "application/json");
			var response = await Instance.PutAsync(url, content);
			if (response != null)
			{
				var jsonResponse = await response.Content.ReadAsStringAsync();
				if (response.IsSuccessStatusCode)
				{
					if (!string.IsNullOrWhiteSpace(jsonResponse))
					{
						var o = System.Text.Json.JsonSerializer.Deserialize<T>(jsonResponse, options);
						return o;
					}
				}
				else
				{
					Console.WriteLine(jsonResponse);
				}
			}
			return null;
		}

		/// <summary>
		/// Has one slot, so only one Put(url, data) runs at a time across the app, and later
		/// callers wait in WaitAsync.
		/// </summary>
		private static SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
		public static async Task<HttpResponseMessage> Put(string url, object data)
		{
			
			HttpResponseMessage httpResponse = null;
			await semaphoreSlim.WaitAsync();

			try
			{ 
			var x = JsonConvert.SerializeObject(data);
			var content = new StringContent(x, System.Text.Encoding.UTF8, "application/json");
			try
			{
				httpResponse = await Instance.PutAsync(url, content);
			}
			catch (Exception ec)
			{
				// Retries only on these message fragments, with a 4 second pause before each of up
				// to three attempts. A failed call can therefore hold the semaphore for at least
				// 12 seconds.
				if (ec.Message.ToLower().Contains("unexpected end of stream") || ec.Message.ToLower().Contains("java.io.eofexception") || ec.Message.ToLower().Contains("failed to connect"))
				{
					var times = 3;
					int i = 0;
					while (i < times)
					{
						await Task.Delay(4000);
						try
						{
							httpResponse = await Instance.PutAsync(url, content);
							i = times;
							break;
						}
						catch
						{
							i++;
						}
					}
				}
			}
				

				
			}
			catch (Exception)
			{ }
			finally
			{
				// Releasing in finally frees the slot even when an exception was swallowed, so
				// later Put calls are not blocked.
				semaphoreSlim.Release();
			}
			
			return httpResponse;
		}

		/// <summary>
		/// Returns the same shared client, so uploads use the same headers, base address and
		/// three-minute timeout.
		/// </summary>
		public static HttpClient UploadInstance
		{
			get
			{
				return Instance;
			}
		}

		public static async Task<bool> UploadFile(string fileName, string sl = null)
		{
			try
			{
				// Reads the whole file into memory. A missing file throws, and the catch below
				// turns that into false.
				HttpContent data = readFileToBytes(fileName);
				if (!string.IsNullOrWhiteSpace(sl))
				{
					data.Headers.Add("SeviceLocationNumber", sl);
				}
				data.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

				// The file name is the text after the last '/' in the path, so "/data/a.jpg" gives
				// "a.jpg", which is sent as the id query value.
				var fn = fileName.Split('/').Last();
				var multiContent = new MultipartFormDataContent();
				multiContent.Add(data);
				var response = await UploadInstance.PostAsync($"api/file?id={fn}", multiContent);
				multiContent = null;
				data.Dispose();
				// Any success code other than 200, such as 201 or 204, is reported as a failure.
				return response.IsSuccessStatusCode && response.StatusCode == HttpStatusCode.OK;
			}
			catch (Exception ex)
			{
				Services.ErrorService.Add("ApiClient, UploadFile", $"file:{fileName}, {ex.ToString()}");
				return false;
			}
		}

		/// <summary>
		/// Returns true only when api/Connectivity answers with a success code. Any exception,
		/// including a timeout, gives false.
		/// </summary>
		public static async Task<bool> IsConnectionAvailable()
		{
			bool connected = false;
			try
			{
				var response = await Instance.GetAsync($"api/Connectivity");
				connected = response.IsSuccessStatusCode;
				return connected;
			}
			catch (Exception)
			{
			}
			return connected;
		}

		private static ByteArrayContent readFileToBytes(string path)
		{
			return new ByteArrayContent(System.IO.File.ReadAllBytes(path));
		}

		/// <summary>
		/// Follows the same steps as UploadFile against a different endpoint, without the optional
		/// header. Errors are logged under the same label as UploadFile.
		/// </summary>
		public static async Task<bool> PostResourceOrder(string fileName)
		{
			try
			{
				ByteArrayContent bArray = readFileToBytes(fileName);
				HttpContent data = bArray;
				data.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

				var fn = fileName.Split('/').Last();
				var multiContent = new MultipartFormDataContent();
				multiContent.Add(data);
				var response = await UploadInstance.PostAsync($"Api/File/PostResourceOrder?id={fn}", multiContent);
				bArray.Dispose();
				multiContent = null;
				data.Dispose();
				return response.IsSuccessStatusCode && response.StatusCode == HttpStatusCode.OK;
			}
			catch (Exception ex)
			{
				Services.ErrorService.Add("ApiClient, UploadFile", $"file:{fileName}, {ex.ToString()}");
				return false;
			}
		}
		/// <summary>
		/// Same as PostResourceOrder except for the endpoint path, with the same error label and
		/// the same rule that only HTTP 200 counts as success.
		/// </summary>
		public static async Task<bool> PostDeclarationLine(string fileName)
		{
			try
			{
				ByteArrayContent bArray = readFileToBytes(fileName);
				HttpContent data = bArray;
				data.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

				var fn = fileName.Split('/').Last();
				var multiContent = new MultipartFormDataContent();
				multiContent.Add(data);
				var response = await UploadInstance.PostAsync($"Api/File/DeclarationLine?id={fn}", multiContent);
				bArray.Dispose();
				multiContent = null;
				data.Dispose();
				return response.IsSuccessStatusCode && response.StatusCode == HttpStatusCode.OK;
			}
			catch (Exception ex)
			{
				Services.ErrorService.Add("ApiClient, UploadFile", $"file:{fileName}, {ex.ToString()}");
				return false;
			}
		}
	}
}
