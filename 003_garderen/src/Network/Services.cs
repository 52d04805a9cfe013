/*
 * Wraps HttpWebRequest in static helpers that call a JSON REST service and turn responses into
 * domain objects through JsonHelper. Public helpers pick a base URL (the default unless one is
 * given, with a slash appended) and go through WebRequestAsync. WebRequestAsync reads the stream
 * returned by DoWebRequestAsync, which has CreateWebRequest build the request and write any body.
 * Session state is static and shared: each response received in time has its Set-Cookie header
 * parsed for the session id and XSRF token, and later requests send them back, so a login must
 * come before calls that need the session. Timed-out or non-200/201 responses become null, which
 * helpers turn into null, default or empty lists.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Linq;
using garderen.Helpers;
using garderen.Domain;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace garderen.Network
{
    public static class Services
    {
        /// <summary>
        /// Base URL used when no apiUrl is passed. Unlike a passed apiUrl, it is concatenated as is
        /// with no slash appended, so a value given to SetDefaultApiUrl must end with "/" for
        /// apiName to form a proper path.
        /// </summary>
        private static string mDefaultApiUrl = "https://capture.example/live_capture/";
        /// <summary>
        /// Mapped to verb strings in CreateWebRequest, where anything other than POST or PUT
        /// becomes GET.
        /// </summary>
        private enum HttpMethods
        {
            GET,
            POST,
            PUT
        }
        /// <summary>
        /// Matched with an exact comparison in ParseCookies and rebuilt into the outgoing Cookie
        /// header.
        /// </summary>
        private const string COOKIE_JSESSIONID_KEY = "JSESSIONID";
        /// <summary>
        /// Session id from the latest Set-Cookie that carried it; static, so shared by every caller
        /// and thread.
        /// </summary>
        private static string mCookieJSessionID;
        /// <summary>
        /// Matched with EndsWith in ParseCookies, so a name with a leading space or prefix still
        /// counts.
        /// </summary>
        private const string COOKIE_XSRF_TOKEN_KEY = "XSRF-TOKEN";
        /// <summary>
        /// Sent both as the X-XSRF-TOKEN header and inside the Cookie header.
        /// </summary>
        private static string mCookieXsrfToken;

        /// <summary>
        /// Affects every later call that omits apiUrl, including GetListAsync, the first
        /// GetPagedListAsync overload and GetFileStreamAsync, which have no apiUrl parameter.
        /// </summary>
        public static void SetDefaultApiUrl(string apiUrl)
        {
            mDefaultApiUrl = apiUrl;
        }

        /// <summary>
        /// Until a response sets new values, requests carry no Cookie or X-XSRF-TOKEN header.
        /// </summary>
        public static void ResetTokens()
        {
            mCookieJSessionID = null;
            mCookieXsrfToken = null;
        }

        /// <summary>
        /// Normalises the base URL, then delegates. For example, a base ending in "api" becomes
        /// "api/", so apiName "user" gives ".../api/user". An empty apiUrl takes the default
        /// unchanged.
        /// </summary>
        private static async Task<string> GetContentsAsync(string apiName, HttpMethods method = HttpMethods.GET, string postData = null, string username = null, string password = null, string apiUrl = null, List<KeyValuePair<string, string>> customHeaders = null)
        {
            Logger.Info("Enter");

            if (string.IsNullOrEmpty(apiUrl))
            {
                apiUrl = mDefaultApiUrl;
            }
            else if (!apiUrl.EndsWith("/"))
            {
                apiUrl = apiUrl + "/";
            }

            // Null here means the request timed out or returned a status other than 200 or 201.
            var contents = await WebRequestAsync(new Uri(apiUrl + apiName), method, postData, username, password, customHeaders: customHeaders);
            
            Logger.Info("Exit");
            return contents;
        }

        /// <summary>
        /// Splits on ';' and then on '='. For "JSESSIONID=a1; Path=/; XSRF-TOKEN=b2" the pieces are
        /// "JSESSIONID=a1", " Path=/" and " XSRF-TOKEN=b2". The first sets the session id to a1.
        /// The third matches through EndsWith despite its leading space and sets the token to b2. A
        /// null or empty header leaves both stored values unchanged.
        /// </summary>
        private static void ParseCookies(string cookieHeader)
        {
            if (!string.IsNullOrEmpty(cookieHeader))
            {
                var cookies = cookieHeader.Split(new char[] { ';' });
                if (cookies.Length > 0)
                {
                    foreach (var c in cookies)
                    {
                        var parts = c.Split(new char[] { '=' });
                        if (parts.Length > 0)
                        {
                            if (parts[0].Equals(COOKIE_JSESSIONID_KEY))
                            {
                                mCookieJSessionID = parts[1];
                                Logger.Debug("{0} = {1}", COOKIE_JSESSIONID_KEY, mCookieJSessionID);
                            }
                            else if (parts[0].EndsWith(COOKIE_XSRF_TOKEN_KEY))
                            {
                                mCookieXsrfToken = parts[1];
                                Logger.Debug("{0} = {1}", COOKIE_XSRF_TOKEN_KEY, mCookieXsrfToken);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends a GET to "user" with Basic credentials, and its Set-Cookie response is what fills
        /// the static session state. Reads the "principal" object through HateoasUser and copies
        /// the given password onto it. Returns null when the body is empty or does not parse.
        /// </summary>
        public static async Task<User> LoginAsync(string username, string password, string apiUrl = null)
        {
            Logger.Info("Enter");
            User result = null;
            var response = await GetContentsAsync("user", HttpMethods.GET, null, username, password, apiUrl);

            if (!string.IsNullOrEmpty(response))
            {
                var hateoasUser = JsonHelper.FromJson<HateoasUser>(response);
                if (hateoasUser != null)
                {
                    result = hateoasUser.Principal;
                    result.Password = password;
                }
            }

            Logger.Info("Exit");
            return result;
        }

        /// <summary>
        ///  Returns the api resource based on the URL, will not try to parse as Hateoas
        /// </summary>
        /// <param name="apiName">The API endpoint path (no leading "/" or trailing "/")</param>
        /// <param name="username">Username.</param>
        /// <param name="password">Password.</param>
        public static async Task<T> GetObjectAsync<T>(string apiName, string apiUrl = null, List<KeyValuePair<string, string>> customHeaders = null, string username = null, string password = null)
        {
            Logger.Info("Enter");
            // Always a GET. Custom headers are applied after the Authorization header, so they can
            // override it.
            var response = await GetContentsAsync(apiName: apiName, username: username, password: password, apiUrl: apiUrl, customHeaders:customHeaders);

            if (!string.IsNullOrEmpty(response))
            {
                return JsonHelper.FromJson<T>(response);
            }
            Logger.Info("Exit");
            return default(T);
        }

        /// <summary>
        /// Returns the body text unparsed, or null on timeout or a non-200/201 status. Sends no
        /// credentials, so it relies on session cookies.
        /// </summary>
        public static async Task<string> GetContentAsync(string apiName, string apiUrl = null)
        {
            Logger.Info("Enter");
            var response = await GetContentsAsync(apiName: apiName, apiUrl: apiUrl);

            Logger.Info("Exit");
            return response;
        }

        /// <summary>
        /// Expects a top-level JSON array. Uses only the default base URL and no credentials.
        /// Returns an empty list rather than null when nothing comes back.
        /// </summary>
        public static async Task<List<T>> GetListAsync<T>(string apiName) where T : DomainBase
        {
            Logger.Info("Enter");
            var result = new List<T>();

            var response = await GetContentsAsync(apiName);

            if (!string.IsNullOrEmpty(response))
            {
                Logger.Info("Content: {0}", response);

                result.AddRange(JsonHelper.FromJson<List<T>>(response));
            }

            Logger.Info("Exit");
            return result;
        }

        /// <summary>
        /// Expects a paging envelope: SetPaging copies its paging data and Items, when present,
        /// fills the list. Returns an empty list when there is no response.
        /// </summary>
        public static async Task<PagedList<T>> GetPagedListAsync<T>(string apiName) where T : DomainBase
        {
            Logger.Info("Enter");
            var result = new PagedList<T>();

            var response = await GetContentsAsync(apiName);

            if (!string.IsNullOrEmpty(response))
            {
                Logger.Info("Content: {0}", response);

                var items = JsonHelper.FromJson<RestBase<T>>(response);
                if (items != null)
                {
                    result.SetPaging(items);
                    if (items.Items != null)
                    {
                        result.AddRange(items.Items);
                    }
                }
            }
            Logger.Info("Exit");
            return result;
        }

        /// <summary>
        /// Same envelope handling as the overload above, but with a selectable base URL, optional
        /// credentials and an optional JSON body.
        /// </summary>
        public static async Task<PagedList<T>> GetPagedListAsync<T>(string apiName, object postData, string apiUrl = null, string username = null, string password = null) where T : DomainBase
        {
            Logger.Info("Enter");
            var result = new PagedList<T>();

            if (string.IsNullOrEmpty(apiUrl))
            {
                apiUrl = mDefaultApiUrl;
            }
            else if (!apiUrl.EndsWith("/"))
            {
                apiUrl = apiUrl + "/";
            }

            var uri = new Uri(apiUrl + apiName);
            string content = null;
            if (postData != null)
            {
                content = JsonHelper.ToJson(postData);
            }

            // Example: postData null leaves content null and sends a GET; any object that
            // serialises to non-empty JSON switches to a POST with that JSON.
            HttpMethods method = HttpMethods.GET;
            if (!string.IsNullOrEmpty(content))
            {
                method = HttpMethods.POST;
            }
            var response = await WebRequestAsync(uri, method, content, username, password);

            if (!string.IsNullOrEmpty(response))
            {
                Logger.Info("Content: {0}", response);

                var items = JsonHelper.FromJson<RestBase<T>>(response);
                if (items != null)
                {
                    result.SetPaging(items);
                    if (items.Items != null)
                    {
                        result.AddRange(items.Items);
                    }
                }
            }

            Logger.Info("Exit");
            return result;
        }



        /// <summary>
        /// Returns the open response stream, or null on timeout or a non-200/201 status; the caller
        /// owns and closes it. Uses the default base URL with no credentials.
        /// </summary>
        public static async Task<Stream> GetFileStreamAsync(string apiName)
        {
            Logger.Info("Enter - API: {0}", apiName);
            var stream = await DoWebRequestAsync(new Uri(mDefaultApiUrl + apiName));
            Logger.Info("Exit");
            return stream;
        }

        /// <summary>
        /// Does a post and returns a serialized object of type T
        /// </summary>
        public static async Task<T> PostObjectAsync<T>(string apiName, object domainObject, string apiUrl = null, int timeout = 10000)
        {
            // Thin wrapper; timeout is in milliseconds and covers only the wait for the response.
            Logger.Info("Enter");
            return await ObjectRequestAsync<T>(apiName, domainObject, httpMethod: HttpMethods.POST, apiUrl: apiUrl, timeout: timeout);
        }

        /// <summary>
        /// Does a put and returns a serialized item of type T
        /// </summary>
        public static async Task<T> PutObjectAsync<T>(string apiName, object domainObject, string apiUrl = null, int timeout = 10000)
        {
            // Same as PostObjectAsync but sends PUT.
            Logger.Info("Enter");
            return await ObjectRequestAsync<T>(apiName, domainObject, httpMethod: HttpMethods.PUT, apiUrl: apiUrl, timeout: timeout);
        }

        /// <summary>
        /// Always serialises domainObject into a JSON body and sends no credentials, so it depends
        /// on the session cookie and XSRF token from an earlier login. Returns default(T) when the
        /// body is empty.
        /// </summary>
        private static async Task<T> ObjectRequestAsync<T>(string apiName, object domainObject, string apiUrl = null, HttpMethods httpMethod = HttpMethods.POST, int timeout = 10000)
        {
            Logger.Info("Enter");

            if (string.IsNullOrEmpty(apiUrl))
            {
                apiUrl = mDefaultApiUrl;
            }
            else if (!apiUrl.EndsWith("/"))
            {
                apiUrl = apiUrl + "/";
            }

            var uri = new Uri(apiUrl + apiName);
            var content = JsonHelper.ToJson(domainObject);
            Logger.Info("Object content (json): {0}", content);

            var response = await WebRequestAsync(uri, httpMethod, content, timeout: timeout);
            if (!string.IsNullOrEmpty(response))
            {
                return JsonHelper.FromJson<T>(response);
            }
            return default(T);
        }

        /// <summary>
        /// Sends data as a multipart upload. The "multipart/form-data" content type selects the
        /// boundary path in CreateWebRequest, and json, when non-empty, becomes a second part named
        /// by contentDispositionNameForMetadata.
        /// </summary>
        public static async Task<string> PostDataAsync(string apiName, byte[] data, string username = null, string password = null, string apiUrl = null, string json = null, string contentDispositionNameForBytes = "file", string contentDispositionNameForMetadata = "metadata", int timeout = 10000)
        {
            Logger.Info("Enter");

            if (string.IsNullOrEmpty(apiUrl))
            {
                apiUrl = mDefaultApiUrl;
            }
            else if (!apiUrl.EndsWith("/"))
            {
                apiUrl = apiUrl + "/";
            }

            return await WebRequestAsync(new Uri(apiUrl + apiName), HttpMethods.POST, data, username, password, "multipart/form-data", null, json, contentDispositionNameForBytes, contentDispositionNameForMetadata, timeout);
        }

        /// <summary>
        /// Reads the whole response as text and closes the stream through the using block. Returns
        /// null when DoWebRequestAsync gives no stream.
        /// </summary>
        private static async Task<string> WebRequestAsync(Uri uri, HttpMethods method = HttpMethods.GET, object postData = null, string username = null, string password = null, string contentType = "application/json", List<KeyValuePair<string, string>> customHeaders = null, string json = null, string contentDispositionNameForBytes = "file", string contentDispositionNameForMetadata = "metadata", int timeout = 10000)
        {
            Logger.Info("Enter - Uri: {0}, Post data: {1}", uri, postData);

            string result = null;
            var responseStream = await DoWebRequestAsync(uri, method, postData, username, password, contentType, customHeaders, json, contentDispositionNameForBytes, contentDispositionNameForMetadata, timeout);
            if (responseStream != null)
            {
                using (var stream = new StreamReader(responseStream))
                {
                    result = stream.ReadToEnd();
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the blocking HttpWebRequest work on a thread-pool thread, including body writing
        /// inside CreateWebRequest. It waits up to timeout milliseconds for the response and
        /// returns null if the wait expires. HTTP error statuses such as 404 come from
        /// EndGetResponse as a WebException rather than as null.
        /// </summary>
        private static async Task<Stream> DoWebRequestAsync(Uri uri, HttpMethods method = HttpMethods.GET, object postData = null, string username = null, string password = null, string contentType = "application/json", List<KeyValuePair<string, string>> customHeaders = null, string json = null, string contentDispositionNameForBytes = "file", string contentDispositionNameForMetadata = "metadata", int timeout = 10000)
        {
            return await Task.Run(() =>
            {
                var request = CreateWebRequest(uri, method, postData, username, password, contentType, customHeaders, json, contentDispositionNameForBytes, contentDispositionNameForMetadata);
                // The empty callback is a placeholder; completion is observed through the wait
                // handle below.
                var requestResult = request.BeginGetResponse((target) => { }, null);
                //wait for async to respond
                if (requestResult.AsyncWaitHandle.WaitOne(timeout) && requestResult.IsCompleted)
                {
                    var response = (HttpWebResponse)request.EndGetResponse(requestResult);
                    // Runs before the status check, so cookies from any completed response, even
                    // one returning null here, update the shared session state.
                    ParseCookies(response.Headers["Set-Cookie"]);
                    if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                    {
                        return response.GetResponseStream();
                    }
                }

                return null;
            });
        }

        /// <summary>
        /// Headers are set in a fixed order: verb, XSRF header, Cookie, Basic auth, then custom
        /// headers, so a custom header with the same name overwrites the earlier one. The body is
        /// written here as well, so the returned request already holds its payload.
        /// </summary>
        private static HttpWebRequest CreateWebRequest(Uri uri, HttpMethods method = HttpMethods.GET, object postData = null, string username = null, string password = null, string contentType = "application/json", List<KeyValuePair<string, string>> customHeaders = null, string multipartJson = null, string contentDispositionNameForBytes = "file", string contentDispositionNameForMetadata = "metadata")
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);

            switch (method)
            {
                case HttpMethods.POST:
                    request.Method = "POST";
                    break;
                case HttpMethods.PUT:
                    request.Method = "PUT";
                    break;
                default:
                    request.Method = "GET";
                    break;
            }

            if (!string.IsNullOrEmpty(mCookieXsrfToken))
            {
                request.Headers["X-XSRF-TOKEN"] = mCookieXsrfToken;
            }

            // The Cookie header is sent only when both values are known; the XSRF header above
            // needs only the token.
            if (!string.IsNullOrEmpty(mCookieJSessionID) && !string.IsNullOrEmpty(mCookieXsrfToken))
            {
                var cookies = string.Format("{0}={1}; {2}={3}", COOKIE_JSESSIONID_KEY, mCookieJSessionID, COOKIE_XSRF_TOKEN_KEY, mCookieXsrfToken);
                request.Headers["Cookie"] = cookies;
            }


            string auth = null;
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                // Basic scheme: the UTF-8 bytes of "username:password" in base64. With either
                // value empty, no Authorization header is sent.
                auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
                request.Headers["Authorization"] = "Basic " + auth;
            }

            if (customHeaders != null && customHeaders.Count > 0)
            {
                foreach (var header in customHeaders)
                {
                    request.Headers[header.Key] = header.Value;
                }
            }

            // Body writing waits a fixed 10000 ms for the request stream, independent of the
            // timeout argument. If that wait fails, the request is returned with no body written.
            if (postData != null)
            {
                string boundary = null;

                if (contentType == "multipart/form-data")
                {
                    // A boundary of 27 dashes followed by the current tick count in lowercase hex,
                    // so it differs between calls.
                    boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
                    request.ContentType = string.Format("{0}; boundary={1}", contentType, boundary);
                }
                else
                {
                    request.ContentType = contentType;
                }

                //create async result object
                var sendRequestResult = request.BeginGetRequestStream((target) => { }, null);
                //wait for async to respond
                if (sendRequestResult.AsyncWaitHandle.WaitOne(10000) && sendRequestResult.IsCompleted)
                {
                    //end the request and obtain the stream
                    using (var stream = request.EndGetRequestStream(sendRequestResult))
                    {
                        // Layout: a CRLF, the boundary, and the file part headers with filename
                        // "file". Then the raw bytes, then either the closing boundary or a JSON
                        // metadata part followed by the closing boundary. postData must be a
                        // byte[] here, or the cast throws InvalidCastException.
                        if (contentType == "multipart/form-data")
                        {
                            using (var fileWriter = new BinaryWriter(stream))
                            {
                                fileWriter.Write(Encoding.UTF8.GetBytes(string.Format("\r\n--{0}\r\n", boundary)));
                                fileWriter.Write(Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"" + 
                                        contentDispositionNameForBytes + "\"; filename=\"file\"\r\n")));
                                fileWriter.Write(Encoding.UTF8.GetBytes("Content-Type: application/octet-stream\r\n\r\n"));
                                // Write the bytes of the file.
                                fileWriter.Write((byte[])postData);
                                // The boundary line after the bytes is completed below: "--"
                                // closes the body when there is no JSON; otherwise a CRLF starts
                                // the metadata part.
                                fileWriter.Write(Encoding.UTF8.GetBytes("\r\n--" + boundary));
                                if(string.IsNullOrEmpty(multipartJson))
                                {
                                    fileWriter.Write(Encoding.UTF8.GetBytes("--\r\n"));
                                }
                                else
                                {
                                    fileWriter.Write(Encoding.UTF8.GetBytes("\r\n"));
                                    fileWriter.Write(Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"" +
                                            contentDispositionNameForMetadata + "\"\r\n")));
                                    fileWriter.Write(Encoding.UTF8.GetBytes("Content-Type: application/json\r\n\r\n"));
                                    fileWriter.Write(Encoding.UTF8.GetBytes(multipartJson));
                                    fileWriter.Write(Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n"));
                                }
                                fileWriter.Flush();
                            }
                        }
                        else
                        {
                            // Non-multipart bodies go out as text through
                            // StreamWriter.Write(object), which writes postData's ToString form.
                            // For the JSON strings the helpers pass, that is the JSON itself.
                            using (var writer = new StreamWriter(stream))
                            {
                                writer.Write(postData);
                                writer.Flush();
                            }
                        }
                    }
                }
            }

            return request;
        }

        /// <summary>
        /// Fetches an image body and tries three decodings in turn. Example: a quoted body such as
        /// "QUJD" fails the first base64 parse; trimming the quotes gives QUJD, which parses. A
        /// body that still fails is saved as its UTF-8 text bytes. Returns false when the body is
        /// empty.
        /// </summary>
        public static async Task<bool> DownloadBase64Async(string measurementValueID, string filename, string username = null, string password = null, string apiUrl = null)
        {
            Logger.Info("Enter");

            // measurementValueID is inserted into the query string as given, with no escaping.
            var base64 = await GetContentsAsync(string.Format("measurements/search/findBase64Image?measurementValueId={0}", measurementValueID), HttpMethods.GET, null, username, password, apiUrl);

            byte[] data = null;

            if (!string.IsNullOrEmpty(base64))
            {
                try
                {
                    Logger.Debug("Trying to parse as base64 string");
                    data = Convert.FromBase64String(base64);
                }
                catch (FormatException ex)
                {
                    Logger.Warn(ex.Message);
                    try
                    {
                        Logger.Debug("Trying to remove quotation marks and parse as base64 string");
                        base64 = base64.Trim(new char[] { '"' });
                        data = Convert.FromBase64String(base64);
                    }
                    catch (FormatException ex2)
                    {
                        Logger.Warn(ex2.Message);
                        try
                        {
                            Logger.Debug("Trying to convert string to bytes");
                            data = Encoding.UTF8.GetBytes(base64);
                        }
                        catch (EncoderFallbackException ex3)
                        {
                            Logger.Warn(ex3.Message);
                            return false;
                        }
                    }
                }
            }

            if (data == null)
            {
                return false;
            }

            // Writes through FileHelper.Instance only once data is non-null.
            FileHelper.Instance.WriteAllBytes(filename, data);
            Logger.Info("Exit");
            return true;
        }


        /// <summary>
        /// Fills a GET template and drops pairs whose placeholder argument is null. args is indexed
        /// by the position of the pair in the query, not by placeholder count. Example:
        /// "items?a={0}&amp;b=5&amp;c={1}" with args (null, unused, "x") gives "items?b=5&amp;c=x".
        /// The template needs a '?' and an '=' in every pair, or the indexing throws.
        /// </summary>
        public static string RemoveNullParamsFromGetApi(string api, params object[] args)
        {
            Logger.Info("Enter");
            List<string> apiParameters = new List<string>();

            string[] getParameters = api.Split(new[] { '?' })[1].Split(new char[] { '&' });
            for (int i = 0; i < getParameters.Length; i++)
            {
                string key = getParameters[i].Split(new char[] { '=' })[0];
                string value = getParameters[i].Split(new char[] { '=' })[1];

                if (value.StartsWith("{") && value.EndsWith("}"))
                {
                    if (args[i] != null)
                    {
                        value = args[i].ToString();
                    }
                    else
                    {
                        continue;
                    }
                }

                apiParameters.Add(new StringBuilder(key).Append("=").Append(value).ToString());
            }

            return new StringBuilder(api.Split(new char[] { '?' })[0]).
                Append("?").
                Append(string.Join("&", apiParameters)).
                ToString();
        }

        /// <summary>
        /// Uses a new HttpClient, bypassing the base URL, session cookies, XSRF header and timeout
        /// used elsewhere. Returns bytes only for status 200 and null for any other status.
        /// </summary>
        public static async Task<byte[]> DownloadFileFromUrl(string url)
        {
            var response = await new HttpClient().GetAsync(new Uri(url));
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return await response.Content.ReadAsByteArrayAsync();
            }
            return null;
        }
    }

    /// <summary>
    /// Generic wrapper whose property name matches the JSON key "_embedded" directly.
    /// </summary>
    public class HateoasEmbedded<T>
    {
        public T _embedded { get; set; }

        public HateoasEmbedded() { }
    }

    /// <summary>
    /// Binds the list to the JSON key "measurements" through the overridden Items property.
    /// </summary>
    public class HateoasMeasurement : HateoasBase<Measurement>
    {
        [JsonProperty("measurements")]
        public override List<Measurement> Items { get; set; }
        public HateoasMeasurement() : base() { }
    }

    /// <summary>
    /// Binds the list to the JSON key "measurementTypes" through the overridden Items property.
    /// </summary>
    public class HateoasMeasurementType : HateoasBase<MeasurementType>
    {
        [JsonProperty("measurementTypes")]
        public override List<MeasurementType> Items { get; set; }
        public HateoasMeasurementType() : base() { }
    }

    /// <summary>
    /// Binds the list to the JSON key "measurementCategories" through the overridden Items
    /// property.
    /// </summary>
    public class HateoasMeasurementCategory : HateoasBase<MeasurementCategory>
    {
        [JsonProperty("measurementCategories")]
        public override List<MeasurementCategory> Items { get; set; }
        public HateoasMeasurementCategory() : base() { }
    }

    /// <summary>
    /// Shape read by LoginAsync; only the "principal" key is mapped.
    /// </summary>
    public class HateoasUser
    {
        [JsonProperty("principal")]
        public User Principal { get; set; }

        public HateoasUser() { }
    }
}
