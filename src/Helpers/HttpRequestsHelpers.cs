/*
 * Sends GET and POST requests through a new HttpClient per call with a 10-second timeout, and
 * turns responses into typed objects with Newtonsoft.Json. GetFotaFwsInfo chains GetRequest and
 * ParseHttpResponse to read a list of FotaInfoModel from a URL. Both request methods return null
 * instead of throwing when sending fails, and ParseHttpResponse accepts that null and yields
 * default(T). As a result, callers get null for network failures, for non-OK statuses other than
 * 400, and for bodies that do not parse.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using DalriNia.Models;

namespace DalriNia.Helpers
{
    public class HttpRequestsHelpers
    {
        public async Task<List<FotaInfoModel>> GetFotaFwsInfo(string FotaFwUpdateJsonUrl)
        {
            HttpResponseMessage response = await this.GetRequest(FotaFwUpdateJsonUrl);
            // A null response, a non-200 status or an unparsable body all give a null list here
            // rather than an exception.
            return await this.ParseHttpResponse<List<FotaInfoModel>>(response);
        }

        public async Task<HttpResponseMessage> PostRequest(string url, string jsonPayload = null)
        {
            HttpResponseMessage response = null;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
                    // The Accept header asks the server for JSON.
                    request.Headers.Accept.TryParseAdd("application/json");
                    HttpContent content;
                    if (jsonPayload != null)
                    {
                        content = new StringContent(jsonPayload);
                    }
                    else
                    {
                        content = new StringContent(string.Empty);
                    }
                    // The content type is set after both branches, so even an empty body is sent
                    // labelled application/json.
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    request.Content = content;
                    // HttpClient only allows Timeout to be changed before its first request. A
                    // call running longer than 10 seconds throws, which the catch below absorbs.
                    client.Timeout = TimeSpan.FromSeconds(10);
                    response = await client.SendAsync(request);
                }

            }
            catch (Exception)
            {
            }
            // This is null when building or sending the request threw, for example on a malformed
            // URL or a timeout.
            return response;
        }

        public async Task<HttpResponseMessage> GetRequest(string url)
        {
            HttpResponseMessage response = null;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
                    client.Timeout = TimeSpan.FromSeconds(10);
                    response = await client.SendAsync(request);
                }
            }
            catch (Exception)
            {
            }
            return response;
        }

        public async Task<T> ParseHttpResponse<T>(HttpResponseMessage httpResponse) where T : class
        {
            // Because T is constrained to a class, default(T) is null.
            T result = default(T);
            // The null-conditional operator makes a null response match none of the branches, so
            // it falls through to the null result.
            if (httpResponse?.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string responseContent = await httpResponse.Content.ReadAsStringAsync();
                // A 200 response with an empty body yields null.
                if (responseContent != null && responseContent != string.Empty)
                {
                    try
                    {
                        return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(responseContent);
                    }
                    catch (Exception)
                    {
                        //Case handling when a list of items is expected.
                        if (typeof(T).ToString().ToLower().Contains("list"))
                        {
                            try
                            {
                                // Whether or not the error text contains AUTHINVALID, the outcome
                                // is null: this branch returns default(T), and otherwise control
                                // reaches result, which is also default(T).
                                if (Newtonsoft.Json.JsonConvert.DeserializeObject<BaseApiResponseModel>(responseContent).error.ToUpper().Contains("AUTHINVALID"))
                                {
                                    return default(T);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            else if (httpResponse?.StatusCode == System.Net.HttpStatusCode.Unauthorized || httpResponse?.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
            }
            else if (httpResponse?.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                //Model to read error code and message which has returned from api. 
                BaseApiResponseModel errorResponse = new BaseApiResponseModel()
                {
                    statusCode = (int)httpResponse.StatusCode
                };
                // The raw body text is stored whole as the error string, not parsed. An empty body
                // leaves error unset.
                string error = await httpResponse.Content.ReadAsStringAsync();
                if (error != null && error != string.Empty)
                {
                    errorResponse.error = error;
                }
                // The JSON round trip reshapes the error model into T, so T only receives the
                // statusCode and error fields when it has members with those names. A T that an
                // object cannot fill, such as a list, gives null.
                try
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(Newtonsoft.Json.JsonConvert.SerializeObject(errorResponse));
                }
                catch (Exception)
                {
                }
            }
            // Still default(T) for 401, 403 and every status not handled above.
            return result;
        }
    }
}
