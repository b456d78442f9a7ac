/*
 * Sends one form-encoded HTTP POST at a time through HttpWebRequest's asynchronous begin/end
 * methods and records the outcome in a shared static OnlineRequest that callers poll; separately,
 * it runs an ICMP ping from a Unity coroutine whose result callers poll through pingState. Init
 * must run first: it creates the record, sets process-wide ServicePointManager options and
 * installs a certificate callback that accepts a server only when its public key equals the one
 * passed in. MakeRequest resets the record, builds the request and starts writing the body.
 * RequestStreamCallback then starts reading the response, and FinishWebRequest classifies the
 * status code, reads the body and sets the state to finished. Each asynchronous stage is watched
 * by a thread-pool wait that marks the request as timed out and aborts it once the request's
 * Timeout passes, and callbacks compare their request with currentWebRequest so that an aborted
 * request returns early.
 */
using System.Threading;
using System.Net;
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Net.NetworkInformation;

public class OnlineHandler
{
    /// <summary>
    /// Set to true by FinishWebRequest whenever a 203 response body is read; nothing in this class
    /// resets it, so whoever reads it must clear it.
    /// </summary>
    public static bool refreshJWT = false;
    /// <summary>
    /// During a ping, timeout means "in flight". PingCompletedCallback or PingHost's own deadline
    /// then replaces it with finished (success, cancel or empty reply) or none (any failure).
    /// </summary>
    public static OnlineStateEnum pingState = OnlineStateEnum.timeout;

    #region PingHandling

    /// <summary>
    /// The accessors dereference request, which stays null until Init or CleanRequest runs, so
    /// calling them earlier throws NullReferenceException.
    /// </summary>
    public static OnlineStateEnum ReturnOnlineRequestState()
    {
        return OnlineHandler.request.state;
    }

    public static bool ReturnOnlineRequestSuccess()
    {
        return OnlineHandler.request.success;
    }

    /// <summary>
    /// While a request is in flight this holds its start time in Unix seconds; after the body is
    /// read it holds whole elapsed seconds, e.g. a start of 1000 and a finish of 1003 gives 3.
    /// </summary>
    public static int ReturnOnlineRequestTime()
    {
        return OnlineHandler.request.time;
    }

    public static string ReturnOnlineRequestReturn()
    {
        return OnlineHandler.request.returnVal;
    }

    public static HttpStatusCode ReturnOnlineRequestStatusCode()
    {

        return OnlineHandler.request.statusCode;
    }

    public static OnlineStateEnum ReturnPingState()
    {
        return OnlineHandler.pingState;
    }

    #endregion

    #region RequestHandling

    /// <summary>
    /// The single record for the current request. NewRequest and CleanRequest replace it with a new
    /// object, and every callback writes through this field, so callbacks write into whichever
    /// record is current at that moment.
    /// </summary>
    private static OnlineRequest request;
    /// <summary>
    /// Identifies the request whose callbacks may still update the record; TimeoutCallback sets it
    /// to null before aborting so that the callbacks of the aborted request return at their
    /// identity check.
    /// </summary>
    private static HttpWebRequest currentWebRequest;
    /// <summary>
    /// Copied from the timeout in CreateWebRequest. IncreaseCurrentTimeout only changes this
    /// number; it does not change the Timeout of a request that has already been created.
    /// </summary>
    private static int currentRequestTimeout;
    private static int previousHashCode;
    /// <summary>
    /// Encoded form body that AddFields builds and RequestStreamCallback writes; CleanResponse and
    /// AbortRequest set it to null.
    /// </summary>
    private static byte[] byteArray;


    public static OnlineRequest GetRequest()
    {
        return request;
    }

    /// <summary>
    /// Returns the new total, e.g. 5000 plus 1000 gives 6000, which a caller can pass to
    /// RetryRequest as the new timeout.
    /// </summary>
    public static int IncreaseCurrentTimeout(int ms)
    {
        OnlineHandler.currentRequestTimeout += ms;
        return OnlineHandler.currentRequestTimeout;
    }

    public static bool NewRequestAllowed()
    {
        // A new request is allowed only while the record is in state none, which only the fresh
        // records from Init and CleanRequest have; after a request finishes or times out,
        // CleanRequest must run before this returns true again. MakeRequest does not check this
        // itself.
        if (OnlineHandler.request != null && OnlineHandler.request.state != OnlineStateEnum.none)
        {
            return false;
        }
        return true;
    }

    private static X509Certificate localCertificate = null;
    /// <summary>
    /// Must run before any other member of the class. certObj holds the bytes of the certificate
    /// whose public key the server has to present.
    /// </summary>
    public static void Init(byte[] certObj)
    {
        OnlineHandler.request = new OnlineRequest();
        OnlineHandler.request.statusCode = HttpStatusCode.Unused;

        // These ServicePointManager settings are static, so they affect every HttpWebRequest the
        // process makes afterward, not only the ones made here; SecurityProtocol allows TLS 1.2,
        // 1.1 and 1.0.
        ServicePointManager.MaxServicePoints = 1;
        ServicePointManager.MaxServicePointIdleTime = 20000;
        ServicePointManager.UseNagleAlgorithm = true;
        ServicePointManager.Expect100Continue = false;
        ServicePointManager.CheckCertificateRevocationList = true;
        ServicePointManager.DefaultConnectionLimit = 2;
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;

        // The "I" passed in GetSDKLevel is the JNI type signature for an int field.
        GetSDKLevel();

        OnlineHandler.localCertificate = new X509Certificate(certObj);

        // Runs for every TLS handshake in the process. When there are policy errors, it walks the
        // chain and returns false on any status other than NoError, except UntrustedRoot on a
        // certificate whose subject equals its issuer. A certificate that passes must still carry
        // the pinned public key, so even a chain without errors is rejected if the key differs.
        ServicePointManager.ServerCertificateValidationCallback =
            delegate (object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
            {
                if (sslPolicyErrors != SslPolicyErrors.None)
                {
                    foreach (X509ChainStatus chainStatus in chain.ChainStatus)
                    {
                        if ((certificate.Subject == certificate.Issuer) &&
                            (chainStatus.Status == X509ChainStatusFlags.UntrustedRoot))
                        {/*so called "self-signed certificate", allow it*/}
                        else if (chainStatus.Status != X509ChainStatusFlags.NoError)
                        {
                            return false;
                        }
                    }
                }

                X509Certificate2 ourCertificate = new X509Certificate2(certificate);

                List<string> certificateHashes = new List<string>
                {
                    OnlineHandler.localCertificate.GetPublicKeyString()
                };
                // GetPublicKeyString gives the key as a hex string, so the match depends only on
                // the key; subject and validity period play no part here.
                if (certificateHashes.Contains(certificate.GetPublicKeyString()))
                {
                    return true;
                }

                // if we are here, then we know there is a certificate but it doesn't match the original
                return false;
            };
    }

    private static void GetSDKLevel()
    {
        IntPtr versionClass = UnityEngine.AndroidJNI.FindClass("android.os.Build$VERSION");
        IntPtr sdkIntField = AndroidJNI.GetStaticFieldID(versionClass, "SDK_INT", "I");
        int sdkLevel = AndroidJNI.GetStaticIntField(versionClass, sdkIntField);
    }

    /// <summary>
    /// Returns before any network work finishes; poll ReturnOnlineRequestState until it is finished
    /// or timeout. fields alternates names and values, e.g. {"a","1","b","2"} becomes the body
    /// a=1&amp;b=2. If the request cannot be created, currentWebRequest becomes null and the record
    /// ends finished with success false.
    /// </summary>
    public static void MakeRequest( string url, int timeout, string[] fields )
    {
        OnlineHandler.NewRequest();
        HttpWebRequest ourWebRequest;
        OnlineHandler.CreateWebRequest( url, string.Empty, timeout, out ourWebRequest );
        OnlineHandler.currentWebRequest = ourWebRequest;

        if( ourWebRequest == null ) { return; }

        OnlineHandler.AddFields( fields, ourWebRequest );
    }

    /// <summary>
    /// Starts a fresh record through MakeRequest, so the measured time starts again from this call.
    /// </summary>
    public static void RetryRequest(string url, string[] fields, int newTimeout)
    {
        MakeRequest(url, newTimeout, fields);
    }

    public static void CleanRequest()
    {
        // State none is what lets NewRequestAllowed return true again, and Unused marks "no
        // response yet" for the status code.
        OnlineHandler.request = new OnlineRequest();
        OnlineHandler.request.statusCode = HttpStatusCode.Unused;
    }

    private static void NewRequest()
    {
        OnlineHandler.request = new OnlineRequest();
        OnlineHandler.request.statusCode = HttpStatusCode.Unused;
        OnlineHandler.request.state = OnlineStateEnum.started;
        // Unix seconds at the start; FinishWebRequest later subtracts this value to get the
        // elapsed time.
        OnlineHandler.request.time = (int)(DateTime.UtcNow - new DateTime( 1970, 1, 1 )).TotalSeconds;
    }

    /// <summary>
    /// port is appended to url as-is, and MakeRequest passes an empty string. If creation fails,
    /// the method closes the connection group of a fixed service point and tries once more; a
    /// second failure aborts the record and outputs null.
    /// </summary>
    private static void CreateWebRequest(string url, string port, int timeout, out HttpWebRequest thisWebRequest)
    {
        try
        {
            thisWebRequest = WebRequest.Create( url + port ) as HttpWebRequest;
        }
        catch (Exception ex)
        {
            ServicePoint ourServicePoint = ServicePointManager.FindServicePoint("https://server.example/", null);

            if (ourServicePoint != null)
            {
                ourServicePoint.CloseConnectionGroup("https://server.example/");
            }

            try
            {
                thisWebRequest = WebRequest.Create(url + port) as HttpWebRequest;
            }
            catch (Exception ex2)
            {
                // if we are here, we tried to re-create the webrequest and still failed,
                // it is time to give up and abort the request.
                OnlineHandler.AbortRequest();
                thisWebRequest = null;
                return;
            }
        }

        // Timeout only limits synchronous calls on HttpWebRequest, so on this asynchronous path
        // the limit is enforced by the RegisterWaitForSingleObject waits in AddFields and
        // RequestStreamCallback.
        thisWebRequest.Proxy = null;
        thisWebRequest.Credentials = CredentialCache.DefaultCredentials;
        thisWebRequest.Method = "POST";
        thisWebRequest.Timeout = timeout;
        OnlineHandler.currentRequestTimeout = timeout;
        thisWebRequest.ContentType = "application/x-www-form-urlencoded";
        thisWebRequest.ProtocolVersion = System.Net.HttpVersion.Version11;
        // With NoCacheNoStore, every POST goes to the server and no answer is stored in a cache.
        thisWebRequest.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
        thisWebRequest.ServicePoint.Expect100Continue = false;
    }

    /// <summary>
    /// Names and values are UTF-8 encoded exactly as given, with no URL escaping, so callers must
    /// escape any &amp; or = inside them. An odd-length array throws IndexOutOfRangeException at
    /// the last name, and that exception propagates out of MakeRequest.
    /// </summary>
    private static void AddFields(string[] fields, HttpWebRequest ourWebRequest)
    {
        if (fields != null && fields.Length > 0)
        {
            List<byte> strBuilder = new List<byte>();

            int totalFields = fields.Length;

            // Steps by two over name/value pairs: for {"a","1","b","2"}, i=0 adds "a" and "=1",
            // then i=2 adds "&b" and "=2".
            for (int i = 0; i < totalFields; i += 2)
            {
                if (i == 0)
                {
                    strBuilder.AddRange(System.Text.Encoding.UTF8.GetBytes(fields[i]));
                }
                else
                {
                    strBuilder.AddRange(System.Text.Encoding.UTF8.GetBytes("&" + fields[i]));
                }

                strBuilder.AddRange(System.Text.Encoding.UTF8.GetBytes("=" + fields[i + 1]));
            }

            OnlineHandler.byteArray = strBuilder.ToArray();
            // ContentLength has to be set before the request stream is opened, and it must equal
            // the number of bytes RequestStreamCallback writes.
            ourWebRequest.ContentLength = OnlineHandler.byteArray.Length;

            strBuilder.Clear();
        }
        else
        {
			ourWebRequest.ContentLength = 0;
        }

        OnlineHandler.TaskInfo taskInfo = new OnlineHandler.TaskInfo();
        taskInfo.OtherInfo = "AddFields::BeginGetRequestStream";

        try
        {
            IAsyncResult httpResult = ourWebRequest.BeginGetRequestStream(new AsyncCallback(OnlineHandler.RequestStreamCallback), ourWebRequest);
            // executeOnlyOnce is true. If the operation's handle is not signalled within Timeout
            // milliseconds, TimeoutCallback runs with timedOut true; otherwise it runs with
            // timedOut false once the operation completes.
            taskInfo.Handle = ThreadPool.RegisterWaitForSingleObject(httpResult.AsyncWaitHandle, new WaitOrTimerCallback(OnlineHandler.TimeoutCallback), taskInfo, ourWebRequest.Timeout, true);
        }
        catch (Exception ex)
        {
            // If the operation cannot even start, the record is closed as finished with success
            // false.
            OnlineHandler.AbortRequest();
        }

    }

    private static void RequestStreamCallback(IAsyncResult result)
    {
        HttpWebRequest ourWebRequest;

        try
        {
            ourWebRequest = (HttpWebRequest)result.AsyncState;
        }
        catch( WebException ex )
        {
            OnlineHandler.AbortRequest();
            return;
        }
        catch (Exception ex2)
        {
            OnlineHandler.AbortRequest();
            return;
        }
        // a request that timed out was aborted and its state is no longer ours to set
        if (ourWebRequest != OnlineHandler.currentWebRequest) { return; }

        try
        {
            // Disposing the stream at the end of the using block completes the upload of the body
            // before the response is requested.
            using( Stream requestStream = ourWebRequest.EndGetRequestStream( result ) )
            {
                if( OnlineHandler.byteArray != null )
                {
                    requestStream.Write( OnlineHandler.byteArray, 0, OnlineHandler.byteArray.Length );
                }
                requestStream.Close();
            }
        }
        catch( WebException ex )
        {
            Debug.Log("EndGetRequestStream WebException: " + ex.Message);
            OnlineHandler.AbortRequest();
            return;
        }

        OnlineHandler.TaskInfo taskInfo = new OnlineHandler.TaskInfo();
        taskInfo.OtherInfo = "PostDataCallback::BeginGetResponse";

        try
        {
            // The response stage gets its own full Timeout, so with 5000 ms each stage may take up
            // to 5000 ms, about 10 seconds in total.
            IAsyncResult httpResult = ourWebRequest.BeginGetResponse(new AsyncCallback(OnlineHandler.FinishWebRequest), ourWebRequest);
            taskInfo.Handle = ThreadPool.RegisterWaitForSingleObject(httpResult.AsyncWaitHandle, new WaitOrTimerCallback(OnlineHandler.TimeoutCallback), taskInfo, ourWebRequest.Timeout, true);
        }
        catch (WebException ex)
        {
            OnlineHandler.AbortRequest();
        }
        catch (Exception ex2)
        {
            OnlineHandler.AbortRequest();
        }
    }

    private static void FinishWebRequest(IAsyncResult result)
    {
        Debug.Log("FinishWebRequest");
        HttpWebRequest ourWebRequest;
        try
        {
            ourWebRequest = (HttpWebRequest)result.AsyncState;
        }
		catch (WebException ex)
        {
            Debug.Log("webRequest 2 was timed out or aborted. " + ex.Message);

            OnlineHandler.AbortRequest();
            return;
        }
        catch (Exception ex2)
        {
            Debug.Log("webRequest 2 was timed out or aborted. " + ex2.Message);

            OnlineHandler.AbortRequest();
            return;
        }
        if (ourWebRequest != OnlineHandler.currentWebRequest) { return; }

        HttpWebResponse ourResponse;

        try
        {
            // EndGetResponse throws WebException for 4xx and 5xx statuses. The exception's
            // Response still carries the status and body, so those answers are handled below like
            // any other; only a missing response aborts.
            ourResponse = (HttpWebResponse)ourWebRequest.EndGetResponse(result);
        }
        catch( WebException ex )
        {
            ourResponse = ex.Response as HttpWebResponse;

            // can not reach server, no internet, server temporarily down for maintenance
            Debug.Log(OnlineData.DebugHttpColor + "WebException at FinishWebRequest: " + ex.Message + OnlineData.DebugColorEnd);
        }
        catch (Exception ex2)
        {
            Debug.Log(OnlineData.DebugHttpColor + "Main Exception raised!, Message:" + ex2.Message + OnlineData.DebugColorEnd);

            // can not reach server, no internet, server temporarily down for maintenance
            OnlineHandler.AbortRequest();
            return;
        }

        if( ourResponse == null )
        {
            OnlineHandler.AbortRequest();
            return;
        }

        // Sets statusCode and success, and for failures sets returnVal to the status name, before
        // the body is read.
        OnlineHandler.CheckRequestResponse( ref ourResponse );
        OnlineHandler.CheckServicePoint( ourWebRequest.ServicePoint );

        // Both branches read the body and turn time into elapsed seconds; on failure, the body
        // read here overwrites the status name that CheckRequestResponse stored in returnVal.
        if( OnlineHandler.request.success )
        {
            try
            {
                using (Stream ourStream = ourResponse.GetResponseStream())
                {
                    using (StreamReader readStream = new StreamReader(ourStream))
                    {
                        // e.g. a start of 1000 read at 1004 leaves time at 4.
                        OnlineHandler.request.time = (int)( DateTime.UtcNow - new DateTime( 1970, 1, 1 ) ).TotalSeconds - OnlineHandler.request.time;
                        OnlineHandler.request.returnVal = readStream.ReadToEnd();
                        readStream.Close();
                    }

                    ourStream.Close();
                }
            }
            catch (Exception)
            {
                // the connection dropped before the whole answer came: no answer
                OnlineHandler.request.success = false;
                // Unused tells callers that no complete answer was received, even though the state
                // still ends as finished below.
                OnlineHandler.request.statusCode = HttpStatusCode.Unused;
            }
            finally
            {
                ourResponse.Close();
            }
        }
        else
        {
            try
            {
                using (Stream ourStream = ourResponse.GetResponseStream())
                {
                    using (StreamReader readStream = new StreamReader(ourStream))
                    {
                        OnlineHandler.request.time = (int)( DateTime.UtcNow - new DateTime( 1970, 1, 1 ) ).TotalSeconds - OnlineHandler.request.time;
                        OnlineHandler.request.returnVal = readStream.ReadToEnd();
                        readStream.Close();
                    }

                    ourStream.Close();
                }

                // Both branches set refreshJWT, so any 203 response sets it, whatever the body
                // text says.
                if (OnlineHandler.request.statusCode == HttpStatusCode.NonAuthoritativeInformation)
                {
                    // there was a problem with JWT token...
                    if (OnlineHandler.request.returnVal.Contains("Expired") && OnlineHandler.request.returnVal.Contains("token"))
                    {
                        refreshJWT = true;
                    }
                    else
                    {
                        refreshJWT = true;
                    }
                }
            }
            catch (WebException ex)
            {
                //normal webexception -> Unable to reach server , no internet, server temporarily down for maintenance
                Debug.Log(OnlineData.DebugHttpColor + "WebException. " + ex.Message + OnlineData.DebugColorEnd);
            }
            catch (Exception ex)
            {
                Debug.Log(OnlineData.DebugHttpColor + "System.Exception. " + ex.Message + OnlineData.DebugColorEnd);
            }
            finally
            {
                ourResponse.Close();
            }
        }

        // Set only after every other field of the record is written; CleanResponse then drops the
        // body bytes.
        OnlineHandler.request.state = OnlineStateEnum.finished;
		UnityEngine.Debug.Log( "request state finished." );
        OnlineHandler.CleanResponse();
    }

    /// <summary>
    /// Shared by both stages. On a timeout, it marks the record timeout, clears currentWebRequest
    /// and aborts the request; the abort completes the pending operation, whose callback fails the
    /// identity check and returns, so the state stays timeout. On normal completion it only
    /// unregisters the wait, and it skips that if Handle has not yet been stored.
    /// </summary>
    public static void TimeoutCallback(object state, bool timedOut)
    {
        TaskInfo ti;

        try
        {
            ti = (OnlineHandler.TaskInfo)state;
        }
        catch (System.Exception ex)
        {
            Debug.Log("Could not set state to TaskInfo");
			if( timedOut ) { OnlineHandler.AbortRequest(); }
            return;
        }

        if (timedOut)
        {
            OnlineHandler.request.state = OnlineHandler.OnlineStateEnum.timeout;
            HttpWebRequest timedOutRequest = OnlineHandler.currentWebRequest;
            OnlineHandler.currentWebRequest = null;
            timedOutRequest.Abort();
        }
        else
        {
            if (ti != null && ti.Handle != null)
            {
                ti.Handle.Unregister(null);
            }
        }
    }

    #endregion

    #region Ping_Functionality

    /// <summary>
    /// Adds 1000 ms to the timeout of every later PingHost call, cumulatively: after two calls a
    /// ping waits 4000 ms. Nothing in this class resets it.
    /// </summary>
    public static void IncreasePing()
    {
        OnlineHandler.increasePingTimer += 1000;
    }

    /// <summary>
    /// Non-null while a ping is in flight; PingHost waits while another ping holds it, and
    /// pingTimedOut tells a late completion to ignore its result.
    /// </summary>
    private static System.Net.NetworkInformation.Ping sendPing;
    private static bool pingTimedOut;
    private static int increasePingTimer = 0;
    private static AutoResetEvent waiter;

    /// <summary>
    /// Must be run as a coroutine. url has to be an IP address literal, because a host name fails
    /// IPAddress.Parse and leaves pingState at none. pingState stays timeout while the ping runs
    /// and ends as finished or none.
    /// </summary>
    public static IEnumerator PingHost(string url)
    {
        UnityEngine.Debug.Log("PingHost");
        OnlineHandler.pingState = OnlineHandler.OnlineStateEnum.timeout;

        IPAddress adress;

        try
        {
            adress = IPAddress.Parse(url);
        }
        catch (System.ArgumentNullException e)
        {
            UnityEngine.Debug.Log("ArgumentNullException caught!");
            UnityEngine.Debug.Log("Source : " + e.Source);
            UnityEngine.Debug.Log("Message : " + e.Message);
            OnlineHandler.pingState = OnlineStateEnum.none;
            yield break;
        }
        catch (System.FormatException e)
        {
            UnityEngine.Debug.Log("FormatException caught!");
            UnityEngine.Debug.Log("Source : " + e.Source);
            UnityEngine.Debug.Log("Message : " + e.Message);
            OnlineHandler.pingState = OnlineStateEnum.none;
            yield break;
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.Log("Exception caught!!!");
            UnityEngine.Debug.Log("Source : " + e.Source);
            UnityEngine.Debug.Log("Message : " + e.Message);
            OnlineHandler.pingState = OnlineStateEnum.none;
            yield break;
        }

        // With no IncreasePing calls this is 2000 ms.
        int timeOut = 2000 + OnlineHandler.increasePingTimer;

        while (OnlineHandler.sendPing != null)
        {
            // Waits out an earlier ping in steps of its timeout plus 0.2 s, e.g. 2.2 s for a 2000
            // ms ping.
            yield return new WaitForSeconds((timeOut / 1000f) + 0.2f);
        }

        yield return null;

        OnlineHandler.sendPing = new System.Net.NetworkInformation.Ping();
        OnlineHandler.pingTimedOut = false;

        OnlineHandler.waiter = new AutoResetEvent(false);

        try
        {
            OnlineHandler.sendPing.PingCompleted += new PingCompletedEventHandler(PingCompletedCallback);
            OnlineHandler.sendPing.SendAsync(adress, timeOut, waiter);
        }
        catch (System.Net.NetworkInformation.PingException e)
        {
            UnityEngine.Debug.Log("PingException " + e.Message);
            OnlineHandler.pingState = OnlineStateEnum.none;
            OnlineHandler.sendPing = null;
            yield break;
        }
        catch (System.Net.Sockets.SocketException e)
        {
            UnityEngine.Debug.Log("SocketException " + e.Message);
            OnlineHandler.pingState = OnlineStateEnum.none;
	        OnlineHandler.sendPing = null;
            yield break;
        }
        catch (System.Reflection.TargetInvocationException e)
        {
            UnityEngine.Debug.Log("TargetInvocationException " + e.Message);
            OnlineHandler.pingState = OnlineStateEnum.none;
	        OnlineHandler.sendPing = null;
            yield break;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("Exception " + e.Message);
            OnlineHandler.pingState = OnlineStateEnum.none;
	        OnlineHandler.sendPing = null;
            yield break;
        }

        UnityEngine.Debug.Log("Async Ping Sent");

        // The frame loop allows the ping's own timeout plus 0.4 s, e.g. 2.4 s, before PingHost
        // gives up itself.
        float timer = (timeOut / 1000f) + 0.4f;

        while (OnlineHandler.pingState == OnlineHandler.OnlineStateEnum.timeout && timer > 0f)
        {
            yield return null;
            timer -= UnityEngine.Time.deltaTime;
        }

        // Still timeout means no completion arrived in time: the ping is disposed and marked as
        // failed, and pingTimedOut makes any later completion return without changing pingState.
        if (OnlineHandler.pingState == OnlineHandler.OnlineStateEnum.timeout)
        {
            OnlineHandler.pingTimedOut = true;
            if (OnlineHandler.sendPing != null) { OnlineHandler.sendPing.Dispose(); }

            OnlineHandler.pingState = OnlineHandler.OnlineStateEnum.none;
            OnlineHandler.sendPing = null;
        }
    }

    static void PingCompletedCallback(object sender, PingCompletedEventArgs e)
    {
        // A completion that arrives after PingHost's deadline belongs to a ping already counted as
        // failed, so it must not overwrite pingState.
        if (OnlineHandler.pingTimedOut)
        {
            UnityEngine.Debug.Log("PingCompleted Callback but already timedOut");
            return;
        }

        try
        {
            if (e == null)
            {
                UnityEngine.Debug.Log("Ping null.");
                OnlineHandler.pingState = OnlineHandler.OnlineStateEnum.none;
                OnlineHandler.sendPing = null;
                return;
            }
            else if (e.Cancelled)
            {
                UnityEngine.Debug.Log("Ping canceled.");
                OnlineHandler.pingState = OnlineHandler.OnlineStateEnum.finished;
                OnlineHandler.sendPing = null;
                return;
            }
            else if (e.Error != null)
            {
                UnityEngine.Debug.Log("Ping failed:" + e.Error.ToString());
                OnlineHandler.pingState = OnlineHandler.OnlineStateEnum.none;
                OnlineHandler.sendPing = null;
                return;
            }
            if (e.Reply != null)
            {
                UnityEngine.Debug.Log("e.Reply: " + e.Reply.ToString());
                // Only IPStatus.Success counts as finished; every other status, such as TimedOut,
                // sets none.
                if (e.Reply.Status == IPStatus.Success)
                {
                    OnlineHandler.pingState = OnlineHandler.OnlineStateEnum.finished;
                }
                else
                {
                    OnlineHandler.pingState = OnlineHandler.OnlineStateEnum.none;
                }
                OnlineHandler.sendPing = null;
            }
            else
            {
                UnityEngine.Debug.LogWarning("Editor Ping Bugfix, Empty Reply");
                OnlineHandler.pingState = OnlineHandler.OnlineStateEnum.finished;
				OnlineHandler.sendPing = null;
                return;
            }
        }
        catch (PingException)
        {
            UnityEngine.Debug.LogWarning("PingException");
            OnlineHandler.pingState = OnlineHandler.OnlineStateEnum.none;
	        OnlineHandler.sendPing = null;
            return;
        }
    }

    #endregion

    #region Response

    /// <summary>
    /// Stores the status code and maps it to success. 200, 201, 202, 204, 205 and 206 succeed and
    /// leave returnVal for the body; 203 and every other code fail and put the status name into
    /// returnVal, e.g. 404 gives "NotFound".
    /// </summary>
    private static void CheckRequestResponse(ref HttpWebResponse r)
    {
        OnlineHandler.request.statusCode = r.StatusCode;

        switch (r.StatusCode)
        {
            // 1xx Codes are not handled and count as failure.
            case HttpStatusCode.Continue: // 100
            case HttpStatusCode.SwitchingProtocols: // 101
                OnlineHandler.request.success = false;
                OnlineHandler.request.returnVal = r.StatusCode.ToString();
                break;

            // 2xx Codes equals error free connection and return data
            case HttpStatusCode.OK: // 200
            case HttpStatusCode.Created: // 201
            case HttpStatusCode.Accepted: // 202
                OnlineHandler.request.success = true;
                break;
            case HttpStatusCode.NonAuthoritativeInformation: // 203
                OnlineHandler.request.returnVal = r.StatusCode.ToString();
                OnlineHandler.request.success = false;
                break;
            case HttpStatusCode.NoContent: // 204
            case HttpStatusCode.ResetContent: // 205
            case HttpStatusCode.PartialContent: // 206
                OnlineHandler.request.success = true;
                break;

            // 3xx Codes are re-directions to other server or internal destination and are ignored.
            case HttpStatusCode.MultipleChoices: // 300
            case HttpStatusCode.MovedPermanently: // 301
            case HttpStatusCode.Found: // 302
            case HttpStatusCode.SeeOther: // 303
            case HttpStatusCode.NotModified: // 304
            case HttpStatusCode.UseProxy: // 305
            case HttpStatusCode.TemporaryRedirect: // 307
                OnlineHandler.request.success = false;
                OnlineHandler.request.returnVal = r.StatusCode.ToString();
                break;

            // 4xx Codes are client connection problems like bad request or authentication
            case HttpStatusCode.BadRequest: // 400
            case HttpStatusCode.Unauthorized: // 401
            case HttpStatusCode.PaymentRequired: // 402
            case HttpStatusCode.Forbidden: // 403
            case HttpStatusCode.NotFound: // 404
            case HttpStatusCode.MethodNotAllowed: // 405
            case HttpStatusCode.NotAcceptable: // 406
            case HttpStatusCode.ProxyAuthenticationRequired: // 407
            case HttpStatusCode.RequestTimeout: // 408
            case HttpStatusCode.Conflict: // 409
            case HttpStatusCode.Gone: // 410
            case HttpStatusCode.LengthRequired: // 411
            case HttpStatusCode.PreconditionFailed: // 412
            case HttpStatusCode.RequestEntityTooLarge: // 413
            case HttpStatusCode.RequestUriTooLong: // 414
            case HttpStatusCode.UnsupportedMediaType: // 415
            case HttpStatusCode.RequestedRangeNotSatisfiable: // 416
            case HttpStatusCode.ExpectationFailed: // 417
                OnlineHandler.request.success = false;
                OnlineHandler.request.returnVal = r.StatusCode.ToString();
                break;

            // 5xx Codes are server errors like internal server errors or connection errors
            case HttpStatusCode.InternalServerError: //500
            case HttpStatusCode.NotImplemented: //501
            case HttpStatusCode.BadGateway: // 502
            case HttpStatusCode.ServiceUnavailable: // 503
            case HttpStatusCode.GatewayTimeout: // 504
            case HttpStatusCode.HttpVersionNotSupported: // 505
                OnlineHandler.request.success = false;
                OnlineHandler.request.returnVal = r.StatusCode.ToString();
                break;

            default:
                OnlineHandler.request.success = false;
                OnlineHandler.request.returnVal = r.StatusCode.ToString();
                break;
        }
    }

    /// <summary>
    /// Records the hash code of the service point of the last answered request.
    /// </summary>
    private static void CheckServicePoint(ServicePoint s)
    {
        int newHashCode = s.GetHashCode();
        OnlineHandler.previousHashCode = newHashCode;
    }

    private static void CleanResponse()
    {
        OnlineHandler.byteArray = null;
    }

    #endregion

    /// <summary>
    /// Ends the record as finished with success false but leaves statusCode and returnVal
    /// unchanged; for a fresh record, statusCode stays Unused, which separates these failures from
    /// answers sent by the server.
    /// </summary>
    private static void AbortRequest()
    {
        OnlineHandler.byteArray = null;
        OnlineHandler.request.success = false;
        OnlineHandler.request.state = OnlineStateEnum.finished;
    }

    #region Helper_Classes

    /// <summary>
    /// The constructor defaults to success true and statusCode Accepted, but each place in this
    /// class that creates a record sets statusCode to Unused right afterward.
    /// </summary>
    public class OnlineRequest
    {
        public OnlineStateEnum state;
        public bool success;
        public int time;
        public string returnVal;
        public System.Net.HttpStatusCode statusCode;

        public OnlineRequest()
        {
            this.state = OnlineStateEnum.none;
            this.success = true;
            this.time = 0;
            this.returnVal = string.Empty;
            this.statusCode = HttpStatusCode.Accepted;
        }
    }

    /// <summary>
    /// Carries the RegisteredWaitHandle to TimeoutCallback so that it can unregister the wait;
    /// OtherInfo names the stage that registered it.
    /// </summary>
    public class TaskInfo
    {
        public RegisteredWaitHandle Handle = null;
        public string OtherInfo = "default";
    }

    #endregion

    /// <summary>
    /// A request moves from none through started to either finished or timeout; for pings, timeout
    /// means the ping is still in flight.
    /// </summary>
    public enum OnlineStateEnum
    {
        none,
        started,
        downloading,
        uploading,
        finished,
        timeout
    }

    #region Certificates
    static RemoteCertificateValidationCallback abr;

    #endregion
}
