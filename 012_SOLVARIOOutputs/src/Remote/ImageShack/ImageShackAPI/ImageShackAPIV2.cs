/*
 * Calls the ImageShack v2 REST API for login, image upload and image delete. Each public call goes
 * through the generic SendAsync, which builds the HTTP request, sends it through MakeRequest from
 * HttpAPIBase and unwraps the JSON envelope. When there is a request body, the API key and the
 * optional account token go into multipart form fields; when there is none, they go into the query
 * string. A reply that reports failure becomes an ImageShackException subtype chosen by its error
 * code.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using SOLVARIO.Common.Data;
using Se7enRedLines;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace SOLVARIO.Outputs.Remote.ImageShack.ImageShackAPI
{
    public class ImageShackAPIV2: HttpAPIBase
    {
        private const String ApiKey = "YOUR_IMAGESHACK_API_KEY";
        private const String ApiBaseAddress = "https://api.imageshack.com/v2/";
        
        private Boolean _isAuthenticated;
        private String _authKey = "REQUEST_AUTH_KEY";
        private readonly ImageShackAPIV2Config _config;


        /// <summary>
        /// Relative paths such as "images" are passed with the base address to HttpAPIBase.
        /// </summary>
        public ImageShackAPIV2(ImageShackAPIV2Config config, CancellationToken cancellationToken):
                base(ApiBaseAddress, cancellationToken)
        {
            _config = config;
        }


        public Task<AuthenticateResponseV2> Authenticate(AuthenticateRequestV2 request)
        {
            return PostAsync<AuthenticateResponseV2>("user/login", request);
        }

        public Task<UploadSingleImageResponseV2> UploadImage(UploadSingleRequestV2 request)
        {
            return PostAsync<UploadSingleImageResponseV2>("images", request);
        }

        public Task<Boolean> DeleteImage(DeleteImageRequestV2 request)
        {
            // For example, ImageId "abc" gives "images/abc". The call has no body, so the
            // credentials travel in the query string.
            var uri = "images/" + request.ImageId;
            return DeleteAsync<Boolean>(uri);
        }

        /// <summary>
        /// Builds and sends the raw request; the caller parses the reply.
        /// </summary>
        protected Task<HttpResponseMessage> SendAsync(HttpMethod method, String requestUri, ImageShackRequestV2 requestContent)
        {
            return MakeRequest((client) =>
            {
                if (requestContent != null)
                {
                    var formData = new MultipartFormDataContent();
                    formData.Add(new StringContent(ApiKey), "api_key");
                    // The token is sent only when the config has an account, so a config without
                    // one sends only the API key.
                    if (_config.Account != null)
                        formData.Add(new StringContent(_config.Account.AuthToken), "auth_token");

                    // The request object is turned into a JSON object so that each property, under
                    // its JSON name, can become one form field.
                    var r = JObject.FromObject(requestContent);
                    foreach (var p in r)
                    {
                        // Byte arrays become file parts marked as JPEG, with a random 32-hex-digit
                        // file name. For example, UploadSingleRequestV2.Data is sent as the part
                        // "file@".
                        if (p.Value.Type == JTokenType.Bytes)
                        {
                            var imageContent = new ByteArrayContent((Byte[])p.Value);
                            imageContent.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
                            formData.Add(imageContent, p.Key, Guid.NewGuid().ToString("N"));
                            continue;
                        }

                        // Null properties are left out of the form.
                        if (p.Value.Type != JTokenType.Null)
                        {
                            formData.Add(new StringContent((String)p.Value), p.Key);
                        }
                    }

                    return client.SendAsync(new HttpRequestMessage(method, requestUri)
                            {
                                Content = formData
                            });
                }
                else
                {
                    var payload = new Dictionary<String, String> { { "api_key", ApiKey } };

                    if (_config.Account != null)
                        payload.Add("auth_token", _config.Account.AuthToken);

                    // The credentials are appended as a query string built by
                    // UriHelper.BuildQuery.
                    requestUri = requestUri + "?" + UriHelper.BuildQuery(payload);

                    return client.SendAsync(new HttpRequestMessage(method, requestUri));
                }
            });
        }

        /// <summary>
        /// Unwraps the JSON envelope into T. Any exception thrown here faults the returned task.
        /// </summary>
        protected Task<T> SendAsync<T> (HttpMethod method, String requestUri, ImageShackRequestV2 content)
        {
            return SendAsync(method, requestUri, content).ContinueWith<T>(t =>
                {
                    try
                    {
                        var obj = JsonConvert.DeserializeObject<ImageShackRawResponseV2>(t.Result.Content.ReadAsStringAsync().Result);
                        if (obj.Success)
                        {
                            // A primitive result, such as the Boolean of a delete, is returned
                            // directly. Other results are JSON tokens, which are written back to
                            // text and read again as T.
                            if (obj.Result is T)
                            {
                                return (T)obj.Result;
                            }

                            return JsonConvert.DeserializeObject<T>(obj.Result.ToString());
                        }

                        // The API reported failure, so its error is turned into a typed exception.
                        throw GetException(obj.Error);
                    }
                    catch (ImageShackException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        // When the envelope could not be read or parsed, a non-success HTTP status
                        // surfaces as an HttpRequestException; otherwise the original exception is
                        // thrown again.
                        t.Result.EnsureSuccessStatusCode();
                        throw e;
                    }
                });
        }

        protected Task<T> PostAsync<T>(String requestUri, ImageShackRequestV2 content)
        {
            return SendAsync<T>(HttpMethod.Post, requestUri, content);
        }

        protected Task<T> DeleteAsync <T> (String requestUri, ImageShackRequestV2 content)
        {
            return SendAsync<T>(HttpMethod.Delete, requestUri, content);
        }

        protected Task<T> DeleteAsync<T>(String requestUri)
        {
            return SendAsync<T>(HttpMethod.Delete, requestUri, null);
        }

        /// <summary>
        /// Codes 1, 2, 3, 4, 8, 14 and 18 map to specific subclasses. Any other code, for example
        /// 5, gives the base ImageShackException.
        /// </summary>
        protected ImageShackException GetException (ErrorResponseV2 error)
        {
            switch (error.Code)
            {
                case 1:
                    return new SystemErrorException(error.Code, error.Message);
                case 2:
                    return new MissingRequiredParameterException(error.Code, error.Message);
                case 3:
                    return new InvalidParameterValueException(error.Code, error.Message);
                case 4:
                    return new ServiceFailureException(error.Code, error.Message);
                case 8:
                    return new InvalidApiKeyOrAuthTokenException(error.Code, error.Message);
                case 14:
                    return new InvalidEmailOrPasswordException(error.Code, error.Message);
                case 18:
                    return new AuthenticationFailureException(error.Code, error.Message);
                default:
                    return new ImageShackException(error.Code, error.Message);
            }
        }
    }
}
