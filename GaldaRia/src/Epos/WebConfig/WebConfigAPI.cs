/*
 * Talks to a device's web configuration endpoints over HTTPS: each call builds a URL from the
 * given IP address, wraps the NetworkCredential in a MyCredentials with either the Digest or Basic
 * scheme, and hands both to MyHttpClient. Reading and writing the configuration use the same
 * webconfig.cgi path, with GET and PUT, while Reset calls reset.cgi. A file upload must be
 * bracketed by a MODEIN request before it and a MODEOUT request after it, and UploadPHPAsync does
 * this itself. Several methods replace the process-wide ServicePointManager certificate callback,
 * so its effect lasts beyond the call that set it.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace GaldaRia.Epos.WebConfig
{
    public static class WebConfigAPI
    {
        /// <summary>
        /// Result body of the upload and mode requests; callers treat res_code 0 as success, and
        /// because the field is nullable, a missing code compares unequal to 0 and counts as a
        /// failure.
        /// </summary>
        public class UploadResult
        {
            public int? res_code;
            public string res_msg;
            public string info;
        }

        /// <summary>
        /// Sends the settings as JSON with PUT and returns the device's answer; any status outside
        /// 200–299, such as 401 or 500, throws with the message the device put in the body.
        /// </summary>
        public static async Task<MivolixWebConfig> UpdateAsync(string ipAddress, MivolixWebConfig newSettings, NetworkCredential credentials, CancellationToken token)
        {
            Log.WriteLine(LogLevel.Info, "WebConfigAPI.UpdateAsync(" + ipAddress + ")");
            var cred = new MyCredentials("Digest", credentials);
            var url = new Uri($"https://{ipAddress}/webconfig/api/v1/webconfig.cgi");

            var (status, result) = await MyHttpClient.PutJsonAsync<MivolixWebConfig>(newSettings, url, cred, token).ConfigureAwait(false);

            if (((int)status) < 200 || ((int)status) >= 300)
            {
                // not sure if we need to check the error flag, but this should handle any error
                throw new Exception(result.message);
            }
            Log.WriteLine(LogLevel.Info, "WebConfigAPI.UpdateAsync(" + ipAddress + ") finished");
            return result;
        }

        /// <summary>
        /// Makes up to three GET attempts; every failure inside an attempt is logged and retried,
        /// and after the third the last message is thrown into the outer catch, so callers get null
        /// instead of an exception on any failure, cancellation included.
        /// </summary>
        public static async Task<MivolixWebConfig> RetreiveAsync(string ipAddress, NetworkCredential credentials, CancellationToken token)
        {
            try
            {
                Log.WriteLine(LogLevel.Info, "WebConfigAPI.RetreiveAsync(" + ipAddress + ")");
                // Replaces the process-wide callback so that only certificates with no policy
                // errors are accepted; the assignment affects every later request in the process,
                // not just this one.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = delegate (object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
                {
                    return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                };

                var cred = new MyCredentials("Digest", credentials);
                var url = new Uri($"https://{ipAddress}/webconfig/api/v1/webconfig.cgi");

                string lastMessage = "";
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        var (status, result) = await MyHttpClient.GetAsync<MivolixWebConfig>(url, cred, token).ConfigureAwait(false);
                        // Kept across attempts for the final exception: the device's message when
                        // there is one, otherwise the status name, for example
                        // "ServiceUnavailable".
                        lastMessage = string.IsNullOrWhiteSpace(result?.message) ? status.ToString() : result?.message;
                        if (status == HttpStatusCode.ServiceUnavailable)
                        {
                            Log.WriteLine(LogLevel.Warn, "WebConfigAPI.RetreiveAsync(" + ipAddress + ") Warning: ServiceUnavailable");
                            // Blocks the current thread for 5 seconds, and this attempt still
                            // counts as one of the three.
                            System.Threading.Thread.Sleep(5000);
                            continue;
                        }
                        else if (((int)status) < 200 || ((int)status) >= 300)
                        {
                            // not sure if we need to check the error flag, but this should handle any error
                            Log.WriteLine(LogLevel.Error, "WebConfigAPI.RetreiveAsync(" + ipAddress + ") Error: " + (result?.message ?? ": " + status.ToString()));
                            // A "type mismatch" reply ends the retries at once and returns null
                            // instead of being retried.
                            if (result?.message?.Contains("type mismatch") == true)
                            {
                                return default;
                            }
                            // Caught by the catch just below, so this only logs and moves on to
                            // the next attempt.
                            throw new Exception(result?.message ?? "error: " + status.ToString());
                        }
                        Log.WriteLine(LogLevel.Info, "WebConfigAPI.RetreiveAsync(" + ipAddress + ") finished");
                        return result;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Warn, "WebConfigAPI.RetreiveAsync(" + ipAddress + ") Failed: " + ex.Message);
                    }
                }
                throw new Exception(lastMessage);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "WebConfigAPI.RetreiveAsync(" + ipAddress + ") Failed: " + ex.Message);
                return default;
            }
        }

        /// <summary>
        /// Returns true as soon as any response other than 401 arrives, so a 404 or 500 still
        /// counts as accepted credentials; only exceptions lead to another try. fastCheck swaps the
        /// Digest request to webconfig.cgi for a Basic request to the site root.
        /// </summary>
        public static async Task<bool> TestCredentials(string ipAddress, NetworkCredential credentials, CancellationToken token, bool fastCheck)
        {
            for (int i = 0; i < 20; i++)
            {
                try
                {
                    // Each attempt gets its own 15 second limit linked to the caller's token; a
                    // timeout raises an exception while the caller's token is still live, and that
                    // is retried, so the worst case is about 20 × (15 + 5) = 400 seconds before
                    // returning false.
                    using (var timeCts = new CancellationTokenSource(15000))
                    using (var linkedToken = CancellationTokenSource.CreateLinkedTokenSource(timeCts.Token, token))
                    {
                        Uri url = null;
                        MyCredentials cred = null;
                        if (!fastCheck)
                        {
                            cred = new MyCredentials("Digest", credentials);
                            url = new Uri($"https://{ipAddress}/webconfig/api/v1/webconfig.cgi");
                        }
                        else
                        {
                            cred = new MyCredentials("Basic", credentials);
                            url = new Uri($"https://{ipAddress}");
                        }
                        var (status, result) = await MyHttpClient.GetAsync(url, cred, linkedToken.Token).ConfigureAwait(false);
                        return status != System.Net.HttpStatusCode.Unauthorized;
                    }
                }
                catch (Exception) when (!token.IsCancellationRequested)
                {
                    // The filter lets exceptions leave the method once the caller has cancelled;
                    // otherwise the method waits 5 seconds and tries again.
                    System.Threading.Thread.Sleep(5000);
                }
            }
            return false;
        }

        /// <summary>
        /// Asks the device to reset with a Digest GET; it takes no token and passes
        /// CancellationToken.None, so it cannot be cancelled, and a non-2xx status throws with the
        /// second value returned by the GET as the message.
        /// </summary>
        public static async Task Reset(string ipAddress, NetworkCredential credentials)
        {
            Log.WriteLine(LogLevel.Info, "WebConfigAPI.Reset(" + ipAddress + ")");
            System.Net.ServicePointManager.ServerCertificateValidationCallback = delegate (object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
            {
                return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
            };

            var url = new Uri($"https://{ipAddress}/webconfig/api/v1/reset.cgi");

            MyCredentials cred = new MyCredentials("Digest", credentials);

            var (status, statusStr) = await MyHttpClient.GetAsync(url, cred, CancellationToken.None).ConfigureAwait(false);

            if (((int)status) < 200 || ((int)status) >= 300)
            {
                // not sure if we need to check the error flag, but this should handle any error
                throw new Exception(statusStr);
            }
            Log.WriteLine(LogLevel.Info, "WebConfigAPI.Reset(" + ipAddress + ") finished");
        }

        /// <summary>
        /// Posts the form field cmd=MODEIN and returns the device's reply without checking it;
        /// UploadPHPAsync checks res_code itself.
        /// </summary>
        public static async Task<UploadResult> SetModeIn(string ipAddress, NetworkCredential credentials, CancellationToken token)
        {
            var modeInUrl = new Uri($"https://{ipAddress}/webconfig-i/cgi/a_request_to_core0.php");
            var modeInMap = new System.Collections.Generic.Dictionary<string, string>() {
                { "cmd", "MODEIN" },
            };

            var cred = new MyCredentials("Basic", credentials);

            var (status, res) = await MyHttpClient.PostAsync<UploadResult>(modeInUrl, modeInMap, cred, token).ConfigureAwait(false);
            Log.WriteLine(LogLevel.Info, "MODEIN: " + res.res_code + ": " + res.res_msg);

            return res;
        }

        /// <summary>
        /// Counterpart of SetModeIn that sends MODEOUT; it is private because only the finally
        /// block of UploadPHPAsync calls it.
        /// </summary>
        private static async Task<UploadResult> SetModeOut(string ipAddress, NetworkCredential credentials, CancellationToken token)
        {
            var modeOutUrl = new Uri($"https://{ipAddress}/webconfig-i/cgi/a_request_to_core0.php");
            var modeOutMap = new System.Collections.Generic.Dictionary<string, string>() {
                { "cmd", "MODEOUT" },
            };

            var cred = new MyCredentials("Basic", credentials);

            var (status, res) = await MyHttpClient.PostAsync<UploadResult>(modeOutUrl, modeOutMap, cred, token).ConfigureAwait(false);
            Log.WriteLine(LogLevel.Info, "MODEOUT: " + res.res_code + ": " + res.res_msg);

            return res;
        }

        /// <summary>
        /// The order is MODEIN, then the upload, then MODEOUT in the finally; a MODEIN or upload
        /// reply with a nonzero res_code throws its res_msg. The caller's token reaches only the
        /// MODEIN request, since the upload and MODEOUT both use CancellationToken.None.
        /// </summary>
        public static async Task<UploadResult> UploadPHPAsync(string ipAddress, string fileName, NetworkCredential credentials, CancellationToken token)
        {
            Log.WriteLine(LogLevel.Info, "WebConfigAPI.UploadPHPAsync(" + ipAddress + ", " + fileName + ")");

            System.Net.ServicePointManager.ServerCertificateValidationCallback = delegate (object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
            {
                return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
            };

            Uri uploadUrl = new Uri($"https://{ipAddress}/webconfig-i/cgi/a_upload.php");

            // Stays true until the upload reply is accepted; the finally uses it to decide whether
            // a MODEOUT error may replace the outcome.
            var failed = true;
            try
            {
                var modeInRes = await SetModeIn(ipAddress, credentials, token).ConfigureAwait(false);
                if (modeInRes.res_code != 0)
                {
                    throw new Exception(modeInRes.res_msg);
                }

                // The whole file goes as one chunk, index 0 of a maximum index 0, with its byte
                // length (for example "2048" for a 2 KB file) and a fresh UUID for each upload.
                var data = new NameValueCollection();
                data["UpdateMode"] = "Replace";
                data["UUID"] = Guid.NewGuid().ToString();
                // A missing file makes Length throw here, after MODEIN has already been sent, and
                // MODEOUT still runs in the finally.
                data["file_size"] = (new System.IO.FileInfo(fileName).Length).ToString() ?? "";
                data["file_chunk_idx"] = "0";
                data["file_chunk_idx_max"] = "0";

                var cred = new MyCredentials("Basic", credentials);

                var (status, res) = await MyHttpClient.UploadFileAsync<UploadResult>(
                    uploadUrl,
                    fileName,
                    data,
                    cred,
                    CancellationToken.None
                ).ConfigureAwait(false);

                Log.WriteLine(LogLevel.Info, "UPLOAD: " + res.res_code + ": " + res.res_msg);

                if (res.res_code != 0)
                {
                    throw new Exception(res.res_msg);
                }

                failed = false;
                return res;
            }
            finally
            {
                // Mode out runs even after a cancel; when the upload failed, its error is the one
                // thrown on.
                try
                {
                    // A MODEOUT error after a successful upload propagates and discards the result
                    // that was about to be returned.
                    var modeOutRes = await SetModeOut(ipAddress, credentials, CancellationToken.None).ConfigureAwait(false);
                    Log.WriteLine(LogLevel.Info, modeOutRes.res_msg);
                }
                catch (Exception) when (failed)
                {
                }
            }
        }
    }
}
