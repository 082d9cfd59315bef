using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using GarveNo.Xrm.Configuration.Extension.Models;
using Microsoft.Xrm.Sdk;

/// <summary>
/// RegistrationApiClient
/// </summary>
public abstract class RegistrationApiClient
{
    private readonly string _licenseApiBaseAddress;
    private readonly string _userAgent;

    /// <summary>
    /// RegistrationApiClient基本コンストラクタ
    /// </summary>
    /// <param name="registrationApiBaseAddress"></param>
    public RegistrationApiClient(string registrationApiBaseAddress, string userAgent)
    {
        // The base address must hold a {0} placeholder. Each call formats its action into it.
        _licenseApiBaseAddress = registrationApiBaseAddress;
        _userAgent = userAgent;
    }

    /// <summary>
    /// Attempt to call the status API
    /// </summary>
    /// <param name="payload">The body payload</param>
    /// <param name="productCode">The product code sent in the user agent</param>
    /// <returns>The API response object</returns>
    public ApiResultWrapper Status(string payload, uint productCode)
    {
        return CallRegistrationApi("status", WebRequestMethods.Http.Post, payload, productCode);
    }

    /// <summary>
    /// Attempt to call the subscribe API
    /// </summary>
    /// <param name="payload">The body payload</param>
    /// <param name="productCode">The product code sent in the user agent</param>
    /// <param name="additionalHeaders">Any additional headers to append to the request (null is valid)</param>
    /// <returns>The API response object</returns>
    public ApiResultWrapper Subscribe(string payload, uint productCode, NameValueCollection additionalHeaders = null)
    {
        return CallRegistrationApi("subscribe", WebRequestMethods.Http.Post, payload, productCode, additionalHeaders);
    }

    /// <summary>
    /// Attempt to call the unsubscribte API
    /// </summary>
    /// <param name="payload">The body payload</param>
    /// <param name="productCode">The product code sent in the user agent</param>
    /// <returns>The API response object</returns>
    public ApiResultWrapper Unsubscribe(string payload, uint productCode)
    {
        // Unsubscribe and the credential test use PUT, while the other operations use POST.
        return CallRegistrationApi("unsubscribe", WebRequestMethods.Http.Put, payload, productCode);
    }

    /// <summary>
    /// Attempt to call the test crm credentials API
    /// </summary>
    /// <param name="payload">The body payload</param>
    /// <param name="productCode">The product code sent in the user agent</param>
    /// <returns>The API response object</returns>
    public ApiResultWrapper TestCrmCredentials(string payload, uint productCode)
    {
        return CallRegistrationApi("credentials/test", WebRequestMethods.Http.Put, payload, productCode);
    }

    /// <summary>
    /// Attempt to call the update payment method API
    /// </summary>
    /// <param name="payload">The body payload</param>
    /// <param name="productCode">The product code sent in the user agent</param>
    /// <returns>The API response object</returns>
    public ApiResultWrapper UpdatePaymentMethod(string payload, uint productCode)
    {
        return CallRegistrationApi("payment-method", WebRequestMethods.Http.Post, payload, productCode);
    }

    /// <summary>
    /// Attempt to call one of the licensing API operations
    /// </summary>
    /// <param name="action">The action/URL fragment</param>
    /// <param name="method">The HTTP method</param>
    /// <param name="data">The body payload</param>
    /// <param name="productCode">The product code sent in the user agent</param>
    /// <param name="additionalHeaders">Any additional header values to append</param>
    /// <returns>The API response object</returns>
    private ApiResultWrapper CallRegistrationApi(string action, string method, string data, uint productCode, NameValueCollection additionalHeaders = null)
    {
        try
        {
            var encoding = Encoding.UTF8;
            // Null data makes GetBytes throw ArgumentNullException, which is not caught here.
            var payload = encoding.GetBytes(data);

            var request = WebRequest.CreateHttp(string.Format(_licenseApiBaseAddress, action));
            request.KeepAlive = false;
            request.Method = method;
            // The product code fills the shared user-agent template. The agent given to the
            // constructor is sent separately in its own header.
            request.UserAgent = string.Format(Routes.UserAgent, productCode);
            request.ContentType = "application/json";
            // The length is the UTF-8 byte count, not the character count, so "é" counts as 2.
            request.ContentLength = payload.Length;
            request.Accept = "application/json";
            // The timeout is 30000 ms, which is 30 seconds.
            request.Timeout = 30000;

            request.Headers["garveno-api-user-agent"] = _userAgent;
            if (additionalHeaders != null)
            {
                // Extra headers are added after the fixed one. A null collection adds nothing.
                request.Headers.Add(additionalHeaders);
            }

            // The body must be fully written and the stream closed before GetResponse sends the
            // request.
            using (var requestStream = request.GetRequestStream())
            {
                requestStream.Write(payload, 0, payload.Length);
                requestStream.Flush();
            }

            ApiResultWrapper apiResult = null;
            string resultString = null;
            WebResponse response = request.GetResponse();

            if (response != null)
            {
                var response_stream = response.GetResponseStream();
                if (response_stream != null)
                {
                    using (var sr = new StreamReader(response_stream))
                    {
                        resultString = sr.ReadToEnd();
                    }
                }
            }

            // An empty or whitespace reply counts as success with no data, so endpoints that
            // return nothing still report Success.
            if (String.IsNullOrWhiteSpace(resultString))
            {
                apiResult = new ApiResultWrapper
                {
                    Success = true,
                    Message = "",
                    Type = null,
                    Data = null
                };
            }
            else
            {
                // A non-empty reply is taken as-is, so Success comes from the server's JSON.
                apiResult = JsonSerializerHelper.DeserializeFromJson<ApiResultWrapper>(resultString);
            }

            return apiResult;
        }
        catch (WebException wex)
        {
            // Errors carrying an HTTP response become InvalidPluginExecutionException with both
            // code and name, for example "(503 - ServiceUnavailable)". Other WebExceptions, such
            // as timeouts, are rethrown unchanged.
            if (wex.Response is HttpWebResponse httpResponse)
            {
                throw new InvalidPluginExecutionException(string.Format("The licensing API is currently unavailable ({0} - {1}).", (int)httpResponse.StatusCode, httpResponse.StatusCode));
            }

            throw;
        }
    }
}
