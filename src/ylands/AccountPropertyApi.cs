/*
 * Wraps four HTTP calls to the game and workshop services: listing an account's public properties,
 * creating a profile, redeeming a code and activating an item. Each public method starts a
 * coroutine on the ApplicationQuit singleton. The coroutine builds a parameter table with
 * FillCommonData, sends it through SendRequest and waits for the WWWEx request. MakeResult then
 * copies the HTTP and exception status, and the coroutine maps the HTTP status to an ErrorCode.
 * The callback is invoked once, inside the using block that disposes the request.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using Base.GarleVex;
using Base.Json;
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// Account/game API JSON args wrapper.
    /// </summary>
    public static class AccountPropertyApi
    {
        #region Types
        /// <summary>
        /// One entry of the listing response: the item key, whether it is activated, and the item's
        /// "data" object as decoded JSON.
        /// </summary>
        public class AccountProperty
        {
            public string Key;
            public bool Activated;
            public Hashtable CustomJsonData;
        }

        /// <summary>
        /// Outcome mapped from the HTTP status, and for redeeming also from the response's
        /// api_code. The same BadRequest status maps to different members per call: ProfileNotFound
        /// for listing and activation, ProfileAlreadyExists for profile creation, InvalidCode for
        /// redeeming.
        /// </summary>
        public enum ErrorCode
        {
            Success,
            Unauthorized,
            ProfileNotFound,
            ProfileAlreadyExists,
            InvalidCode,
            InvalidCode_AlreadyUsed,
            InvalidCode_SecondCodeFromSet,
            TooManyRequests,
            /// <summary>
            /// Failure caused by other reasons then api call
            /// </summary>
            Failed
        }


        /// <summary>
        /// HttpStatus and ExceptionStatus come straight from the finished request; Error is filled
        /// in afterwards by the calling coroutine's switch.
        /// </summary>
        public struct ApiCallResult
        {
            public ErrorCode Error;
            public HttpStatusCode? HttpStatus;
            public WebExceptionStatus? ExceptionStatus;
        }

        #endregion


        #region Constants
        // The servers' addresses are settings, so they can be pointed at the services' stand-in.
        private static string kWorkshopApiUrl { get { return GameConfig.GetString("workshop.url", "https://workshop-api.example").TrimEnd('/'); } }
        /// <summary>
        /// Read from GameConfig on every access and trimmed of trailing slashes, so the
        /// "{0}/api/..." format strings never produce a double slash.
        /// </summary>
        private static string kGameApiUrl { get { return GameConfig.GetString(GameServerApi.HttpUtils.kServerUrlVariable, "https://game-api.example").TrimEnd('/'); } }
        /// <summary>
        /// Sent with every request by FillCommonData, together with the value below and the current
        /// access token.
        /// </summary>
        private const string kClientId = "YOUR_CLIENT_ID";
        private const string kClientSecret = "YOUR_CLIENT_SECRET";
        #endregion

        #region API

        /// <summary>
        /// Listing runs without an access token (see ListPropertiesCoro), so any account id can be
        /// queried. onDone receives an empty array unless the status is 200 and the body parses.
        /// </summary>
        public static void ListPublicProperties(string selrovelId, System.Action<ApiCallResult, AccountProperty[]> onDone)
        {
            CoroHost.StartCoroutine(ListPropertiesCoro(selrovelId, onDone));
        }

        public static void CreateProfile(System.Action<ApiCallResult> onDone)
        {
            CoroHost.StartCoroutine(CreateGameProfileCoro(onDone));
        }

        public static void RedeemCode(string code, System.Action<ApiCallResult> onDone)
        {
            CoroHost.StartCoroutine(RedeemCodeCoro(code, onDone));
        }

        public static void ActivateProperty(string itemKey, System.Action<ApiCallResult> onDone)
        {
            CoroHost.StartCoroutine(ActivatePropertyCoro(itemKey, onDone));
        }

        #endregion


        #region Implementation

        /// <summary>
        /// Coroutines need a MonoBehaviour to run on. ApplicationQuit creates its instance before
        /// the first scene loads and keeps it across scene loads, so pending requests outlive scene
        /// changes.
        /// </summary>
        private static MonoBehaviour CoroHost
        {
            get
            {
                return ApplicationQuit.Instance;
            }
        }

        private static IEnumerator ListPropertiesCoro(string selrovelId, System.Action<ApiCallResult, AccountProperty[]> onDone)
        {
            var url = string.Format("{0}/api/v1.0/game-items", kGameApiUrl);

            Hashtable parameters = new Hashtable();
            FillCommonData(parameters);

            parameters.Remove("access_token"); //listing retrieve only public properties
            // Because this is a GET, SendRequest appends these entries to the URL as a query
            // string rather than sending a body.
            parameters["user_id"] = selrovelId;

            var www = SendRequest(url, "GET", parameters);
            // Yielding the WWWEx suspends the coroutine until the request finishes.
            yield return www;

            using (www)
            {
                var error = MakeResult(www);

                // Starts as the shared empty array so the callback never receives null, even when
                // the request fails.
                AccountProperty[] properties = EmptyArray<AccountProperty>.Instance;
                // When the request produced no HTTP status, the switch is skipped and only
                // ExceptionStatus describes what happened.
                if (error.HttpStatus != null)
                {
                    try
                    {
                        switch (error.HttpStatus)
                        {
                            case HttpStatusCode.OK:
                                // A malformed body or a missing field throws here and is logged by
                                // the catch; properties then stay empty and Error is set to
                                // Failed.
                                var items = (ArrayList)Json.JsonDecode(www.ResponseText);

                                // Results go into a separate array that is assigned only after
                                // every item has parsed. A failure midway therefore leaves
                                // properties as the empty array rather than partly filled.
                                var newProperties = new AccountProperty[items.Count];
                                for (int i = 0; i < items.Count; i++)
                                {
                                    var itemData = (Hashtable)items[i];
                                    var key = (string)itemData["key"];
                                    var activated = (bool)itemData["activated"];
                                    var json = (Hashtable)itemData["data"];
                                    newProperties[i] = new AccountProperty
                                    {
                                        Key = key,
                                        Activated = activated,
                                        CustomJsonData = json
                                    };
                                }
                                properties = newProperties;

                                error.Error = ErrorCode.Success;
                                break;
                            case HttpStatusCode.Unauthorized:
                                error.Error = ErrorCode.Unauthorized;
                                break;
                            case HttpStatusCode.BadRequest:
                                // For listing, BadRequest is read as the account having no
                                // profile. AccountPropertyManager treats that as a completed fetch
                                // with no items.
                                error.Error = ErrorCode.ProfileNotFound;
                                break;
                            // Any other status is reported as Failed.
                            default:
                                error.Error = ErrorCode.Failed;
                                break;
                        }
                    }
                    catch (System.Exception e)
                    {
                        UnityEngine.Debug.LogException(e);
                        error.Error = ErrorCode.Failed;
                    }
                }

                // Runs inside the using block, so the request is still undisposed while the
                // callback executes.
                onDone(error, properties);
            }
        }

        private static IEnumerator CreateGameProfileCoro(System.Action<ApiCallResult> onDone)
        {
            // POST whose JSON body holds only client_id, client_secret and access_token.
            var url = string.Format("{0}/api/v1.0/profiles", kGameApiUrl);

            Hashtable parameters = new Hashtable();
            FillCommonData(parameters);

            var www = SendRequest(url, "POST", parameters);
            yield return www;

            using (www)
            {
                var error = MakeResult(www);
                if (error.HttpStatus != null)
                {
                    switch (error.HttpStatus)
                    {
                        case HttpStatusCode.OK:
                            error.Error = ErrorCode.Success;
                            break;
                        case HttpStatusCode.Unauthorized:
                            error.Error = ErrorCode.Unauthorized;
                            break;
                        case HttpStatusCode.BadRequest:
                            // Unlike the other calls, BadRequest here means the profile already
                            // exists.
                            error.Error = ErrorCode.ProfileAlreadyExists;
                            break;
                        default:
                            error.Error = ErrorCode.Failed;
                            break;
                    }
                }

                onDone(error);
            }
        }

        private static IEnumerator RedeemCodeCoro(string promocode, System.Action<ApiCallResult> onDone)
        {
            // Redeeming goes to the workshop service URL; the other three calls use the game
            // service URL.
            var url = string.Format("{0}/api/v1.0/redeem-code", kWorkshopApiUrl);

            Hashtable parameters = new Hashtable();
            parameters["code"] = promocode;
            FillCommonData(parameters);

            var www = SendRequest(url, "POST", parameters);
            yield return www;

            using (www)
            {
                var error = MakeResult(www);
                if (error.HttpStatus != null)
                {
                    switch (error.HttpStatus)
                    {
                        case HttpStatusCode.OK:
                            error.Error = ErrorCode.Success;
                            break;
                        case HttpStatusCode.Unauthorized:
                            error.Error = ErrorCode.Unauthorized;
                            break;
                        case HttpStatusCode.BadRequest:
                            {
                                // InvalidCode is the fallback for any BadRequest. The body's
                                // api_code only refines it when it matches one of the three
                                // strings below.
                                error.Error = ErrorCode.InvalidCode;
                                try
                                {
                                    // If the body is not a JSON object, the cast or the
                                    // ContainsKey call throws. The exception is logged and Error
                                    // stays InvalidCode.
                                    Hashtable result = (Hashtable)Json.JsonDecode(www.ResponseText);
                                    if (result.ContainsKey("api_code"))
                                    {
                                        var apicode = result["api_code"];
                                        // apicode is an object, so Equals is true only when the
                                        // decoded value is a string with exactly this text.
                                        if (apicode.Equals("ylandsApiService.profileNotFound"))
                                        {
                                            error.Error = ErrorCode.ProfileNotFound;
                                        } 
                                        else if (apicode.Equals("ylands.alreadyUsed"))
                                        {
                                            error.Error = ErrorCode.InvalidCode_AlreadyUsed;
                                        }
                                        else if (apicode.Equals("ylands.unableToUseTwoCodesFromTheSameSet"))
                                        {
                                            error.Error = ErrorCode.InvalidCode_SecondCodeFromSet;
                                        }

                                    }
                                }
                                catch (System.Exception e)
                                {
                                    UnityEngine.Debug.LogException(e);
                                }
                            }
                            break;
                        // Only this call distinguishes status 429; the other calls report it as
                        // Failed through their default case.
                        case (HttpStatusCode)429:
                            error.Error = ErrorCode.TooManyRequests;
                            break;
                        default:
                            error.Error = ErrorCode.Failed;
                            break;
                    }
                }

                onDone(error);
            }
        }

        private static IEnumerator ActivatePropertyCoro(string itemKey, System.Action<ApiCallResult> onDone)
        {
            // The item key forms the last path segment: key "2" yields ".../game-items/2". The
            // body carries activated=true plus the common fields.
            var url = string.Format("{0}/api/v1.0/game-items/{1}", kGameApiUrl, itemKey);

            Hashtable parameters = new Hashtable();
            parameters["activated"] = true;
            FillCommonData(parameters);

            var www = SendRequest(url, "PUT", parameters);
            yield return www;

            using (www)
            {
                var error = MakeResult(www);
                if (error.HttpStatus != null)
                {
                    switch (error.HttpStatus)
                    {
                        case HttpStatusCode.OK:
                            error.Error = ErrorCode.Success;
                            break;
                        case HttpStatusCode.Unauthorized:
                            error.Error = ErrorCode.Unauthorized;
                            break;
                        case HttpStatusCode.BadRequest:
                            error.Error = ErrorCode.ProfileNotFound;
                            break;
                        default:
                            error.Error = ErrorCode.Failed;
                            break;
                    }
                }

                onDone(error);
            }
        }

        /// <summary>
        /// Starts web request. Expects json result.
        /// </summary>
        private static WWWEx SendRequest(string url, string method, Hashtable jsonData)
        {
            // Stays null for an empty table or for GET, so WWWEx then gets no body.
            byte[] postContent = null;
            if (jsonData != null && jsonData.Count > 0)
            {
                // GET puts the parameters into the query string; every other method sends them as
                // a UTF-8 JSON body.
                if (method == "GET")
                {
                    System.Text.StringBuilder paramsBuilder = new System.Text.StringBuilder();
                    paramsBuilder.Append(url).Append("?");
                    int i = 0;
                    // Keys and values are appended in their text form. For example, entries
                    // client_id=x and user_id=y become "url?client_id=x&user_id=y", in the
                    // Hashtable's enumeration order.
                    foreach (DictionaryEntry entry in jsonData)
                    {
                        // i counts the entries, so '&' is written before every pair except the
                        // first.
                        if (i++ > 0) paramsBuilder.Append('&');
                        paramsBuilder.Append(entry.Key);
                        paramsBuilder.Append('=');
                        paramsBuilder.Append(entry.Value);
                    }
                    url = paramsBuilder.ToString();
                }
                else
                {
                    string json = Json.JsonEncode(jsonData);
                    postContent = System.Text.Encoding.UTF8.GetBytes(json.ToString());
                }
            }

            // Sets the process-wide ServicePointManager callback on every request. It therefore
            // applies to all HTTPS connections made through that API, not only these calls.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = ValidateCertificate;

            // The content type is always application/json, even for GET requests whose parameters
            // sit in the URL.
            return new UnityEngine.WWWEx(url, method, "application/json", postContent, 5000);
        }

        /// <summary>
        /// Error is left at its default here and set afterwards by the caller's switch on
        /// HttpStatus.
        /// </summary>
        private static ApiCallResult MakeResult(WWWEx request)
        {
            ApiCallResult error;
            error = new ApiCallResult
            {
                ExceptionStatus = request.WebExceptionStatus,
                HttpStatus = request.HttpStatusCode
            };
            return error;
        }

        private static bool ValidateCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certification,
                System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a certificate only when no SSL policy error is reported; any chain, name or
            // availability error rejects it.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Fills in the fields every call shares. access_token is read from AccountClient at call
        /// time, so a refreshed token is picked up by the next request.
        /// </summary>
        private static void FillCommonData(Hashtable data)
        {
            data["client_id"] = kClientId;
            data["client_secret"] = kClientSecret;
            data["access_token"] = Base.GarleVex.AccountClient.Instance.AccessToken;
        }

        #endregion
    }
}
