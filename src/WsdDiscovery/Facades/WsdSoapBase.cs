/*
 * Shared SOAP plumbing for the discovery classes. It serializes an Envelope with XmlSerializer and
 * the subclass's prefix map, then either writes it to the multicast group on port 3702 through a
 * datagram socket or posts it over HTTP to Url, and it reads an HTTP reply back into an Envelope.
 * Subclasses set Url and fill Serns before calling these helpers, and ApiHelper supplies the
 * sockets and HTTP clients. Errors become null results instead of exceptions, except while
 * building the request in SoapPost, whose serialization runs outside any try.
 */
using Ixvevo.WsdDiscovery.Interfaces;
using IXVEVO.WsdDiscovery.Serialization;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Threading.Tasks;
using System.Net;
using System.Diagnostics; using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.WsdDiscovery.Facades
{
    public class WsdSoapBase
    {
        protected string Url;
        protected IWsdApiHelper ApiHelper { get; private set; }
        protected Guid Guid = Guid.NewGuid();
        protected string WsdDiscoveryHostName = "239.255.255.250";
        protected XmlSerializerNamespaces Serns = new XmlSerializerNamespaces();

        public WsdSoapBase(IWsdApiHelper apiHelper)
        {
            ApiHelper = apiHelper;
        }

        protected async Task<bool> SoapMulticast(Envelope env, IDatagramSocket server)
        {
            LoggerUtil.LogInfo("SoapBase::SoapMulticast");
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Envelope));
                // UTF8Encoding(false) leaves out the byte-order mark, so the payload starts
                // directly with the XML declaration.
                XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false) };
                using (MemoryStream ms = new MemoryStream())
                {
                    // Disposing the writer before reading ms makes sure all serialized output is
                    // in the stream.
                    using (XmlWriter w = XmlWriter.Create(ms, settings))
                    {
                        serializer.Serialize(w, env, Serns);
                        w.Flush();
                    }
                    ms.Seek(0, SeekOrigin.Begin);

                    TextWriter tw = server.GetOutputStream(IPAddress.Parse(WsdDiscoveryHostName), "3702");
                    byte[] data = ms.ToArray();
                    if (tw != null)
                    {
                        await tw.WriteAsync(Encoding.Default.GetChars(data));
                    }
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogInfo("WsdSoapBase::SoapMulticast exception : " + exception.Message);
            }

            return true;
        }


        /// <summary>
        /// Serializes the envelope and posts it to Url as application/soap+xml with the given
        /// timeout. Any exception during the post yields null, and a response already received is
        /// disposed on that path; otherwise the caller owns and must dispose the returned response.
        /// </summary>
        protected async Task<IWindowsHttpResponseMessage> SoapPost(Envelope env, TimeSpan timeout)
        {
            LoggerUtil.LogInfo("WsdSoapBase::SoapPost");
            string reqStr;
            using (MemoryStream ms = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Envelope));
                XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false) };
                using (XmlWriter w = XmlWriter.Create(ms, settings))
                {
                    serializer.Serialize(w, env, Serns);
                    w.Flush();
                }

                ms.Seek(0, SeekOrigin.Begin);
                // The bytes are decoded here and encoded again just below; for the UTF-8 writer
                // output this round trip gives back the same bytes.
                reqStr = Encoding.UTF8.GetString(ms.ToArray(), 0, (int)ms.Length);
            }
            var reqByte = Encoding.UTF8.GetBytes(reqStr);

            IWindowsHttpResponseMessage resp = null;
            try
            {
                var uri = new Uri(Url);
                // Returning inside these using blocks disposes the client and the content but not
                // resp, which passes to the caller.
                using (var httpClient = ApiHelper.CreateHttpClient())
                {
                    using (var httpContent = httpClient.CreateContent(reqByte))
                    {
                        httpContent.ContentTypeHeader = "application/soap+xml";
                        httpClient.Timeout = timeout;
                        resp = await httpClient.PostAsync(uri, httpContent, default, default);
                        resp.EnsureSuccessStatusCode();
                        return resp;
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // A disposed client or content returns null without logging.
                return null;
            }
            catch (Exception ex)
            {
                LoggerUtil.LogInfo("WsdSoapBase:SoapPost - got exception:" + ex.Message);
                resp?.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Reads the whole body into memory and deserializes it as an Envelope; any read or XML
        /// error is logged and returns null.
        /// </summary>
        protected async Task<Envelope> DeserializeResponseEnvelope(IWindowsHttpResponseMessage resp)
        {
            LoggerUtil.LogInfo("WsdSoapBase::DeserializeResponseEnvelope");
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Envelope));
                using (MemoryStream ms = new MemoryStream(await resp.Content.ReadAsByteArrayAsync()))
                {
                    return (Envelope)serializer.Deserialize(ms);
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogInfo("Exception in WsdSoapBase:DeserializeResponseEnvelope"+ex.Message);
                return null;
            }
        }
    }
}
