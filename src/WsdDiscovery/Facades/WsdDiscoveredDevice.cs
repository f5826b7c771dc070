/*
 * Builds a discovered device from a WS-Discovery reply, given either a raw SOAP stream or an
 * already parsed ProbeMatch. It first tries the vendor extension element carried in the match,
 * which fills the identity fields and derives Name from the host name and model. If that yields
 * nothing, it fetches the device's metadata over WS-Transfer from the match's XAddrs and fills
 * only the fields still empty. Both Initialize overloads set ApiHelper on entry, before
 * GetMetadata can need it. The boolean result reports whether either source produced device data.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Ixvevo.WsdDiscovery.Interfaces;


using System.Net.NetworkInformation;
using IXVEVO.Libs.WsdDiscovery.Serialization;
using IXVEVO.WsdDiscovery.Serialization;
using System.Xml.Linq;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.WsdDiscovery.Facades
{
    public class WsdDiscoveredDevice : IWsdDiscoveredDevice
    {
        public WsdDiscoveredDevice()
        {
        }

        /// <summary>
        /// Stored by Initialize and handed to the default WsdTransferDevice when no factory is set.
        /// </summary>
        protected IWsdApiHelper ApiHelper { get; private set; }

        public string Manufacturer { get; set; }
        public string ModelName { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Id { get; set; }
        public string Services { get; set; }
        public string HardwareAddress { get; set; }
        public string Ipv4Address { get; set; }
        public string Hostname { get; set; }
        public string DeviceId { get; set; }
        public string SerialNumber { get; set; }
        public string ProductNumber { get; set; }
        public string AdapterType { get; set; }


        public Boolean IsOnline
        {
            get 
            {
                return _isOnline;
            }
            set
            {
                _isOnline = value;
            }
        }

        /// <summary>
        /// When this is null, GetMetadata constructs a WsdTransferDevice itself. Otherwise it calls
        /// this delegate, and a null return makes GetMetadata report false.
        /// </summary>
        public Func<IWsdTransferDevice> WsdTransferDeviceFactory { get; set; }

        public async Task<bool> Initialize(Stream strm,IWsdApiHelper apiHelper)
        {
            ApiHelper = apiHelper;

            bool bStat = false;
            try
            {
                XmlSerializer xmserializer = new XmlSerializer(typeof(Envelope));

                // DTDs are rejected and no external resolver is used while the envelope is read.
                XmlTextReader xmlTextReader = new XmlTextReader(strm);
                xmlTextReader.DtdProcessing = DtdProcessing.Prohibit;
                xmlTextReader.XmlResolver = null; 

                // XmlSerializer reports malformed or unexpected XML as InvalidOperationException.
                // The first catch swallows that silently, so such input simply yields false.
                Envelope envelope = (Envelope)xmserializer.Deserialize(xmlTextReader);
                if (envelope.body.ProbeMatchesType != null)
                {
                    ProbeMatchType[] pmt = envelope.body.ProbeMatchesType.ProbeMatch;
                    // Only the first probe match is used. A match whose Types text contains
                    // ":Computer" is skipped entirely, which leaves Id unset and the result false.
                    if (pmt != null && pmt.Length>0 && !pmt[0].Types.Contains(":Computer"))
                    {
                        Id = pmt[0].EndpointReference.Address.Value;
                        // The && short-circuits, so a match without extension elements goes
                        // straight to metadata. The vendor extension takes precedence because
                        // GetMetadata runs only when it fails.
                        bool bRT = pmt[0].Any != null && GetVendorExtensionData(pmt[0].Any);

                        if (!bRT)
                        {
                            bRT = await GetMetadata(Id, pmt[0].XAddrs);
                        }
                        bStat = bRT;
                        
                    }
                }
                else if (envelope.body.ResolveMatchesType != null)
                {
                    // A ResolveMatches body carries a single match, handled like a probe match but
                    // without the computer filter.
                    ResolveMatchType rmt = envelope.body.ResolveMatchesType.ResolveMatch;
                    if (rmt != null)
                    {
                        Id = rmt.EndpointReference.Address.Value;
                        bool bRT = rmt.Any != null && GetVendorExtensionData(rmt.Any);

                        if (!bRT)
                        {
                            bRT = await GetMetadata(Id, rmt.XAddrs);
                        }
                        bStat = bRT;
                    }
                }

                
               
            }
            catch (InvalidOperationException)
            {
            }
            catch (Exception e)
            {
                // Other failures, such as a missing endpoint reference, are logged and also leave
                // the result false.
                LoggerUtil.LogInfo("WsdDiscoveredDevice::Initialize exception : "+e.Message);
            }
            await Task.Delay(0);
            return bStat;
        }

        public async Task<bool> Initialize(ProbeMatchType probematch, IWsdApiHelper apiHelper)
        {
            await Task.Delay(0);
            ApiHelper = apiHelper;
            // Unlike the stream overload, this one has no try block, so errors from reading the
            // endpoint reference or parsing the vendor extension reach the caller.
            Id = probematch.EndpointReference.Address.Value;
            bool bRT = (probematch.Any != null && GetVendorExtensionData(
                probematch.Any));

            if (!bRT)
            {
                bRT = await GetMetadata(Id, probematch.XAddrs);
            }
            
            return bRT;
        }

        /// <summary>
        /// Fields already set from the vendor extension win, except ModelName, which the metadata
        /// overrides whenever it is non-empty.
        /// </summary>
        private async Task<bool> GetMetadata(string id, string xAddress)
        {
            LoggerUtil.LogInfo("WsdDiscoveredDevice::GetMetadata");
            // Without XAddrs there is nowhere to fetch metadata from, so the method logs and
            // returns false.
            if (xAddress != null)
            {
                IWsdTransferDevice wstransfer = null;
                try
                {
                    if (WsdTransferDeviceFactory == null)
                        wstransfer = new WsdTransferDevice(ApiHelper);
                    else
                        wstransfer = WsdTransferDeviceFactory();

                    if (wstransfer != null)
                    {
                        await wstransfer.GetMetadata(id, xAddress);
                        // Success means the metadata exchange produced at least one endpoint;
                        // without any, nothing is copied and false is returned.
                        if (wstransfer.Endpoints.Count > 0)
                        {
                            if (string.IsNullOrEmpty(this.Manufacturer))
                            {
                                this.Manufacturer = wstransfer.Manufacturer;
                            }
                            if (string.IsNullOrEmpty(this.Name))
                            {
                                this.Name = wstransfer.FriendlyName;
                            }
                            if (string.IsNullOrEmpty(this.Address))
                            {
                                this.Address = wstransfer.Address;
                            }

                            if (!string.IsNullOrEmpty(wstransfer.ModelName))
                            {
                                this.ModelName = wstransfer.ModelName;
                            }

                            // Once created, the transfer device is disposed on every path: here,
                            // after the no-endpoint log, and in the catch.
                            wstransfer.Dispose();

                            return true;
                        }

                        LoggerUtil.LogInfo("WsdDiscoveredDevice::GetMetadata : wstransfer.Endpoints.Count <= 0");
                        wstransfer.Dispose();
                    }
                }
                catch (Exception e)
                {
                    LoggerUtil.LogInfo("WsdDiscoveredDevice::GetMetadata exception : " + e.Message);
                    wstransfer?.Dispose();
                }
            }
            else
            {
                LoggerUtil.LogInfo("WsdDiscoveredDevice::GetMetadata : ipAddress is null");
            }
            return false;
        }

        private bool GetVendorExtensionData(XElement[] anyElements)
        {
            LoggerUtil.LogInfo("WsdDiscoveredDevice::GetVendorExtensionData");
            if (anyElements != null && anyElements.Length != 0)
            {
                // Only the first extension element is examined, and any later elements are ignored
                // even if one of them is a VendorExtension.
                if (anyElements[0].Name.LocalName == "VendorExtension")
                {

                    // The element is re-serialized to text and encoded as UTF-8 so that
                    // XmlSerializer can read it from a stream.
                    using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(anyElements[0].ToString())))
                    {
                        XmlSerializer xmserializer = new XmlSerializer(typeof(VendorExtension));
                        VendorExtension ext = xmserializer.Deserialize(stream) as VendorExtension;
                        if (ext != null)
                        {
                            Services = ext.Services;
                            HardwareAddress = ext.HardwareAddress;
                            Ipv4Address = ext.IPv4Address;
                            Hostname = ext.Hostname;
                            DeviceId = ext.DeviceId;
                            SerialNumber = ext.SerialNumber;
                            AdapterType = ext.AdapterType;
                            // The IPv4 address from the extension becomes Address, which
                            // GetMetadata then leaves alone because it is no longer empty.
                            Address = Ipv4Address;

                            // A null DeviceId returns false after the other fields are already
                            // set. GetMetadata still runs in that case, but it keeps those
                            // non-empty values.
                            if(DeviceId == null)
                                return false;
                            // DeviceId is a semicolon list of key:value pairs, and keys compare
                            // case-insensitively. For "mfg:Maker;MDL:X1;CMD:PCL", this gives
                            // Manufacturer "Maker" and ModelName "X1", while CMD is ignored. A
                            // token with no colon, or with more than one, splits into a length
                            // other than 2 and is skipped.
                            string[] tokens = DeviceId.Split(';');
                            foreach (string token in tokens)
                            {
                                string[] tuple = token.Split(':');

                                if (tuple.Length == 2)
                                {
                                    string key = tuple[0].ToUpper();
                                    if (key == "MDL")
                                    {
                                        this.ModelName = tuple[1];
                                    }
                                    else if (key == "MFG")
                                    {
                                        this.Manufacturer = tuple[1];
                                    }
                                }
                            }

                            // When Manufacturer is exactly "HP", a model of "X1" becomes "HP X1".
                            // A model of "hp X1" is kept as is, because the prefix check ignores
                            // case.
                            if (Manufacturer == "HP" && !ModelName.StartsWith("HP", StringComparison.OrdinalIgnoreCase))
                            {
                                ModelName = "HP " + ModelName;
                            }

                            // With Hostname "printer1" this gives "printer1 (HP X1)"; a null
                            // Hostname concatenates as empty, leaving " (HP X1)".
                            Name = Hostname + " (" + ModelName + ")";

                            return true;
                        }
                    }
                }
                else
                {
                    LoggerUtil.LogInfo("WsdDiscoveredDevice:GetVendorExtensionData: Name is not VendorExtension");
                }
            }
            else
            {
                LoggerUtil.LogInfo("WsdDiscoveredDevice:GetVendorExtensionData: ProbeMatchType has no Any value");
            }
            return false;
        }
        /// <summary>
        /// Devices start out online until a caller sets IsOnline to false.
        /// </summary>
        private Boolean _isOnline = true;

    }
}
