using Newtonsoft.Json;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace System.Net.Http
{
	/// <summary>
	/// HTTP client status extensions
	/// </summary>
	public static class HttpClientStatusExtensions
	{
		#region GetJsonAsync

		/// <summary>
		/// Get content of SUCCESS response message and its status code, which is encoded with JSON.
		/// </summary>
		/// <typeparam name="S">Type of response message's content</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="url">URL string</param>
		/// <returns>Task of (response's content, response's status code)</returns>
		public static Task<(S, HttpStatusCode)> GetJsonStatusAsync<S>(this HttpClient client, string url, string authToken = null)
		{
			// The string overloads share CreateUri, so an empty url means a null Uri and the
			// request goes to the client's BaseAddress.
			return GetJsonStatusAsync<S>(client, CreateUri(url), CancellationToken.None, authToken);
		}

		/// <summary>
		/// Get content of SUCCESS response message and its status code, which is encoded with JSON.
		/// </summary>
		/// <typeparam name="S">Type of response message's content</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="uri">URI</param>
		/// <returns>Task of (response's content, response's status code)</returns>
		public static Task<(S, HttpStatusCode)> GetJsonStatusAsync<S>(this HttpClient client, Uri uri, string authToken = null)
		{
			// CancellationToken.None means a request started through this overload can't be
			// cancelled by the caller. It still ends on HttpClient's own timeout.
			return GetJsonStatusAsync<S>(client, uri, CancellationToken.None, authToken);
		}

		/// <summary>
		/// Get content of SUCCESS response message and its status code, which is encoded with JSON.
		/// </summary>
		/// <typeparam name="S">Type of response message's content</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="url">URL string</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>Task of (response's content, response's status code)</returns>
		public static Task<(S, HttpStatusCode)> GetJsonStatusAsync<S>(this HttpClient client, string url, CancellationToken cancellationToken, string authToken = null)
		{
			return GetJsonStatusAsync<S>(client, CreateUri(url), cancellationToken, authToken);
		}

		/// <summary>
		/// Get content of SUCCESS response message and its status code, which is encoded with JSON.
		/// </summary>
		/// <typeparam name="S">Type of response message's content</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="uri">URI</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>Task of (response's content, response's status code)</returns>
		public static async Task<(S, HttpStatusCode)> GetJsonStatusAsync<S>(this HttpClient client, Uri uri, CancellationToken cancellationToken, string authToken = null)
		{
			// The response is disposed when the using block exits. The read below has to finish
			// inside it, which is why it is awaited rather than returned as a task.
			using (var response = await client.GetJsonAsync(uri, cancellationToken, authToken))
			{
				// A non-success status throws here, so this overload never returns a failure
				// status code.
				return await response.ReadWithStatusAsync<S>();
			}
		}

		#endregion

		#region GetJsonStatusOrDefaultAsync

		/// <summary>
		/// Get content of nullable response message and its status code, which is encoded with JSON.
		/// </summary>
		/// <typeparam name="S">Type of SUCCESS response message's content</typeparam>
		/// <typeparam name="T">Type of FAULT response message's content</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="url">URL string</param>
		/// <returns>Task of (SUCCESS response's content, FAULT response's content, SUCCESS response's status code)</returns>
		public static Task<(S, T, HttpStatusCode)> GetJsonStatusOrDefaultAsync<S, T>(this HttpClient client, string url, string authToken = null)
		{
			// Unlike GetJsonStatusAsync, this family does not throw on a non-success status. The
			// error body is returned as T instead.
			return GetJsonStatusOrDefaultAsync<S, T>(client, CreateUri(url), CancellationToken.None, authToken);
		}

		/// <summary>
		/// Get content of nullable response message and its status code, which is encoded with JSON.
		/// </summary>
		/// <typeparam name="S">Type of SUCCESS response message's content</typeparam>
		/// <typeparam name="T">Type of FAULT response message's content</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="uri">URI</param>
		/// <returns>Task of (SUCCESS response's content, FAULT response's content, SUCCESS response's status code)</returns>
		public static Task<(S, T, HttpStatusCode)> GetJsonStatusOrDefaultAsync<S, T>(this HttpClient client, Uri uri, string authToken = null)
		{
			return GetJsonStatusOrDefaultAsync<S, T>(client, uri, CancellationToken.None, authToken);
		}

		/// <summary>
		/// Get content of nullable response message and its status code, which is encoded with JSON.
		/// </summary>
		/// <typeparam name="S">Type of SUCCESS response message's content</typeparam>
		/// <typeparam name="T">Type of FAULT response message's content</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="url">URL string</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>Task of (SUCCESS response's content, FAULT response's content, SUCCESS response's status code)</returns>
		public static Task<(S, T, HttpStatusCode)> GetJsonStatusOrDefaultAsync<S, T>(this HttpClient client, string url, CancellationToken cancellationToken, string authToken = null)
		{
			return GetJsonStatusOrDefaultAsync<S, T>(client, CreateUri(url), cancellationToken, authToken);
		}

		/// <summary>
		/// Get content of nullable response message and its status code, which is encoded with JSON.
		/// </summary>
		/// <typeparam name="S">Type of SUCCESS response message's content</typeparam>
		/// <typeparam name="T">Type of FAULT response message's content</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="uri">URI</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>Task of (SUCCESS response's content, FAULT response's content, SUCCESS response's status code)</returns>
		public static async Task<(S, T, HttpStatusCode)> GetJsonStatusOrDefaultAsync<S, T>(this HttpClient client, Uri uri, CancellationToken cancellationToken, string authToken = null)
		{
			// The response is disposed only after ReadWithStatusOrDefaultAsync has read whichever
			// body applies.
			using (var response = await client.GetJsonAsync(uri, cancellationToken, authToken))
			{
				// The third tuple item holds the actual status, failure codes included, despite
				// the summary's wording.
				return await response.ReadWithStatusOrDefaultAsync<S, T>();
			}
		}

		#endregion

		#region PostJsonStatusAsync

		/// <summary>
		/// Post data with JSON format and get result, which is encoded with JSON, and its status code.
		/// </summary>
		/// <typeparam name="S">Response message's content</typeparam>
		/// <typeparam name="U">Type of request data</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="url">URL string</param>
		/// <param name="data">Data could be serialized to JSON</param>
		/// <returns>Task of (response's content, response's status code)</returns>
		public static Task<(S, HttpStatusCode)> PostJsonStatusAsync<S, U>(this HttpClient client, string url, U data, string authToken = null)
		{
			// The request body is U serialized to JSON. The response body is read as S only when
			// the status is a success.
			return PostJsonStatusAsync<S, U>(client, CreateUri(url), data, CancellationToken.None, authToken);
		}

		/// <summary>
		/// Post data with JSON format and get result, which is encoded with JSON, and its status code.
		/// </summary>
		/// <typeparam name="S">Response message's content</typeparam>
		/// <typeparam name="U">Type of request data</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="uri">URI</param>
		/// <param name="data">Data could be serialized to JSON</param>
		/// <returns>Task of (response's content, response's status code)</returns>
		public static Task<(S, HttpStatusCode)> PostJsonStatusAsync<S, U>(this HttpClient client, Uri uri, U data, string authToken = null)
		{
			return PostJsonStatusAsync<S, U>(client, uri, data, CancellationToken.None, authToken);
		}

		/// <summary>
		/// Post data with JSON format and get result, which is encoded with JSON, and its status code.
		/// </summary>
		/// <typeparam name="S">Response message's content</typeparam>
		/// <typeparam name="U">Type of request data</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="url">URL string</param>
		/// <param name="data">Data could be serialized to JSON</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>Task of (response's content, response's status code)</returns>
		public static Task<(S, HttpStatusCode)> PostJsonStatusAsync<S, U>(this HttpClient client, string url, U data, CancellationToken cancellationToken, string authToken = null)
		{
			return PostJsonStatusAsync<S, U>(client, CreateUri(url), data, cancellationToken, authToken);
		}

		/// <summary>
		/// Post data with JSON format and get result, which is encoded with JSON, and its status code.
		/// </summary>
		/// <typeparam name="S">Response message's content</typeparam>
		/// <typeparam name="U">Type of request data</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="uri">URI</param>
		/// <param name="data">Data could be serialized to JSON</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>Task of (response's content, response's status code)</returns>
		public static async Task<(S, HttpStatusCode)> PostJsonStatusAsync<S, U>(this HttpClient client, Uri uri, U data, CancellationToken cancellationToken, string authToken = null)
		{
			// The request is sent and the response fully read inside one using block, so the
			// caller receives plain values and nothing that needs disposing.
			using (var response = await client.PostJsonAsync(uri, data, cancellationToken, authToken))
			{
				// Throws on a non-success status, so callers that want the server's error payload
				// should call PostJsonStatusOrDefaultAsync.
				return await response.ReadWithStatusAsync<S>();
			}
		}

		#endregion

		#region PostJsonStatusOrDefaultAsync

		/// <summary>
		/// Post data with JSON format and get result, which is encoded with JSON, and its status code.
		/// </summary>
		/// <typeparam name="S">Type of SUCCESS response message's content</typeparam>
		/// <typeparam name="T">Type of FAULT response message's content</typeparam>
		/// <typeparam name="U">Type of request data</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="url">URL string</param>
		/// <param name="data">Data could be serialized to JSON</param>
		/// <returns>Task of (SUCCESS response's content, FAULT response's content, SUCCESS response's status code)</returns>
		public static Task<(S, T, HttpStatusCode)> PostJsonStatusOrDefaultAsync<S, T, U>(this HttpClient client, string url, U data, string authToken = null)
		{
			// Three type arguments must be given explicitly, because S and T can't be inferred
			// from the arguments.
			return PostJsonStatusOrDefaultAsync<S, T, U>(client, CreateUri(url), data, CancellationToken.None, authToken);
		}

		/// <summary>
		/// Post data with JSON format and get result, which is encoded with JSON, and its status code.
		/// </summary>
		/// <typeparam name="S">Type of SUCCESS response message's content</typeparam>
		/// <typeparam name="T">Type of FAULT response message's content</typeparam>
		/// <typeparam name="U">Type of request data</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="uri">URI</param>
		/// <param name="data">Data could be serialized to JSON</param>
		/// <returns>Task of (SUCCESS response's content, FAULT response's content, SUCCESS response's status code)</returns>
		public static Task<(S, T, HttpStatusCode)> PostJsonStatusOrDefaultAsync<S, T, U>(this HttpClient client, Uri uri, U data, string authToken = null)
		{
			return PostJsonStatusOrDefaultAsync<S, T, U>(client, uri, data, CancellationToken.None, authToken);
		}

		/// <summary>
		/// Post data with JSON format and get result, which is encoded with JSON, and its status code.
		/// </summary>
		/// <typeparam name="S">Type of SUCCESS response message's content</typeparam>
		/// <typeparam name="T">Type of FAULT response message's content</typeparam>
		/// <typeparam name="U">Type of request data</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="url">URL string</param>
		/// <param name="data">Data could be serialized to JSON</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>Task of (SUCCESS response's content, FAULT response's content, SUCCESS response's status code)</returns>
		public static Task<(S, T, HttpStatusCode)> PostJsonStatusOrDefaultAsync<S, T, U>(this HttpClient client, string url, U data, CancellationToken cancellationToken, string authToken = null)
		{
			return PostJsonStatusOrDefaultAsync<S, T, U>(client, CreateUri(url), data, cancellationToken, authToken);
		}

		/// <summary>
		/// Post data with JSON format and get result, which is encoded with JSON, and its status code.
		/// </summary>
		/// <typeparam name="S">Type of SUCCESS response message's content</typeparam>
		/// <typeparam name="T">Type of FAULT response message's content</typeparam>
		/// <typeparam name="U">Type of request data</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="uri">URI</param>
		/// <param name="data">Data could be serialized to JSON</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>Task of (SUCCESS response's content, FAULT response's content, SUCCESS response's status code)</returns>
		public static async Task<(S, T, HttpStatusCode)> PostJsonStatusOrDefaultAsync<S, T, U>(this HttpClient client, Uri uri, U data, CancellationToken cancellationToken, string authToken = null)
		{
			// Disposal waits for the awaited read, as in the other verbs.
			using (var response = await client.PostJsonAsync(uri, data, cancellationToken, authToken))
			{
				// Gives (S, default, status) on success and (default, T, status) on failure.
				return await response.ReadWithStatusOrDefaultAsync<S, T>();
			}
		}

		#endregion

		#region PutJsonStatusAsync

		/// <summary>
		/// Put data with JSON format and get result, which is encoded with JSON, and its status code.
		/// </summary>
		/// <typeparam name="S">Response message's content</typeparam>
		/// <typeparam name="U">Type of request data</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="url">URL string</param>
		/// <param name="data">Data could be serialized to JSON</param>
		/// <returns>Task of (response's content, response's status code)</returns>
		public static Task<(S, HttpStatusCode)> PutJsonStatusAsync<S, U>(this HttpClient client, string url, U data, string authToken = null)
		{
			// Same contract as the POST helpers, but sent as PUT.
			return PutJsonStatusAsync<S, U>(client, CreateUri(url), data, CancellationToken.None, authToken);
		}

		/// <summary>
		/// Put data with JSON format and get result, which is encoded with JSON, and its status code.
		/// </summary>
		/// <typeparam name="S">Response message's content</typeparam>
		/// <typeparam name="U">Type of request data</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="uri">URI</param>
		/// <param name="data">Data could be serialized to JSON</param>
		/// <returns>Task of (response's content, response's status code)</returns>
		public static Task<(S, HttpStatusCode)> PutJsonStatusAsync<S, U>(this HttpClient client, Uri uri, U data, string authToken = null)
		{
			return PutJsonStatusAsync<S, U>(client, uri, data, CancellationToken.None, authToken);
		}

		/// <summary>
		/// Put data with JSON format and get result, which is encoded with JSON, and its status code.
		/// </summary>
		/// <typeparam name="S">Response message's content</typeparam>
		/// <typeparam name="U">Type of request data</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="url">URL string</param>
		/// <param name="data">Data could be serialized to JSON</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>Task of (response's content, response's status code)</returns>
		public static Task<(S, HttpStatusCode)> PutJsonStatusAsync<S, U>(this HttpClient client, string url, U data, CancellationToken cancellationToken, string authToken = null)
		{
			return PutJsonStatusAsync<S, U>(client, CreateUri(url), data, cancellationToken, authToken);
		}

		/// <summary>
		/// Put data with JSON format and get result, which is encoded with JSON, and its status code.
		/// </summary>
		/// <typeparam name="S">Response message's content</typeparam>
		/// <typeparam name="U">Type of request data</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="uri">URI</param>
		/// <param name="data">Data could be serialized to JSON</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>Task of (response's content, response's status code)</returns>
		public static async Task<(S, HttpStatusCode)> PutJsonStatusAsync<S, U>(this HttpClient client, Uri uri, U data, CancellationToken cancellationToken, string authToken = null)
		{
			// The response stays alive until its body has been read as S.
			using (var response = await client.PutJsonAsync(uri, data, cancellationToken, authToken))
			{
				// A non-success status throws here instead of being returned.
				return await response.ReadWithStatusAsync<S>();
			}
		}

		#endregion

		#region PutJsonStatusOrDefaultAsync

		/// <summary>
		/// Put data with JSON format and get result, which is encoded with JSON, and its status code.
		/// </summary>
		/// <typeparam name="S">Type of SUCCESS response message's content</typeparam>
		/// <typeparam name="T">Type of FAULT response message's content</typeparam>
		/// <typeparam name="U">Type of request data</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="url">URL string</param>
		/// <param name="data">Data could be serialized to JSON</param>
		/// <returns>Task of (SUCCESS response's content, FAULT response's content, SUCCESS response's status code)</returns>
		public static Task<(S, T, HttpStatusCode)> PutJsonStatusOrDefaultAsync<S, T, U>(this HttpClient client, string url, U data, string authToken = null)
		{
			return PutJsonStatusOrDefaultAsync<S, T, U>(client, CreateUri(url), data, CancellationToken.None, authToken);
		}

		/// <summary>
		/// Put data with JSON format and get result, which is encoded with JSON, and its status code.
		/// </summary>
		/// <typeparam name="S">Type of SUCCESS response message's content</typeparam>
		/// <typeparam name="T">Type of FAULT response message's content</typeparam>
		/// <typeparam name="U">Type of request data</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="uri">URI</param>
		/// <param name="data">Data could be serialized to JSON</param>
		/// <returns>Task of (SUCCESS response's content, FAULT response's content, SUCCESS response's status code)</returns>
		public static Task<(S, T, HttpStatusCode)> PutJsonStatusOrDefaultAsync<S, T, U>(this HttpClient client, Uri uri, U data, string authToken = null)
		{
			return PutJsonStatusOrDefaultAsync<S, T, U>(client, uri, data, CancellationToken.None, authToken);
		}

		/// <summary>
		/// Put data with JSON format and get result, which is encoded with JSON, and its status code.
		/// </summary>
		/// <typeparam name="S">Type of SUCCESS response message's content</typeparam>
		/// <typeparam name="T">Type of FAULT response message's content</typeparam>
		/// <typeparam name="U">Type of request data</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="url">URL string</param>
		/// <param name="data">Data could be serialized to JSON</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>Task of (SUCCESS response's content, FAULT response's content, SUCCESS response's status code)</returns>
		public static Task<(S, T, HttpStatusCode)> PutJsonStatusOrDefaultAsync<S, T, U>(this HttpClient client, string url, U data, CancellationToken cancellationToken, string authToken = null)
		{
			return PutJsonStatusOrDefaultAsync<S, T, U>(client, CreateUri(url), data, cancellationToken, authToken);
		}

		/// <summary>
		/// Put data with JSON format and get result, which is encoded with JSON, and its status code.
		/// </summary>
		/// <typeparam name="S">Type of SUCCESS response message's content</typeparam>
		/// <typeparam name="T">Type of FAULT response message's content</typeparam>
		/// <typeparam name="U">Type of request data</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="uri">URI</param>
		/// <param name="data">Data could be serialized to JSON</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>Task of (SUCCESS response's content, FAULT response's content, SUCCESS response's status code)</returns>
		public static async Task<(S, T, HttpStatusCode)> PutJsonStatusOrDefaultAsync<S, T, U>(this HttpClient client, Uri uri, U data, CancellationToken cancellationToken, string authToken = null)
		{
			// The response stays alive until the success or failure body has been read.
			using (var response = await client.PutJsonAsync(uri, data, cancellationToken, authToken))
			{
				// Never throws on status. Inspect the returned code to see which of the two values
				// was filled.
				return await response.ReadWithStatusOrDefaultAsync<S, T>();
			}
		}

		#endregion

		#region DeleteJsonStatusAsync

		/// <summary>
		/// Delete resource with JSON return and remote it with JSON, and its status code.
		/// </summary>
		/// <typeparam name="S">Type of response message content</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="url">URL string</param>
		/// <returns>Task of response's content</returns>
		public static Task<(S, HttpStatusCode)> DeleteJsonStatusAsync<S>(this HttpClient client, string url, string authToken = null)
		{
			// Sends a DELETE and expects a JSON body back, which is read as S.
			return DeleteJsonStatusAsync<S>(client, CreateUri(url), CancellationToken.None, authToken);
		}

		/// <summary>
		/// Delete resource with JSON return and remote it with JSON, and its status code.
		/// </summary>
		/// <typeparam name="S">Type of response message content</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="uri">URI</param>
		/// <returns>Task of response's content</returns>
		public static Task<(S, HttpStatusCode)> DeleteJsonStatusAsync<S>(this HttpClient client, Uri uri, string authToken = null)
		{
			return DeleteJsonStatusAsync<S>(client, uri, CancellationToken.None, authToken);
		}

		/// <summary>
		/// Delete resource with JSON return and remote it with JSON, and its status code.
		/// </summary>
		/// <typeparam name="S">Type of response message content</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="url">URL string</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>Task of response's content</returns>
		public static Task<(S, HttpStatusCode)> DeleteJsonStatusAsync<S>(this HttpClient client, string url, CancellationToken cancellationToken, string authToken = null)
		{
			return DeleteJsonStatusAsync<S>(client, CreateUri(url), cancellationToken, authToken);
		}

		/// <summary>
		/// Delete resource with JSON return and remote it with JSON, and its status code.
		/// </summary>
		/// <typeparam name="S">Type of response message content</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="uri">URI</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>Task of response's content</returns>
		public static async Task<(S, HttpStatusCode)> DeleteJsonStatusAsync<S>(this HttpClient client, Uri uri, CancellationToken cancellationToken, string authToken = null)
		{
			// The response is disposed after the body has been read.
			using (var response = await client.DeleteJsonAsync(uri, cancellationToken, authToken))
			{
				// A non-success status throws, so a missing resource surfaces as an exception
				// here.
				return await response.ReadWithStatusAsync<S>();
			}
		}

		#endregion

		#region DeleteJsonStatusOrDefaultAsync

		/// <summary>
		/// Delete resource with JSON return and remote it with JSON.
		/// </summary>
		/// <typeparam name="S">Type of SUCCESS response message content</typeparam>
		/// <typeparam name="T">Type of FAULT response message content</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="url">URL string</param>
		/// <returns>Task of (SUCCESS response's content, FAULT response's content, SUCCESS response's status code)</returns>
		public static Task<(S, T, HttpStatusCode)> DeleteJsonStatusOrDefaultAsync<S, T>(this HttpClient client, string url, string authToken = null)
		{
			return DeleteJsonStatusOrDefaultAsync<S, T>(client, CreateUri(url), CancellationToken.None, authToken);
		}

		/// <summary>
		/// Delete resource with JSON return and remote it with JSON.
		/// </summary>
		/// <typeparam name="S">Type of SUCCESS response message content</typeparam>
		/// <typeparam name="T">Type of FAULT response message content</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="uri">URI</param>
		/// <returns>Task of (SUCCESS response's content, FAULT response's content, SUCCESS response's status code)</returns>
		public static Task<(S, T, HttpStatusCode)> DeleteJsonStatusOrDefaultAsync<S, T>(this HttpClient client, Uri uri, string authToken = null)
		{
			return DeleteJsonStatusOrDefaultAsync<S, T>(client, uri, CancellationToken.None, authToken);
		}

		/// <summary>
		/// Delete resource with JSON return and remote it with JSON.
		/// </summary>
		/// <typeparam name="S">Type of SUCCESS response message content</typeparam>
		/// <typeparam name="T">Type of FAULT response message content</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="url">URL string</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>Task of (SUCCESS response's content, FAULT response's content, SUCCESS response's status code)</returns>
		public static Task<(S, T, HttpStatusCode)> DeleteJsonStatusOrDefaultAsync<S, T>(this HttpClient client, string url, CancellationToken cancellationToken, string authToken = null)
		{
			return DeleteJsonStatusOrDefaultAsync<S, T>(client, CreateUri(url), cancellationToken, authToken);
		}

		/// <summary>
		/// Delete resource with JSON return and remote it with JSON.
		/// </summary>
		/// <typeparam name="S">Type of SUCCESS response message content</typeparam>
		/// <typeparam name="T">Type of FAULT response message content</typeparam>
		/// <param name="client">HTTP client</param>
		/// <param name="uri">URI</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>Task of (SUCCESS response's content, FAULT response's content, SUCCESS response's status code)</returns>
		public static async Task<(S, T, HttpStatusCode)> DeleteJsonStatusOrDefaultAsync<S, T>(this HttpClient client, Uri uri, CancellationToken cancellationToken, string authToken = null)
		{
			// The response is disposed after whichever body applies has been read.
			using (var response = await client.DeleteJsonAsync(uri, cancellationToken, authToken))
			{
				// A failed delete returns its error body as T together with the status code,
				// without throwing.
				return await response.ReadWithStatusOrDefaultAsync<S, T>();
			}
		}

		#endregion


		#region Inner methods

		/// <summary>
		/// Reads a response that must have succeeded and returns its body with the status code. The
		/// status returned here is always a success code, because any other status throws before
		/// the body is read.
		/// </summary>
		private static async Task<(S, HttpStatusCode)> ReadWithStatusAsync<S>(this HttpResponseMessage response)
		{
			// This must run before the body is read: a non-success status throws
			// HttpRequestException here, so an error body is never parsed as S. Callers that need
			// the error body must use the OrDefault variants instead.
			response.EnsureSuccessStatusCode();
			// The read is awaited while the caller's using block still holds the response, so the
			// content is not disposed before it has been read.
			return (await response.Content.ReadAsAsync<S>(), response.StatusCode);
		}

		/// <summary>
		/// Never throws on status. Exactly one side of the tuple is read from the body: S on
		/// success and T on failure. The other side is left as its default.
		/// </summary>
		private static async Task<(S, T, HttpStatusCode)> ReadWithStatusOrDefaultAsync<S, T>(this HttpResponseMessage response)
		{
			// The status code is returned on both branches, so callers can tell a failure apart
			// from a success whose body was empty or default. For example, 404 with an error body
			// gives (default(S), error, NotFound).
			return response.IsSuccessStatusCode
				? (await response.Content.ReadAsOrDefaultAsync<S>(), default(T), response.StatusCode)
				: (default(S), await response.Content.ReadAsOrDefaultAsync<T>(), response.StatusCode);
		}

		/// <summary>
		/// Turns a URL string into a Uri for the overloads that take strings. A null or empty
		/// string becomes a null Uri instead of throwing here.
		/// </summary>
		private static Uri CreateUri(string uri)
		{
			// With a null Uri, HttpClient falls back to its BaseAddress. If no BaseAddress is set,
			// the request fails when it is sent.
			if (string.IsNullOrEmpty(uri))
				return null;

			// RelativeOrAbsolute accepts paths such as "api/items", which HttpClient resolves
			// against BaseAddress. A string that is neither a valid relative nor a valid absolute
			// URI throws UriFormatException.
			return new Uri(uri, UriKind.RelativeOrAbsolute);
		}

		#endregion
	}
}
