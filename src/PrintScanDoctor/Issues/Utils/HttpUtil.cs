/*
 * Talks HTTP to a printer in two ways: by writing hand-built requests to a USB device's first
 * bulk-out pipe and reading the replies from its first bulk-in pipe, and by ordinary network calls
 * through HttpClient, ping and a helper class. The instance path (UsbHttpGetAsync) first resets
 * the shared fields, then sends a GET and waits two seconds. Next it reads the header bytes, which
 * also opens the input stream the body readers use. It then picks a framing mode from the headers
 * and reads a Content-Length or chunked body. The static members probe reachability, fetch XML,
 * send PUTs and classify LEDM support. Most of them block on async work with Task.Run(...).Wait()
 * or Result.
 */
using Ixvevo.Bridge.Client.SDKs.PsdrSDK;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using HPUIODataProvider;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Usb;
using Windows.Storage.Streams;
using Windows.Web.Http.Filters;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// Mixes static helpers with one stateful response parser, so the instance fields below belong
    /// to a single USB GET at a time and are rebuilt at its start.
    /// </summary>
    internal class HttpUtil
    {
        #region HTTP Response Header Strings

        /// <summary>
        /// Keys are upper-case because GetHeaderValue upper-cases each received header name before
        /// an exact Equals compare.
        /// </summary>
        private const string ContentLength = "CONTENT-LENGTH";
        private const string TransferEncoding = "TRANSFER-ENCODING";
        /// <summary>
        /// Under a Turkish current culture, ToUpper maps the lower-case i to a dotted capital İ, so
        /// "Transfer-Encoding" upper-cases to this key rather than the plain one; the Location
        /// constant below has the same form for the same reason.
        /// </summary>
        private const string TurkishTransferEncoding = "TRANSFER-ENCODİNG";
        private const string TransferEncoding2 = "-RANSFER-ENCODING";
        private const string Connection = "CONNECTION";
        private const string ConnectionClose = "CLOSE";
        private const string Location = "LOCATION";
        private const string TurkishLocationHeader = "LOCATİON";
        #endregion

        #region class member variables

        /// <summary>
        /// Set by ReadHttpResponseHeaders and then read by the body and chunk readers, so the
        /// headers must be read before any body read in the same call.
        /// </summary>
        private System.IO.Stream usbPipeInputStream = null;
        /// <summary>
        /// Collects the header text, each chunk-size line and the body text as they are read;
        /// UsbHttpGetAsync replaces it with a new builder on every call.
        /// </summary>
        private StringBuilder rawResponse = null;
        /// <summary>
        /// Every header test overwrites this, so the test that runs last and matches decides how
        /// ReadHttpResponseBody frames the body.
        /// </summary>
        private HttpHeaderFlag httpHeaderFlag;
        /// <summary>
        /// Holds -1 until a Content-Length header is parsed; ReadHttpResponseBody turns any value
        /// of zero or less into an empty body.
        /// </summary>
        private int httpContentLength;
        private string location = null;

        #endregion

        #region Discovery Related

        /// <summary>
        /// Returns the reply body decoded as UTF-8, or an empty string when the device is not
        /// found, the headers carry neither Content-Length nor chunked framing, a chunked body
        /// yields no data, or any step throws. The device is disposed in every case once it was
        /// found.
        /// </summary>
        internal async Task<string> UsbHttpGetAsync(string pid, Uri uri)
        {
            LoggerUtil.LogEntry();
            UsbDevice device = null;
            string xmlContent = string.Empty;
            try
            {
                if ((device = UsbDeviceProvider.GetUsbDeviceFromId(pid)) != null)
                {
                    // Clears state left by an earlier call, because the parsing helpers only
                    // append to or overwrite these fields and never reset them.
                    rawResponse = new StringBuilder();
                    httpContentLength = -1;
                    location = null;
                    httpHeaderFlag = HttpHeaderFlag.Unknown;

                    await UsbBulkWriteAsync(device, uri.AbsolutePath);
                    // Gives the device two seconds to prepare the reply before the byte-by-byte
                    // header read starts.
                    await Task.Delay(2000);
                    string[] headers = null;

                    // Blocks on synchronous ReadByte calls until the blank line ending the headers
                    // arrives, and leaves usbPipeInputStream open at the first body byte.
                    headers = ReadHttpResponseHeaders(device);

                    if (headers != null)
                    {
                        AnalyzeHttpResponseHeaders(headers);
                        // Returns null unless AnalyzeHttpResponseHeaders ended on the Chunked or
                        // ContentLength flag, so a Location or Connection: close reply yields the
                        // empty default.
                        byte[] body = ReadHttpResponseBody();
                        if (body != null)
                        {
                            xmlContent = Encoding.UTF8.GetString(body);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            finally
            {
                if (device != null)
                {
                    device.Dispose();
                }
            }
            LoggerUtil.LogExit();

            return xmlContent;
        }

        /// <summary>
        /// Sends a raw HTTP/1.1 PUT with an XML body over the device's bulk-out pipe and reads no
        /// reply. The caller keeps ownership of the device, and any failure is only logged.
        /// </summary>
        internal static async Task UsbHttpPutAsync(UsbDevice device, string url, string payload, string userName, string pwd)
        {
            LoggerUtil.LogEntry();
            try
            {
                string request = "PUT ";
                request = request + url;
                request = request + " HTTP/1.1\r\n";
                request = request + "Content-Type: text/xml\r\n";
                // The length is counted in ASCII bytes, the same encoding UsbBulkOutAsync uses for
                // the whole request, so header and body stay consistent even when non-ASCII
                // characters become single replacement bytes.
                int size = Encoding.ASCII.GetBytes(payload).Length;
                request = request + "Content-Length: " + size + "\r\n";
                if (!string.IsNullOrWhiteSpace(userName) && !string.IsNullOrWhiteSpace(pwd))
                {
                    string base64Authorization = Convert.ToBase64String(Encoding.ASCII.GetBytes(userName + ":" + pwd));
                    request = request + "Authorization:Basic " + base64Authorization + "\r\n";
                }
                else
                {
                    // With a blank user name or password the header is still sent, with the scheme
                    // name and no token.
                    request = request + "Authorization:Basic" + "\r\n";
                }

                // The empty line after Host ends the headers, and the payload follows directly
                // with no trailing line break.
                request = request + "HOST: localhost" + "\r\n\r\n";
                request = request + payload;
                await UsbBulkOutAsync(device, request);
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Builds a bare GET with only a Host header; for url "/DevMgmt/DiscoveryTree.xml" the
        /// bytes sent are "GET /DevMgmt/DiscoveryTree.xml HTTP/1.1\r\nHOST: localhost\r\n\r\n".
        /// Failures are logged and not rethrown.
        /// </summary>
        internal static async Task UsbBulkWriteAsync(UsbDevice device, string url)
        {
            LoggerUtil.LogEntry();
            try
            {
                string request = "GET ";
                request = request + url;
                request = request + " HTTP/1.1\r\n";
                request = request + "HOST: localhost" + "\r\n\r\n";
                await UsbBulkOutAsync(device, request);
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Drains the first bulk-in pipe into one string, status line and headers included, and
        /// returns whatever had arrived before any exception.
        /// </summary>
        internal static async Task<string> UsbBulkReadAsync(UsbDevice device)
        {
            LoggerUtil.LogEntry();
            StringBuilder sb = new StringBuilder();
            uint bytes = 0;
            try
            {
                IInputStream stream = device.DefaultInterface.BulkInPipes[0].InputStream;
                var reader = new DataReader(stream);
                do
                {
                    // Loads up to 4096 bytes per pass and stops only when a load returns zero, so
                    // the call lasts until the device has nothing more to send.
                    bytes = await reader.LoadAsync(4096).AsTask();

                    if (bytes != 0)
                    {
                        var read = reader.ReadString(bytes);
                        sb.Append(read);
                    }
                } while (bytes > 0);
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit();

            return sb.ToString();
        }

        /// <summary>
        /// Calls the single-host Ping up to maxRetries times and stops at the first success; since
        /// each of those makes up to three sends, maxRetries 2 means at most six echo requests. A
        /// maxRetries of zero or less returns false without sending anything.
        /// </summary>
        public static bool Ping(string ipOrHostName, int maxRetries)
        {
            LoggerUtil.LogEntry($" ipOrHostName={ipOrHostName}, maxRetries={maxRetries}");
            bool isPinging = false;

            for (int i = 0; i < maxRetries; i++)
            {
                isPinging = Ping(ipOrHostName);
                if (isPinging)
                {
                    break;
                }

                // Pauses half a second after every failed round, the last one included, before the
                // loop ends.
                Task.Run(async () =>
                {
                    await Task.Delay(500);
                }).Wait();
            }

            LoggerUtil.LogExit($"isPinging={isPinging}");

            return isPinging;
        }

        /// <summary>
        /// Returns false for a null or empty host. Otherwise it sends up to three echo requests and
        /// reports true at the first Success status; an exception from Send, such as an
        /// unresolvable name, also ends in false.
        /// </summary>
        public static bool Ping(string ipOrHostName)
        {
            LoggerUtil.LogEntry("ipOrHostName=" + ipOrHostName);
            bool isPinging = false;

            if (String.IsNullOrEmpty(ipOrHostName))
                return isPinging;

            try
            {
                int retryCount = 3;
                // Post-decrement runs the body for retryCount 3, 2 and 1, which gives three
                // attempts.
                while (retryCount-- > 0)
                {
                    LoggerUtil.LogInfo("Before ping call..");
                    Ping pingSender = new Ping();
                    PingReply reply = pingSender.Send(ipOrHostName);
                    LoggerUtil.LogInfo("After Ping call : " + reply.Status);

                    if (reply.Status == IPStatus.Success)
                    {
                        isPinging = true;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit($"isPinging={isPinging}");

            return isPinging;
        }

        /// <summary>
        /// Fetches the device's discovery XML over https and reports whether its text contains
        /// resourceXml as a plain substring.
        /// </summary>
        internal static bool IsLedmUriSupported(string ipOrHostName, string resourceXml)
        {
            LoggerUtil.LogEntry("ipOrHostName=" + ipOrHostName + ", resourceXml=" + resourceXml);
            bool isSupported = false;

            if (String.IsNullOrEmpty(ipOrHostName))
                return isSupported;

            try
            {
                string uri = HttpUtil.CreateDiscoveryTreeUrl(ipOrHostName);
                string responseData = ReadXmlData(uri);

                // ReadXmlData returns "ERROR:..." text on failure, which is not empty, so only the
                // Contains test decides the result.
                if (!string.IsNullOrEmpty(responseData) && responseData.Contains(resourceXml))
                {
                    isSupported = true;
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogInfo("Detailed Message=" + e.InnerException?.Message + ",Brief Message=" + e.InnerException?.InnerException?.Message + "\n");
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit($"isUriSupported={isSupported}");

            return isSupported;
        }

        /// <summary>
        /// Blocks the caller on ReadXmlDataAsync by running it on the thread pool; an empty uri
        /// returns "" at once.
        /// </summary>
        public static string ReadXmlData(string uri)
        {
            LoggerUtil.LogEntry("uri=" + uri);
            string xmlContent = "";
            if (String.IsNullOrEmpty(uri))
                return xmlContent;

            Task<string> readTask = Task.Run(async () =>
            {
                return await HttpUtil.ReadXmlDataAsync(uri);
            });
            // Wait rethrows a faulted task as AggregateException, but ReadXmlDataAsync turns its
            // own HTTP failures into error strings rather than throwing.
            readTask.Wait();
            xmlContent = readTask.Result;
            LoggerUtil.LogExit($"result={xmlContent?.Length}");
            return xmlContent;
        }

        public static bool TryHttps(Uri requestUri)
        {
            LoggerUtil.LogEntry($"uri={requestUri}");
            bool httpsSupported = false;
            Task<bool> readTask = Task.Run(async () =>
            {
                return await TryHttpsAsync(requestUri);
            });
            readTask.Wait();
            httpsSupported = readTask.Result;
            LoggerUtil.LogExit($"result={httpsSupported}");
            return httpsSupported;
        }

        /// <summary>
        /// Sends one GET with a default HttpClient and returns true only when the request or
        /// EnsureSuccessStatusCode throws; a 2xx reply leaves it false.
        /// </summary>
        public static async Task<bool> TryHttpsAsync(Uri requestUri)
        {
            bool status = false;
            HttpClient httpClient = new HttpClient();
            HttpResponseMessage response = new HttpResponseMessage();

            try
            {
                response = await httpClient.GetAsync(requestUri);
                response.EnsureSuccessStatusCode();

            }
            catch (Exception e)
            {
                LoggerUtil.LogInfo("Detailed Message=" + e.InnerException?.Message + ",Brief Message=" + e.InnerException?.InnerException?.Message + "\n");
                LoggerUtil.LogException(e);
                // Reached for transport errors such as certificate or connection failures and for
                // non-success status codes alike.
                status = true;
            }
            return status;
        }

        /// <summary>
        /// Returns the response body, "ERROR: Null Uri" for an empty uri, or "ERROR:[hex
        /// HResult][inner message]" when the GET or status check fails.
        /// </summary>
        public static async Task<string> ReadXmlDataAsync(string uri)
        {
            LoggerUtil.LogEntry("uri=" + uri);
            string xmlContent = null;
            if (String.IsNullOrEmpty(uri))
                return "ERROR: Null Uri";

            Uri requestUri = new Uri(uri);
            HttpBaseProtocolFilter filter = new HttpBaseProtocolFilter();
            HttpClientHandler handler = new HttpClientHandler();
            
            // When the probe GET fails, the handler for the second request is set to accept any
            // server certificate; after a successful probe it keeps default validation.
            if (TryHttps(requestUri))
            {
                handler.ServerCertificateCustomValidationCallback =
                    (sender, certificate, chain, sslPolicyErrors) => true;
            }

            HttpClient httpClient = new HttpClient(handler);
            HttpRequestHeaders headers = httpClient.DefaultRequestHeaders;

            HttpResponseMessage response = new HttpResponseMessage();

            try
            {
                response = await httpClient.GetAsync(requestUri);
                response.EnsureSuccessStatusCode();
                xmlContent = await response.Content.ReadAsStringAsync();
            }
            catch (Exception e)
            {
                // HResult is formatted as hex; for example -2146233088 prints as "80131500". The
                // inner message is empty when there is no inner exception.
                xmlContent = "ERROR:[" + e.HResult.ToString("X") + "][" + e.InnerException?.Message + "]";
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit($"XMLDataLength = [{xmlContent?.Length}]");
            return xmlContent;
        }

        private static string CreateDiscoveryTreeUrl(string ipOrHostname, bool secured = true)
        {
            LoggerUtil.LogEntry("ipOrHostname=" + ipOrHostname);
            string protocol = string.Empty;

                if(secured)
                {
                    protocol = "https://";
                }
                else
                {
                    protocol = "http://";
                }
            
            string uri = protocol + ipOrHostname + "/DevMgmt/DiscoveryTree.xml";
            LoggerUtil.LogExit("uri=" + uri);
            return uri;
        }

        /// <summary>
        /// Both outputs start as "" and stay so if the lookup throws or returns null, since calling
        /// Value on a null object throws into the catch. A key missing from the object sets that
        /// output to null.
        /// </summary>
        public static void GetSerialNumberAndProductNumber(string ipAddress, out string serialNumber, out string productNumber)
        {
            LoggerUtil.LogEntry("ipAddress =" + ipAddress);
            serialNumber = "";
            productNumber = "";
            try
            {
                JObject productConfigInfo = GetSerialNumberAndProductNumberfromLedm(ipAddress);
                // Value<string> reads the named property; the two keys must match the names
                // PsdrHelper puts in the object.
                serialNumber = productConfigInfo.Value<string>("SerialNumber");
                productNumber = productConfigInfo.Value<string>("ProductNumber");
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }

            LoggerUtil.LogExit("serialNumber=" + serialNumber + ", productNumber=" + productNumber);
        }

        /// <summary>
        /// Returns the constructor's status when setting up the IO helper fails, and otherwise the
        /// status of the product-information call. productInformation stays null on a setup
        /// failure.
        /// </summary>
        public static UIOResponse GetProductInformation(string deviceInput, out Dictionary<string, string> productInformation)
        {
            UIOResponse uioResult = new UIOResponse();

            // The constructor reports success or failure through the out parameter, and that
            // status gates the query below.
            IOServiceHelper ioHelper = new IOServiceHelper(deviceInput, out uioResult);
            productInformation = null;
            if (ioHelper != null && uioResult.Status == UIOResponse.ResponseStatus.SUCCESS)
            {
                uioResult = ioHelper.GetProductInformation(out productInformation);
                if (uioResult.Status == UIOResponse.ResponseStatus.SUCCESS && productInformation != null)
                {
                    LoggerUtil.LogInfo("Device SerialNumebr = " + productInformation["SerialNumber"]);
                    LoggerUtil.LogInfo("Device ProductNumebr = " + productInformation["ProductNumber"]);
                    LoggerUtil.LogInfo("Result=" + uioResult.Status.ToString() + ", Message=" + uioResult.Message);
                }
                else
                {
                    LoggerUtil.LogInfo("GetProductInformation API failed: " + uioResult.Status.ToString());
                }
            }
            else
            {
                LoggerUtil.LogInfo("Printer communication error: " + uioResult.Status.ToString());
            }

            return uioResult;
        }

        /// <summary>
        /// Turns any exception from the LEDM check into UnKnown.
        /// </summary>
        public static DeviceLedmSupport CheckDeviceSupportsLedm(string ipAddress)
        {
            LoggerUtil.LogEntry("ipAddress =" + ipAddress);
            DeviceLedmSupport ledmSupport = DeviceLedmSupport.UnKnown;
            try
            {
                ledmSupport = HttpUtil.IsLEDMSupport(ipAddress);
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit($"LEDMSupport={ledmSupport}");
            return ledmSupport;
        }

        /// <summary>
        /// Synchronous USB variant: blocks on IsLEDMSupportedOverUsbDevice and leaves UnKnown if
        /// that task faults.
        /// </summary>
        public static DeviceLedmSupport CheckDeviceSupportsLedm(uint pid)
        {
            LoggerUtil.LogEntry($"VID_1008PID_{pid}");
            DeviceLedmSupport ledmSupport = DeviceLedmSupport.UnKnown;
            try
            {
                Task.Run(async () =>
                {
                    ledmSupport = await IsLEDMSupportedOverUsbDevice(pid);
                }).Wait();
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit($"LEDMSupport={ledmSupport}");
            return ledmSupport;
        }

        /// <summary>
        /// Classifies LEDM support by sending two USB GETs. It returns LEDM when both
        /// DiscoveryTree.xml and ProductConfigDyn.xml answer 200, and NONLEDM when either answers
        /// with another code. It stays UnKnown when the device is missing, the first reply is
        /// empty, or parsing throws.
        /// </summary>
        public static async Task<DeviceLedmSupport> IsLEDMSupportedOverUsbDevice(uint pid)
        {
            LoggerUtil.LogEntry($"VID_1008PID_{pid}");
            DeviceLedmSupport ledmSupport = DeviceLedmSupport.UnKnown;
            UsbDevice device = null;
            try
            {
                if ((device = UsbDeviceProvider.GetUsbDeviceFromId(pid.ToString())) != null)
                {
                    LoggerUtil.LogInfo("GET DiscoveryTree.xml.");
                    await UsbBulkWriteAsync(device, "/DevMgmt/DiscoveryTree.xml");
                    // Same two-second pause as UsbHttpGetAsync, giving the device time to answer
                    // before the pipe is drained.
                    await Task.Delay(2000);
                    string response = await UsbBulkReadAsync(device);
                    if (!string.IsNullOrEmpty(response))
                    {
                        // Takes the second space-separated token of the status line; "HTTP/1.1 200
                        // OK" yields "200". A reply without a space or with a non-numeric code
                        // throws, and the catch leaves UnKnown.
                        int httpStatusCode = int.Parse(response.Split(' ')[1]);
                        LoggerUtil.LogInfo("HTTP Response Status-Code: " + httpStatusCode);
                        if (httpStatusCode == 200)
                        {
                            LoggerUtil.LogInfo("GET ProductConfigDyn.xml.");
                            await UsbBulkWriteAsync(device, "/DevMgmt/ProductConfigDyn.xml");
                            await Task.Delay(2000);
                            response = await UsbBulkReadAsync(device);
                            // This reply is not checked for emptiness; an empty string has no
                            // index 1, and that exception also leaves UnKnown.
                            httpStatusCode = int.Parse(response.Split(' ')[1]);
                            LoggerUtil.LogInfo("HTTP Response Status-Code: " + httpStatusCode);
                            if (httpStatusCode == 200)
                            {
                                ledmSupport = DeviceLedmSupport.LEDM;
                            }
                            else
                            {
                                ledmSupport = DeviceLedmSupport.NONLEDM;
                            }
                        }
                        else
                        {
                            ledmSupport = DeviceLedmSupport.NONLEDM;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            finally
            {
                if (device != null)
                {
                    device.Dispose();
                }
            }
            LoggerUtil.LogExit($"LEDMSupport={ledmSupport}");
            return ledmSupport;
        }

        /// <summary>
        /// Blocks on the helper and returns its object unchanged, null included. Exceptions reach
        /// the caller wrapped in AggregateException, so the catch in
        /// GetSerialNumberAndProductNumber takes them.
        /// </summary>
        public static JObject GetSerialNumberAndProductNumberfromLedm(string ipAddress)
        {
            LoggerUtil.LogEntry("ipAddress=" + ipAddress);
            JObject productConfigInfo = null;
            Task<JObject> readTask = Task.Run(async () =>
            {
                return await PsdrHelper.GetSerialNumberAndProductNumberfromPrinterAsync(ipAddress);
            });

            readTask.Wait();
            productConfigInfo = readTask.Result;
            LoggerUtil.LogExit($"productConfigInfo={productConfigInfo}");
            return productConfigInfo;
        }

        /// <summary>
        /// ipv4Address stays null when the helper fails or throws.
        /// </summary>
        public static void GetIPAddressfromLedm(string ipAddress, out string ipv4Address)
        {
            LoggerUtil.LogEntry("ipAddress=" + ipAddress);
            ipv4Address = null;
            try
            {
                Task<string> readTask = Task.Run(async () =>
                {
                    return await PsdrHelper.GetIpAddressfromPrinterAsync(ipAddress);
                });
                readTask.Wait();
                ipv4Address = readTask.Result;
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit("ipv4Address=" + ipv4Address);
        }

        /// <summary>
        /// Waits at most five seconds for the helper's answer and returns UnKnown on timeout;
        /// otherwise the helper's uint is cast straight to the enum.
        /// </summary>
        public static DeviceLedmSupport IsLEDMSupport(string ipAddress)
        {
            LoggerUtil.LogEntry("ipAddress=" + ipAddress);

            var cts = new CancellationTokenSource();
            CancellationToken token = cts.Token;
            Task<uint> readTask = Task.Run(async () =>
            {
                return await PsdrHelper.IsPrinterSupportsLEDMAsync(ipAddress);
            }, token);

            // The token is cancelled only after the wait has timed out.
            if (!readTask.Wait(5000))
            {
                cts.Cancel();
                LoggerUtil.LogInfo($"Unable to check LEDM support for IPAddress=" + ipAddress + ",cancelling the tsak");
                LoggerUtil.LogExit();
                return DeviceLedmSupport.UnKnown;
            }
            uint result = readTask.Result;
            LoggerUtil.LogExit();
            // The cast does no range check, so the helper's numbers must line up with
            // DeviceLedmSupport's underlying values.
            return (DeviceLedmSupport)result;
        }

        #endregion


        #region Web Services Related

        /// <summary>
        /// Performs a blocking PUT and returns the HTTP status code. It returns 0 when no client or
        /// content could be built and 3 when anything throws, the AggregateException from Wait
        /// included. Non-success codes such as 401 are returned as they are.
        /// </summary>
        internal static int HttpPut(Uri uri, string userName, string pwd, string mediaType = "", string payload = "")
        {
            LoggerUtil.LogEntry("uri=" + uri.AbsoluteUri + ", mediaType=" + mediaType + ", payload=" + payload);
            HttpClient httpClient = null;
            int httpStatusCode = 0;

            try
            {
                Task.Run(async () =>
                {
                    httpClient = GetHttpClient(mediaType);
                    if (httpClient != null)
                    {
                        var authToken = string.Empty;
                        // Basic auth is added only when both values are non-blank; for example
                        // user "a" and password "b" encode "a:b" to "YTpi".
                        if (!string.IsNullOrWhiteSpace(userName) && !string.IsNullOrWhiteSpace(pwd))
                        {
                            authToken = Convert.ToBase64String(ASCIIEncoding.ASCII.GetBytes(userName + ":" + pwd));
                        }
                        if (!string.IsNullOrWhiteSpace(authToken))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authToken);
                        }

                        HttpContent content = GetHttpContent(payload, mediaType);
                        if (content != null)
                        {
                            HttpResponseMessage response = await httpClient.PutAsync(uri, content);
                            // The code is recorded before the success check, so the caller sees
                            // failure codes as well as 2xx.
                            httpStatusCode = (int)response.StatusCode;
                            if (response.IsSuccessStatusCode)
                            {
                                LoggerUtil.LogInfo($"HTTP PUT success, httpStatusCode={httpStatusCode}");
                            }
                        }
                    }

                }).Wait();
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
                // This fixed value replaces whatever code had been recorded, so callers cannot
                // tell a thrown failure from a real status below 100.
                httpStatusCode = 3;
            }
            finally
            {
                // The client is disposed on every path; the handler passed to its constructor is
                // disposed along with it by default.
                httpClient?.Dispose();
                httpClient = null;
            }
            LoggerUtil.LogExit($"httpStatusCode={httpStatusCode}");

            return httpStatusCode;
        }

        /// <summary>
        /// Builds a client whose Accept list is emptied and then holds only mediaType. Only when
        /// mediaType is non-blank does the handler also accept any server certificate; with a blank
        /// mediaType, certificate validation stays at the default.
        /// </summary>
        private static HttpClient GetHttpClient(string mediaType)
        {
            LoggerUtil.LogEntry();
            HttpClient httpClient = null;

            try
            {
                HttpClientHandler handler = new HttpClientHandler();
                httpClient = new HttpClient(handler);
                httpClient.DefaultRequestHeaders.Accept.Clear();

                if (!string.IsNullOrWhiteSpace(mediaType))
                {
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType));
                    handler.ServerCertificateCustomValidationCallback =
                        (sender, certificate, chain, sslPolicyErrors) => true;
                }
                LoggerUtil.LogInfo("Created HttpClient.");
            }
            catch (Exception e)
            {
                httpClient = null;
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit();

            return httpClient;
        }

        /// <summary>
        /// Wraps the text as UTF-8 StringContent and passes a null media type instead of a blank
        /// one, so a blank value never reaches StringContent as a media type. A null string throws
        /// and comes back as null, which HttpPut reports as 0.
        /// </summary>
        private static HttpContent GetHttpContent(string content, string mediaType)
        {
            LoggerUtil.LogEntry();
            HttpContent httpContent = null;

            try
            {
                httpContent = new StringContent(content, UTF8Encoding.UTF8, string.IsNullOrWhiteSpace(mediaType) ? null : mediaType);
                LoggerUtil.LogInfo("Added content and mediatype in HTTP content header.");
            }
            catch (Exception e)
            {
                httpContent = null;
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit();

            return httpContent;
        }

        /// <summary>
        /// Encodes the whole request as ASCII, writes it to the first bulk-out pipe and flushes
        /// with StoreAsync; failures are logged and swallowed, so callers cannot tell whether the
        /// bytes went out.
        /// </summary>
        private static async Task UsbBulkOutAsync(UsbDevice device, string request)
        {
            LoggerUtil.LogEntry();
            try
            {
                byte[] buffer = ASCIIEncoding.ASCII.GetBytes(request);
                DataWriter writer = new DataWriter(device.DefaultInterface.BulkOutPipes[0].OutputStream);
                writer.WriteBytes(buffer);
                await writer.StoreAsync().AsTask();
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit();
        }

        #endregion

        #region Http Response Parsing

        /// <summary>
        /// Reads one byte at a time, so no body byte is consumed past the header terminator, and
        /// returns the header lines with carriage returns removed. Throws when the 40000-char
        /// buffer nearly fills or a read fails.
        /// </summary>
        private string[] ReadHttpResponseHeaders(UsbDevice device)
        {
            int size = 40000;
            char[] buffer = new char[size];
            int pos = 0;
            bool endOfHeader = false;

            char carriageReturn = (char)0x0D;
            char lineFeed = (char)0x0A;

            int readSize = 0;
            int cnt = 0;

            var pipe = device.DefaultInterface.BulkInPipes[0];

            // Stored in the field because the body readers must continue from exactly the byte
            // where this method stops.
            usbPipeInputStream = pipe.InputStream.AsStreamForRead();
            if (usbPipeInputStream == null)
            {
                throw new Exception("ReadHttpResponseHeaders(): USB pipe input stream is null.");
            }

            while (!endOfHeader)
            {
                cnt++;
                try
                {
                    readSize = usbPipeInputStream.ReadByte();
                }
                catch (Exception e)
                {
                    LoggerUtil.LogError("Exception occured, header reading : error : " + e.Message);
                    throw e;
                }
                // Checked before the store, so at most size - 1 characters are kept and the last
                // slot is never written.
                if (pos == size - 1)
                {
                    LoggerUtil.LogInfo("Iterated :" + cnt + " Times");
                    LoggerUtil.LogInfo("String Read : " + new string(buffer));
                    throw new Exception("ReadHttpResponseHeaders(): reached limit of header character buffer");
                }
                buffer[pos] = (char)readSize;

                pos++;

                // The standard end is CR LF CR LF; a CR LF followed by a bare LF is also accepted
                // as the end of the headers.
                if (pos >= 4)
                {
                    endOfHeader = (buffer[pos - 4].Equals(carriageReturn) &&
                                     buffer[pos - 3].Equals(lineFeed) &&
                                     buffer[pos - 2].Equals(carriageReturn) &&
                                     buffer[pos - 1].Equals(lineFeed));

                    if (!endOfHeader)
                    {
                        endOfHeader = (buffer[pos - 3].Equals(carriageReturn) &&
                                         buffer[pos - 2].Equals(lineFeed) &&
                                         buffer[pos - 1].Equals(lineFeed));
                    }
                }
            }

            string responseHeader = new string(buffer, 0, pos);
            rawResponse.Append(responseHeader);

            // Removing every CR leaves LF-separated lines; "HTTP/1.1 200 OK\r\nContent-Length:
            // 5\r\n\r\n" becomes "HTTP/1.1 200 OK\nContent-Length: 5\n\n".
            responseHeader = responseHeader.Replace("\r", string.Empty);
            LoggerUtil.LogInfo("Iterated :" + cnt + " Times");
            LoggerUtil.LogInfo("header string : " + responseHeader);
            // Environment.NewLine is CR LF on Windows, so this splits on each of those two
            // characters; the example above yields the status line, "Content-Length: 5" and two
            // empty strings.
            return responseHeader.Split(Environment.NewLine.ToCharArray());
        }

        /// <summary>
        /// The order of the tests matters because each one overwrites httpHeaderFlag on a match.
        /// Transfer-Encoding runs last, so chunked framing wins over a Content-Length in the same
        /// reply, and Content-Length wins over Location or Connection: close.
        /// </summary>
        private void AnalyzeHttpResponseHeaders(string[] headers)
        {
            LoggerUtil.LogEntry();
            // Examine the HTTP header to see if the content length is specified or
            // if the transfer encoding is to chunked.

            TestResponseHeaderForLocation(headers);
            TestResponseHeaderForConnectionClose(headers);
            TestResponseHeaderForContentLength(headers);
            TestResponseHeaderForTransferEncoding(headers);
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Parses the header as an invariant-culture Int32; a non-numeric value throws out of the
        /// whole GET, which then returns "".
        /// </summary>
        private bool TestResponseHeaderForContentLength(string[] headers)
        {
            string content_length_header = GetHeaderValue(headers, ContentLength);

            if (content_length_header != null)
            {
                httpContentLength = Int32.Parse(content_length_header, CultureInfo.InvariantCulture);
                httpHeaderFlag = HttpHeaderFlag.ContentLength;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Chooses the lookup key by culture. Under a culture name starting with "tr", it tries the
        /// dotted-İ key first and falls back to the plain key when that value is missing or empty.
        /// A second key is tried afterwards, and only the value "chunked", in any case, sets the
        /// flag.
        /// </summary>
        private bool TestResponseHeaderForTransferEncoding(string[] headers)
        {
            string headerKeyToSearch = TransferEncoding;
            // CultureInfo names such as "tr-TR" match here.
            if (CultureInfo.CurrentCulture.Name.ToLower().StartsWith("tr", StringComparison.OrdinalIgnoreCase))
            {
                LoggerUtil.LogInfo("using Turkish transfer-encoding");
                headerKeyToSearch = TurkishTransferEncoding;
                string headerValue = GetHeaderValue(headers, headerKeyToSearch);
                // Ensure Turkish transfer-encoding value is having some value.
                if (string.IsNullOrEmpty(headerValue))
                {
                    // Looks like in some cases we are getting row transfer encoding even Turkish culture.
                    // This makes the impossible to read content from printer. To make PSDR work
                    // below change added to fall back to row transfer encoding.
                    LoggerUtil.LogInfo(" Turkish transfer-encoding value is empty. Using row transfer encoding");
                    headerKeyToSearch = TransferEncoding;
                }
            }
            // A missing header and a value other than chunked both fall through to the second key.
            string transfer_encoding_header = GetHeaderValue(headers, headerKeyToSearch);

            if (transfer_encoding_header != null)
            {
                if (transfer_encoding_header.ToUpper().Equals("CHUNKED"))
                {
                    httpHeaderFlag = HttpHeaderFlag.Chunked;
                    return true;
                }
            }

            // This key is matched as written and follows the same CHUNKED rule.
            transfer_encoding_header = GetHeaderValue(headers, TransferEncoding2);

            if (transfer_encoding_header != null)
            {
                if (transfer_encoding_header.ToUpper().Equals("CHUNKED"))
                {
                    httpHeaderFlag = HttpHeaderFlag.Chunked;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Stores the first Location value found in the location field; the key is chosen by
        /// culture for the same dotted-İ reason as the Transfer-Encoding lookup.
        /// </summary>
        private bool TestResponseHeaderForLocation(string[] headers)
        {
            string headerKeyToSearch = Location;
            // No fallback to the plain key exists here, unlike the Transfer-Encoding test.
            if (CultureInfo.CurrentCulture.Name.ToLower().StartsWith("tr", StringComparison.OrdinalIgnoreCase))
            {
                headerKeyToSearch = TurkishLocationHeader;
            }
            string locationHeaderValue = GetHeaderValue(headers, headerKeyToSearch);
            if (locationHeaderValue != null)
            {
                location = locationHeaderValue;
                httpHeaderFlag = HttpHeaderFlag.Location;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets CloseConnection only for the value close, in any case; other Connection values
        /// leave the flag unchanged.
        /// </summary>
        private bool TestResponseHeaderForConnectionClose(string[] headers)
        {
            string connection_header = GetHeaderValue(headers, Connection);

            if (connection_header != null)
            {
                if (connection_header.ToUpper().Equals(ConnectionClose))
                {
                    httpHeaderFlag = HttpHeaderFlag.CloseConnection;
                    return true;
                }
            }

            return false;
        }

        private string GetHeaderValue(string[] headers, string headerKeyToGet)
        {
            // skips the first line to avoid checking it (i.e. HTTP/1.1 200 OK)
            for (int i = 1; i < headers.Length; i++)
            {
                // Only the first colon splits, so later colons stay inside the value.
                int index = headers[i].IndexOf(':');

                string key = String.Empty;
                string value = String.Empty;

                if (index != -1)
                {
                    key = headers[i].Substring(0, index).ToUpper();
                    value = headers[i].Substring(index + 1).Trim();
                }
                else
                {
                    // A line with no colon is compared whole and without upper-casing, and a match
                    // returns the empty value.
                    key = headers[i];
                }

                if (!string.IsNullOrEmpty(key))
                {
                    // The compare is ordinal; the culture only enters through the ToUpper call
                    // above.
                    if (key.Equals(headerKeyToGet))
                    {
                        return value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the body according to the flag left by AnalyzeHttpResponseHeaders and returns null
        /// for any mode other than Chunked or ContentLength.
        /// </summary>
        private byte[] ReadHttpResponseBody()
        {
            if (HttpHeaderFlag.Chunked == httpHeaderFlag)
            {
                LoggerUtil.LogInfo("TRANSFER-ENCODING: CHUNKED");
                return ReadChunkedResponseBody();
            }
            else if (HttpHeaderFlag.ContentLength == httpHeaderFlag)
            {
                byte[] buffer = null;

                try
                {
                    if (httpContentLength > 0)
                    {
                        buffer = new byte[httpContentLength];
                        int count = 0;

                        // Read may return fewer bytes than asked, so the loop below keeps filling
                        // the rest of the buffer.
                        if ((count = usbPipeInputStream.Read(buffer, 0, httpContentLength)) != -1)
                        {
                            while (count < httpContentLength)
                            {
                                // Each pass reads at least one byte into the unfilled tail;
                                // ReadAtLeast throws EndOfStreamException if the pipe ends before
                                // httpContentLength bytes have arrived.
                                count += usbPipeInputStream.ReadAtLeast(buffer.AsSpan(count, httpContentLength - count), 1);
                            }
                        }
                    }
                    else
                    {
                        // A zero length, or the -1 default, gives an empty array instead of null,
                        // so the caller decodes "".
                        buffer = new byte[0];
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }

                rawResponse.Append(System.Text.Encoding.UTF8.GetString(buffer));

                return buffer;
            }

            // Reached for the Unknown, Location and CloseConnection flags.
            return null;
        }

        /// <summary>
        /// Concatenates chunk payloads until a zero size line arrives. It returns null when the
        /// first chunk has size zero, since nothing was ever assigned, and also when any read or
        /// parse throws.
        /// </summary>
        private byte[] ReadChunkedResponseBody()
        {
            LoggerUtil.LogEntry();
            byte[] responseData = null;
            byte[] tempBuffer = null;
            byte[] chunkedBuffer = null;

            int dataOffset = 0;
            int chunkedBufferLength = -1;
            int tempBufferLength = 0;

            try
            {
                // ReadChunkSize also skips the CR LF that ends the previous chunk's data, so each
                // loop starts on a size line.
                while ((chunkedBufferLength = ReadChunkSize()) != 0)
                {
                    tempBuffer = new byte[chunkedBufferLength];
                    tempBufferLength = usbPipeInputStream.Read(tempBuffer, 0, chunkedBufferLength);

                    while (tempBufferLength < chunkedBufferLength)
                    {
                        tempBufferLength += usbPipeInputStream.ReadAtLeast(tempBuffer.AsSpan(tempBufferLength, chunkedBufferLength - tempBufferLength), 1);
                    }

                    // The array is regrown on every chunk: chunks of 0x10 and 0x8 bytes give a
                    // 16-byte array and then a 24-byte one holding both.
                    responseData = new byte[dataOffset + tempBufferLength];

                    if (chunkedBuffer != null)
                    {
                        Array.Copy(chunkedBuffer, responseData, dataOffset);
                    }

                    Array.Copy(tempBuffer, 0, responseData, dataOffset, tempBufferLength);

                    chunkedBuffer = responseData;
                    dataOffset = chunkedBuffer.Length;

                    rawResponse.Append(System.Text.Encoding.UTF8.GetString(tempBuffer));
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
                // Exceptions are logged and mapped to null, so UsbHttpGetAsync returns "" instead
                // of partial data.
                return null;
            }
            LoggerUtil.LogExit();

            return responseData;
        }

        /// <summary>
        /// Reads one hex size line byte by byte up to CR LF and returns its value. A bare CR LF,
        /// such as the one after a chunk's data, is discarded and reading restarts. For size 0 it
        /// also consumes the two bytes that follow.
        /// </summary>
        private int ReadChunkSize()
        {
            char[] buffer = new char[1000];
            int pos = 0;
            bool crlf = false;

            char carriageReturn = (char)0x0D;
            char lineFeed = (char)0x0A;

            int readSize = 0;
            while (!crlf)
            {
                try
                {
                    readSize = usbPipeInputStream.ReadByte();
                    buffer[pos] = (char)readSize;
                }
                catch (Exception e)
                {
                    LoggerUtil.LogError("Exception caught while chunk reading : " + e.Message);
                    throw e;
                }

                pos++;
                // A full buffer is accepted only when it contains a NUL character; reading then
                // restarts in a 12-char buffer, which makes later limit checks trigger at 11
                // characters.
                if (pos == buffer.Length - 1)
                {
                    string bufferText = new string(buffer);
                    Task.Delay(100).Wait();
                    // In a .NET regex, \0 matches the NUL character, so this tests for any NUL in
                    // the buffer text.
                    if (true == System.Text.RegularExpressions.Regex.IsMatch(bufferText, @"\0"))
                    {
                        LoggerUtil.LogInfo("string with only '\0'.");
                        pos = 0;
                        buffer = new char[12];
                    }
                    else
                    {
                        LoggerUtil.LogError("ReadChunkSize(): reached limit of character buffer");
                        LoggerUtil.LogInfo("String Read : " + bufferText);
                        throw new Exception("ReadChunkSize():: reached limit of character buffer");
                    }
                }

                if (pos >= 2)
                {
                    crlf = (buffer[pos - 2].Equals(carriageReturn) && buffer[pos - 1].Equals(lineFeed));
                    // A CR LF as the very first two characters is the terminator of the previous
                    // chunk, not a size line, so the buffer is reset.
                    if (crlf && pos == 2)
                    {
                        crlf = false;
                        pos = 0;
                        buffer = new char[12];
                    }
                }
            }

            // Appends the whole character array, the unused slots after the size line included.
            rawResponse.Append(buffer);
            string chunkLengthString = new string(buffer, 0, pos - 2).Trim();

            // This literal is a NUL character followed by '0', turned into a plain "0" so that it
            // reads as the final chunk.
            if (chunkLengthString == "\00")
            {
                chunkLengthString = "0";
            }

            // Only the first character is dropped; for a NUL followed by "1A" the size string
            // becomes "1A".
            if (chunkLengthString.Contains("\0"))
            {
                chunkLengthString = chunkLengthString.Substring(1);
            }

            try
            {
                // The string must be bare hex digits; "1A" gives 26, while a chunk extension such
                // as "1A;x" throws and ends the chunked read with null.
                int chunkSize = Convert.ToInt32(chunkLengthString, 16);

                // The last chunk is expected to be followed directly by CR LF, with no trailer
                // headers between.
                if (chunkSize == 0)
                {
                    //read well formated end which is usually "0<0d><0a><0d><0a>"
                    int cr = 0;
                    int lf = 0;
                    // Both bytes are consumed so the pipe is left positioned after the message;
                    // their values are only logged into rawResponse.
                    cr = usbPipeInputStream.ReadByte();
                    lf = usbPipeInputStream.ReadByte();
                    rawResponse.Append((char)cr);
                    rawResponse.Append((char)lf);
                }

                return chunkSize;
            }
            catch (Exception e)
            {
                LoggerUtil.LogError(string.Format("Exception caught while reading the {0} chunk value '{1}' error message : '{2}'", chunkLengthString.GetType().Name, chunkLengthString, e.Message));
                throw e;
            }
        }
        #endregion
    }
}
