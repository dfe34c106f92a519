/*
 * Exposes VirtualBox web-service operations as synchronous methods, one per remote operation,
 * passing server-side object references and plain values around as strings. Each method builds a
 * full SOAP envelope by string concatenation, and SendSoapMessage posts it through CreateRequest
 * to the URL fixed at construction and returns the reply body as text. Methods with a result then
 * load that text into an XmlDocument and read the elements named returnval, most of them falling
 * back to an empty string, an empty array or a fixed default when there are none. HTTP failures
 * surface as VirtualBoxException, which only the two find methods catch. The URL is the only
 * state, so any order between calls, such as obtaining a reference before passing it on, is up to
 * the caller.
 */
using RalmeNex.VirtualBox.Messages;
using System;
using System.Net;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;

namespace RalmeNex.VirtualBox
{
    /// <summary>
    /// Method names follow the remote interface_operation form, and in most methods the same text
    /// appears both as the SOAPAction value and as the prefixed operation element in the body, so
    /// changing one of these strings usually means changing the other. References sent as _this,
    /// session or refIVirtualBox are inserted as they stand, while free-text arguments go through
    /// SecurityElement.Escape; a reference therefore has to be text that is already valid inside an
    /// XML element.
    /// </summary>
    public class SoapService
    {
        /// <summary>
        /// Endpoint for every request this instance makes; it is assigned only in the constructor
        /// and copied into each SoapMessage.Uri, so one instance talks to exactly one server for
        /// its whole life.
        /// </summary>
        private string url;

        /// <summary>
        /// The value isn't checked here; a null or malformed URL first fails inside
        /// WebRequest.Create, on the first remote call rather than at construction.
        /// </summary>
        public SoapService(string url)
        {
            // Stored as given, with no trimming or normalisation, so the exact text is what
            // WebRequest.Create later parses.
            this.url = url;
        }

        /// <summary>
        /// Sends path as the defaultMachineFolder of the system-properties object whose reference
        /// is passed as properties, the kind of reference IVirtualBox_getSystemProperties returns.
        /// The path is escaped, so a folder such as C:\VMs &amp; Tests reaches the server as C:\VMs
        /// &amp;amp; Tests and is decoded back to the original text by the XML parser. Nothing in
        /// the reply is read.
        /// </summary>
        public void ISystemProperties_setDefaultMachineFolder(string properties, string path)
        {
            // The envelope declares soapenv for the SOAP 1.1 envelope namespace and vir for the
            // service namespace; only the operation element carries the vir prefix, and its
            // parameter elements are left unqualified. An empty Header element is included here as
            // in every other request built by this class.
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "ISystemProperties_setDefaultMachineFolder",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:ISystemProperties_setDefaultMachineFolder>" +
                             "<_this>" + properties + "</_this>" +
                             "<defaultMachineFolder>" + SecurityElement.Escape(path) + "</defaultMachineFolder>" +
                          "</vir:ISystemProperties_setDefaultMachineFolder>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            // For operations without a result, success simply means this call returned: an error
            // status or a failed connection turns into a VirtualBoxException inside
            // SendSoapMessage and leaves the method at this point.
            string response = SendSoapMessage(soapMessage);
        }

        /// <summary>
        /// Returns one reference per medium format of the properties object, in reply order; each
        /// element is the kind of value IMediumFormat_getId and IMediumFormat_getName take as their
        /// mediumFormat argument.
        /// </summary>
        public string[] ISystemProperties_getMediumFormats(string properties)
        {
            // The properties reference goes into _this unescaped, while this operation takes no
            // other parameters.
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "ISystemProperties_getMediumFormats",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:ISystemProperties_getMediumFormats>" +
                             "<_this>" + properties + "</_this>" +
                          "</vir:ISystemProperties_getMediumFormats>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            // LoadXml throws an XmlException when the reply is not well-formed XML, and no method
            // in this class catches that exception, so it reaches the caller unchanged.
            doc.LoadXml(response);

            // GetElementsByTagName searches the whole document at every depth and compares against
            // each element's qualified name, so it matches elements written as returnval with no
            // prefix, and returns them in document order.
            XmlNodeList result = doc.GetElementsByTagName("returnval");

            // An empty array rather than null means a reply listing no formats can be iterated by
            // the caller without a null check.
            if (result.Count == 0)
            {
                return new string[] { };
            }

            // The array is sized to the match count and filled in document order: two returnval
            // elements holding references A and B give {A, B}. InnerText joins all descendant
            // text, which for an element holding only a reference is the reference itself.
            string[] formats = new string[result.Count];

            for (int i = 0; i < result.Count; i++)
            {
                formats[i] = result[i].InnerText;
            }

            return formats;
        }

        /// <summary>
        /// Opens a web session for the given credentials and returns the text of the first
        /// returnval, the root reference that later calls take as their virtualbox argument. Both
        /// credentials are escaped, so a password such as p&lt;&amp;q is sent as
        /// p&amp;lt;&amp;amp;q and arrives unchanged after XML decoding.
        /// </summary>
        public string IWebsessionManager_logon(string username, string password)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IWebsessionManager_logon",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IWebsessionManager_logon>" +
                             "<username>" + SecurityElement.Escape(username) + "</username>" +
                             "<password>" + SecurityElement.Escape(password) + "</password>" +
                          "</vir:IWebsessionManager_logon>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            // The reply is read in full before parsing; any error status from the logon has
            // already been turned into a VirtualBoxException by this point.
            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            // No count check is made here: the XmlNodeList indexer yields null when nothing
            // matched, and reading InnerText on that null throws a NullReferenceException, so a
            // reply without returnval produces no result from this method.
            return doc.GetElementsByTagName("returnval")[0].InnerText;
        }

        /// <summary>
        /// Requests a session object for the logged-on root reference, which is sent in a
        /// refIVirtualBox element instead of _this. As in IWebsessionManager_logon, the first
        /// returnval is read without a count check, so a reply without one ends in a
        /// NullReferenceException.
        /// </summary>
        public string IWebsessionManager_getSessionObject(string virtualbox)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IWebsessionManager_getSessionObject",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IWebsessionManager_getSessionObject>" +
                          "<refIVirtualBox>" + virtualbox + "</refIVirtualBox>" +
                          "</vir:IWebsessionManager_getSessionObject>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            return doc.GetElementsByTagName("returnval")[0].InnerText;
        }

        /// <summary>
        /// Closes the web session named by the root reference, which is sent as refIVirtualBox; the
        /// reply carries no value this method needs, so only a thrown VirtualBoxException tells the
        /// caller it failed.
        /// </summary>
        public void IWebsessionManager_logoff(string virtualbox)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IWebSessionManager_logoff",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IWebsessionManager_logoff>" +
                          "<refIVirtualBox>" + virtualbox + "</refIVirtualBox>" +
                          "</vir:IWebsessionManager_logoff>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);
        }

        /// <summary>
        /// Returns the host reference that the IHost methods take as their host argument, or an
        /// empty string when the reply has no returnval; callers should treat empty as no host
        /// rather than pass it on, since it would then be sent as an empty _this.
        /// </summary>
        public string IVirtualBox_getHost(string virtualbox)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IVirtualBox_getHost",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IVirtualBox_getHost>" +
                             "<_this>" + virtualbox + "</_this>" +
                          "</vir:IVirtualBox_getHost>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            // Unlike the two IWebsessionManager getters, this and most later getters check the
            // count first, so a well-formed reply without returnval yields a default instead of an
            // exception; only transport errors and unparsable replies throw.
            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Returns the server's normalized version exactly as the reply text holds it; nothing is
        /// parsed or compared here, so any version check is left to the caller.
        /// </summary>
        public string IVirtualBox_getVersionNormalized(string virtualbox)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IVirtualBox_getVersionNormalized",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IVirtualBox_getVersionNormalized>" +
                             "<_this>" + virtualbox + "</_this>" +
                          "</vir:IVirtualBox_getVersionNormalized>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            // Same exchange as the other single-value getters: the envelope carries only the
            // reference, and the result is the first returnval's text.
            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Returns the system-properties reference that ISystemProperties_setDefaultMachineFolder
        /// and ISystemProperties_getMediumFormats take as properties, or an empty string when the
        /// reply has none.
        /// </summary>
        public string IVirtualBox_getSystemProperties(string virtualbox)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IVirtualBox_getSystemProperties",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IVirtualBox_getSystemProperties>" +
                             "<_this>" + virtualbox + "</_this>" +
                          "</vir:IVirtualBox_getSystemProperties>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Looks up a machine by the name text, sent escaped as nameOrId, and returns its
        /// reference. The whole exchange sits inside the try, so a lookup the server rejects, any
        /// other server error and an unreachable server all come back as an empty string; callers
        /// can't tell a missing machine from a lost connection by the result.
        /// </summary>
        public string IVirtualBox_findMachine(string virtualbox, string name)
        {
            try
            {
                // Building the message inside the try changes nothing for the catch, since only
                // SendSoapMessage can raise a VirtualBoxException here.
                SoapMessage soapMessage = new SoapMessage()
                {
                    Uri = url,
                    SoapAction = "IVirtualBox_findMachine",
                    ContentXml =
                        "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                        " xmlns:vir=\"http://www.virtualbox.org/\">" +
                           "<soapenv:Header/>" +
                           "<soapenv:Body>" +
                              "<vir:IVirtualBox_findMachine>" +
                                 "<_this>" + virtualbox + "</_this>" +
                                 "<nameOrId>" + SecurityElement.Escape(name) + "</nameOrId>" +
                              "</vir:IVirtualBox_findMachine>" +
                           "</soapenv:Body>" +
                        "</soapenv:Envelope>"
                };

                string response = SendSoapMessage(soapMessage);

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(response);

                XmlNodeList result = doc.GetElementsByTagName("returnval");

                if (result.Count == 0)
                {
                    // An empty string here and in the catch below carry one meaning for callers:
                    // no machine reference was obtained.
                    return string.Empty;
                }

                return result[0].InnerText;
            }
            catch (VirtualBoxException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns a new appliance reference for the IAppliance methods, which take it as their
        /// appliance argument; an empty string means the reply held none.
        /// </summary>
        public string IVirtualBox_createAppliance(string virtualbox)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IVirtualBox_createAppliance",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IVirtualBox_createAppliance>" +
                             "<_this>" + virtualbox + "</_this>" +
                          "</vir:IVirtualBox_createAppliance>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Returns the reference of a new machine definition built from name and location, the
        /// latter sent as settingsFile. groups is sent empty, and osTypeId and flags are fixed
        /// literals, so every machine created here gets the same OS type and the forceOverwrite
        /// flag regardless of caller input. The reference is the kind IVirtualBox_registerMachine
        /// takes as machine.
        /// </summary>
        public string IVirtualBox_createMachine(string virtualbox, string name, string location)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IVirtualBox_createMachine",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IVirtualBox_createMachine>" +
                             "<_this>" + virtualbox + "</_this>" +
                              "<settingsFile>" + SecurityElement.Escape(location) + "</settingsFile>" +
                              "<name>" + SecurityElement.Escape(name) + "</name>" +
                              "<groups></groups>" +
                              "<osTypeId>Windows10</osTypeId>" +
                              "<flags>forceOverwrite=1</flags>" +
                          "</vir:IVirtualBox_createMachine>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Passes a machine reference, such as one returned by IVirtualBox_createMachine, in the
        /// machine element. Unlike the _this reference it goes through SecurityElement.Escape,
        /// which leaves text without XML special characters unchanged, so for ordinary references
        /// both treatments send the same characters.
        /// </summary>
        public string IVirtualBox_registerMachine(string virtualbox, string machine)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IVirtualBox_registerMachine",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IVirtualBox_registerMachine>" +
                             "<_this>" + virtualbox + "</_this>" +
                              "<machine>" + SecurityElement.Escape(machine) + "</machine>" +
                          "</vir:IVirtualBox_registerMachine>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Returns the reference of a new medium object for the given format and location, both
        /// escaped. accessMode is fixed, and isDVD selects aDeviceTypeType: true sends 2 and false
        /// sends 3. IMachine_attachDevice maps isDVD to its type element with the same pair, so a
        /// change to one mapping has to be mirrored in the other for created and attached media to
        /// agree.
        /// </summary>
        public string IVirtualBox_createMedium(string virtualbox, string format, string location, bool isDVD)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IVirtualBox_createMedium",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IVirtualBox_createMedium>" +
                             "<_this>" + virtualbox + "</_this>" +
                             "<format>" + SecurityElement.Escape(format) + "</format>" +
                             "<location>" + SecurityElement.Escape(location) + "</location>" +
                             "<accessMode>1</accessMode>" +
                             "<aDeviceTypeType>" + (isDVD ? "2" : "3") + "</aDeviceTypeType>" +
                          "</vir:IVirtualBox_createMedium>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Returns the reference of the medium opened from location. deviceType is fixed at 2, the
        /// value IVirtualBox_createMedium sends when isDVD is true, with accessMode 0 and
        /// forceNewUuid true; callers have no way to choose other values through this method.
        /// </summary>
        public string IVirtualBox_openMedium(string virtualbox, string location)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IVirtualBox_openMedium",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IVirtualBox_openMedium>" +
                             "<_this>" + virtualbox + "</_this>" +
                             "<location>" + SecurityElement.Escape(location) + "</location>" +
                             "<deviceType>2</deviceType>" +
                             "<accessMode>0</accessMode>" +
                             "<forceNewUuid>true</forceNewUuid>" +
                          "</vir:IVirtualBox_openMedium>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Returns the references of the host's interfaces matching type, in reply order, or an
        /// empty array when none match. type is escaped and sent as the caller wrote it, so it has
        /// to be the text form the service accepts for that element.
        /// </summary>
        public string[] IHost_findHostNetworkInterfacesOfType(string host, string type)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IHost_findHostNetworkInterfacesOfType",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IHost_findHostNetworkInterfacesOfType>" +
                             "<_this>" + host + "</_this>" +
                              "<type>" + SecurityElement.Escape(type) + "</type>" +
                          "</vir:IHost_findHostNetworkInterfacesOfType>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return new string[] { };
            }

            string[] networkInterfaces = new string[result.Count];

            for (int i = 0; i < result.Count; i++)
            {
                networkInterfaces[i] = result[i].InnerText;
            }

            return networkInterfaces;
        }

        /// <summary>
        /// Sends only the host reference and returns the text of the first returnval in the reply,
        /// or an empty string when there is none.
        /// </summary>
        public string IHost_createHostOnlyNetworkInterface(string host, out string hostInterfaceName)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IHost_createHostOnlyNetworkInterface",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IHost_createHostOnlyNetworkInterface>" +
                          "<_this>" + host + "</_this>" +
                          "</vir:IHost_createHostOnlyNetworkInterface>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            // C# requires an out parameter to be assigned before any normal return, and setting it
            // before the request covers both return paths below.
            hostInterfaceName = "";

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Returns every network-interface reference of the host in reply order, or an empty array
        /// when there are none; each is the kind of value IHostNetworkInterface_getName and
        /// IHostNetworkInterface_getStatus take.
        /// </summary>
        public string[] IHost_getNetworkInterfaces(string host)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IHost_getNetworkInterfaces",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IHost_getNetworkInterfaces>" +
                             "<_this>" + host + "</_this>" +
                          "</vir:IHost_getNetworkInterfaces>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return new string[] { };
            }

            string[] networkInterfaces = new string[result.Count];

            for (int i = 0; i < result.Count; i++)
            {
                networkInterfaces[i] = result[i].InnerText;
            }

            return networkInterfaces;
        }

        /// <summary>
        /// Returns the interface's name text, or an empty string when absent; InnerText already
        /// yields decoded text, so a name containing &amp; comes back as &amp; rather than
        /// &amp;amp;.
        /// </summary>
        public string IHostNetworkInterface_getName(string networkInterface)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IHostNetworkInterface_getName",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IHostNetworkInterface_getName>" +
                             "<_this>" + networkInterface + "</_this>" +
                          "</vir:IHostNetworkInterface_getName>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Returns the status as raw reply text, not a parsed value, so callers compare strings;
        /// empty when the reply has none.
        /// </summary>
        public string IHostNetworkInterface_getStatus(string networkInterface)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IHostNetworkInterface_getStatus",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IHostNetworkInterface_getStatus>" +
                             "<_this>" + networkInterface + "</_this>" +
                          "</vir:IHostNetworkInterface_getStatus>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Reads the appliance file at path into the appliance object. Unlike the other getters, a
        /// reply without returnval is treated as an error and raises a VirtualBoxException naming
        /// the path, rather than returning an empty string. That exception is created after a
        /// successful HTTP exchange and carries no inner exception.
        /// </summary>
        public string IAppliance_read(string appliance, string path)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IAppliance_read",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IAppliance_read>" +
                             "<_this>" + appliance + "</_this>" +
                              "<file>" + SecurityElement.Escape(path) + "</file>" +
                          "</vir:IAppliance_read>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                // The message embeds the raw, unescaped path: reading C:\vm\lab.ova with no
                // returnval in the reply gives the message Could not find any machines in
                // appliance at C:\vm\lab.ova.
                throw new VirtualBoxException("Could not find any machines in appliance at " + path);
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Sends only the appliance reference and ignores the reply, so a normal return is the only
        /// sign that the server accepted the call.
        /// </summary>
        public void IAppliance_interpret(string appliance)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IAppliance_interpret",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IAppliance_interpret>" +
                           "<_this>" + appliance + "</_this>" +
                          "</vir:IAppliance_interpret>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);
        }

        /// <summary>
        /// Returns the first returnval text of the import reply unchanged, or an empty string;
        /// nothing here waits for the import itself, so the result is whatever the server sends
        /// back at once.
        /// </summary>
        public string IAppliance_importMachines(string appliance)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IAppliance_importMachines",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IAppliance_importMachines>" +
                          "<_this>" + appliance + "</_this>" +
                          "</vir:IAppliance_importMachines>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Returns one reference per returnval in the reply, in document order, or an empty array;
        /// the array length equals the number of returnval elements found anywhere in the reply.
        /// </summary>
        public string[] IAppliance_getMachines(string appliance)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IAppliance_getMachines",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IAppliance_getMachines>" +
                          "<_this>" + appliance + "</_this>" +
                          "</vir:IAppliance_getMachines>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return new string[] { };
            }

            string[] machines = new string[result.Count];

            for (int i = 0; i < result.Count; i++)
            {
                machines[i] = result[i].InnerText;
            }

            return machines;
        }

        /// <summary>
        /// Returns the machine's state as raw returnval text, or an empty string when absent, so a
        /// missing value and one the server sent as empty text look the same.
        /// </summary>
        public string IMachine_getState(string machine)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_getState",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_getState>" +
                             "<_this>" + machine + "</_this>" +
                          "</vir:IMachine_getState>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Sends the session reference unescaped beside the machine reference, and the lock type as
        /// escaped text the caller supplies. Nothing is returned, so a lock the server refuses
        /// shows up only as a VirtualBoxException.
        /// </summary>
        public void IMachine_lockMachine(string machine, string session, string locktype)
        {
            // The spaces before the closing Body tag in this envelope are whitespace between
            // elements and add no element or value to the request.
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_lockMachine",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_lockMachine>" +
                             "<_this>" + machine + "</_this>" +
                             "<session>" + session + "</session>" +
                              "<lockType>" + SecurityElement.Escape(locktype) + "</lockType>" +
                          "</vir:IMachine_lockMachine>" +
                       "   </soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);
        }

        /// <summary>
        /// Requests a snapshot named name with an escaped description; pause becomes
        /// pause.ToString().ToLower(), so true is sent as the XML Schema literal true rather than
        /// .NET's True. The first returnval comes back through the out parameter progress instead
        /// of a return value.
        /// </summary>
        public void IMachine_takeSnapshot(string machine, string name, string description, bool pause, out string progress)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_takeSnapshot",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_takeSnapshot>" +
                             "<_this>" + machine + "</_this>" +
                                 "<name>" + SecurityElement.Escape(name) + "</name>" +
                                  "<description>" + SecurityElement.Escape(description) + "</description>" +
                                  "<pause>" + pause.ToString().ToLower() + "</pause>" +
                          "</vir:IMachine_takeSnapshot>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                // progress is assigned on this early path too, as the out rules require; an empty
                // string tells the caller that the reply named no result.
                progress = string.Empty;
                return;
            }

            progress = result[0].InnerText;
        }

        /// <summary>
        /// Starts the machine's process with the session reference, sent unescaped, and the escaped
        /// name and environment texts. environment travels as a single string, so several settings
        /// must already be joined by the caller. Returns the first returnval text or an empty
        /// string.
        /// </summary>
        public string IMachine_launchVMProcess(string machine, string session, string name, string environment)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_launchVMProcess",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_launchVMProcess>" +
                             "<_this>" + machine + "</_this>" +
                                 "<session>" + session + "</session>" +
                                  "<name>" + SecurityElement.Escape(name) + "</name>" +
                                  "<environment>" + SecurityElement.Escape(environment) + "</environment>" +
                          "</vir:IMachine_launchVMProcess>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Returns the first returnval text of the save reply or an empty string; like the other
        /// methods, it does not wait on anything that text refers to.
        /// </summary>
        public string IMachine_saveState(string machine)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_saveState",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_saveState>" +
                          "<_this>" + machine + "</_this>" +
                          "</vir:IMachine_saveState>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Always sends fRemoveFile true, so callers cannot keep the file through this method; no
        /// value is read back.
        /// </summary>
        public void IMachine_discardSavedState(string machine)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_discardSavedState",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_discardSavedState>" +
                          "<_this>" + machine + "</_this>" +
                              "<fRemoveFile>true</fRemoveFile>" +
                          "</vir:IMachine_discardSavedState>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);
        }

        /// <summary>
        /// Mirrors IVirtualBox_findMachine: the name is sent escaped as nameOrId on the machine
        /// reference, and every VirtualBoxException, whether from a failed lookup or a failed
        /// connection, is turned into an empty string.
        /// </summary>
        public string IMachine_findSnapshot(string machine, string name)
        {
            try
            {
                SoapMessage soapMessage = new SoapMessage()
                {
                    Uri = url,
                    SoapAction = "IMachine_findSnapshot",
                    ContentXml =
                        "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                        " xmlns:vir=\"http://www.virtualbox.org/\">" +
                           "<soapenv:Header/>" +
                           "<soapenv:Body>" +
                              "<vir:IMachine_findSnapshot>" +
                              "<_this>" + machine + "</_this>" +
                                  "<nameOrId>" + SecurityElement.Escape(name) + "</nameOrId>" +
                              "</vir:IMachine_findSnapshot>" +
                           "</soapenv:Body>" +
                        "</soapenv:Envelope>"
                };

                string response = SendSoapMessage(soapMessage);

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(response);

                XmlNodeList result = doc.GetElementsByTagName("returnval");

                if (result.Count == 0)
                {
                    return string.Empty;
                }

                return result[0].InnerText;
            }
            catch (VirtualBoxException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The argument called name is placed, escaped, in the snapshot element, so callers pass
        /// whatever that element must hold; the first returnval text or an empty string is
        /// returned.
        /// </summary>
        public string IMachine_restoreSnapshot(string machine, string name)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_restoreSnapshot",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_restoreSnapshot>" +
                             "<_this>" + machine + "</_this>" +
                             "<snapshot>" + SecurityElement.Escape(name) + "</snapshot>" +
                          "</vir:IMachine_restoreSnapshot>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// The argument called name is placed, escaped, in the id element of the request; the first
        /// returnval text or an empty string is returned.
        /// </summary>
        public string IMachine_deleteSnapshot(string machine, string name)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_deleteSnapshot",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_deleteSnapshot>" +
                             "<_this>" + machine + "</_this>" +
                             "<id>" + SecurityElement.Escape(name) + "</id>" +
                          "</vir:IMachine_deleteSnapshot>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Stores value under key on the machine; both are escaped, so a value like a&lt;b&amp;c is
        /// sent as a&amp;lt;b&amp;amp;c and stored as the original text. No value is read back.
        /// </summary>
        public void IMachine_setExtraData(string machine, string key, string value)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_setExtraData",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_setExtraData>" +
                             "<_this>" + machine + "</_this>" +
                             "<key>" + SecurityElement.Escape(key) + "</key>" +
                              "<value>" + SecurityElement.Escape(value) + "</value>" +
                          "</vir:IMachine_setExtraData>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);
        }

        /// <summary>
        /// size is a string sent after escaping exactly as given, for example 2048 as
        /// &lt;memorySize&gt;2048&lt;/memorySize&gt;; any numeric formatting is the caller's task,
        /// and the server decides what text it accepts.
        /// </summary>
        public void IMachine_setMemorySize(string machine, string size)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_setMemorySize",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_setMemorySize>" +
                             "<_this>" + machine + "</_this>" +
                             "<memorySize>" + SecurityElement.Escape(size) + "</memorySize>" +
                          "</vir:IMachine_setMemorySize>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);
        }

        public double IMachine_getMemorySize(string machine)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_getMemorySize",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_getMemorySize>" +
                             "<_this>" + machine + "</_this>" +
                          "</vir:IMachine_getMemorySize>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return 0;
            }

            return Convert.ToDouble(result[0].InnerText);
        }

        /// <summary>
        /// Returns the extra-data value stored under the escaped key; a missing returnval and an
        /// empty one both give an empty string, so the two can't be told apart from the result.
        /// </summary>
        public string IMachine_getExtraData(string machine, string key)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_getExtraData",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_getExtraData>" +
                             "<_this>" + machine + "</_this>" +
                             "<key>" + SecurityElement.Escape(key) + "</key>" +
                          "</vir:IMachine_getExtraData>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Sends name as the property element and returns the first returnval text; as with
        /// IMachine_getExtraData, a missing returnval and an empty one both read as an empty
        /// string.
        /// </summary>
        public string IMachine_getGuestPropertyValue(string machine, string name)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_getGuestPropertyValue",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_getGuestPropertyValue>" +
                              "<_this>" + machine + "</_this>" +
                              "<property>" + SecurityElement.Escape(name) + "</property>" +
                          "</vir:IMachine_getGuestPropertyValue>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Sends only the machine reference; the method returns nothing and any error arrives as a
        /// VirtualBoxException from SendSoapMessage.
        /// </summary>
        public void IMachine_saveSettings(string machine)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_saveSettings",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_saveSettings>" +
                          "<_this>" + machine + "</_this>" +
                          "</vir:IMachine_saveSettings>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);
        }

        /// <summary>
        /// Sends the escaped cleanup mode and collects every returnval into an array in reply
        /// order, empty when there are none. The string array it returns has the same shape as the
        /// mediums parameter of IMachine_deleteConfig.
        /// </summary>
        public string[] IMachine_unregister(string machine, string mode)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_unregister",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_unregister>" +
                             "<_this>" + machine + "</_this>" +
                             "<cleanupMode>" + SecurityElement.Escape(mode) + "</cleanupMode>" +
                          "</vir:IMachine_unregister>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return new string[] { };
            }

            string[] mediums = new string[result.Count];

            for (int i = 0; i < result.Count; i++)
            {
                mediums[i] = result[i].InnerText;
            }

            return mediums;
        }

        /// <summary>
        /// Builds one media element per entry of mediums and places them after _this, then returns
        /// the first returnval text or an empty string.
        /// </summary>
        public string IMachine_deleteConfig(string machine, string[] mediums)
        {
            // Example: mediums {m1, m2} yields <media>m1</media><media>m2</media>; an empty array
            // leaves extramediums empty, so the request carries only _this. A null array makes the
            // foreach throw a NullReferenceException before anything is sent.
            string extramediums = string.Empty;
            foreach (string medium in mediums)
            {
                // Each medium is escaped on its own, so the element tags stay literal while
                // characters such as & inside a reference are encoded.
                extramediums = extramediums + "<media>" + SecurityElement.Escape(medium) + "</media>";
            }

            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_deleteConfig",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                        "<vir:IMachine_deleteConfig>" +
                         "<_this>" + machine + "</_this>" +
                          extramediums +
                          "</vir:IMachine_deleteConfig>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Sends the new name, escaped, as the machine's name; nothing is read back.
        /// </summary>
        public void IMachine_setName(string machine, string vmname)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_setName",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_setName>" +
                             "<_this>" + machine + "</_this>" +
                             "<name>" + SecurityElement.Escape(vmname) + "</name>" +
                          "</vir:IMachine_setName>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);
        }

        /// <summary>
        /// The clipboard mode goes in as escaped caller text, so it must already be the form the
        /// service accepts for clipboardMode; no value is read back.
        /// </summary>
        public void IMachine_setClipboardMode(string machine, string clipboardMode)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_setClipboardMode",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_setClipboardMode>" +
                              "<_this>" + machine + "</_this>" +
                              "<clipboardMode>" + SecurityElement.Escape(clipboardMode) + "</clipboardMode>" +
                          "</vir:IMachine_setClipboardMode>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);
        }

        /// <summary>
        /// Returns the audio-adapter reference that IAudioAdapter_setEnabled takes as audioAdapter,
        /// or an empty string when the reply has none.
        /// </summary>
        public string IMachine_getAudioAdapter(string machine)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_getAudioAdapter",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_getAudioAdapter>" +
                             "<_this>" + machine + "</_this>" +
                          "</vir:IMachine_getAudioAdapter>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// The int slot is concatenated through its ToString, so id 0 becomes
        /// &lt;slot&gt;0&lt;/slot&gt;; the returned reference is the kind the INetworkAdapter
        /// methods take, and an empty string means none came back.
        /// </summary>
        public string IMachine_getNetworkAdapter(string machine, int id)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_getNetworkAdapter",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_getNetworkAdapter>" +
                          "<_this>" + machine + "</_this>" +
                              "<slot>" + id + "</slot>" +
                          "</vir:IMachine_getNetworkAdapter>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Turns each returnval into an Attachment holding the text of its medium and type child
        /// elements, in reply order, or returns an empty array when the reply has none.
        /// </summary>
        public Attachment[] IMachine_getMediumAttachments(string machine)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_getMediumAttachments",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_getMediumAttachments>" +
                             "<_this>" + machine + "</_this>" +
                          "</vir:IMachine_getMediumAttachments>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return new Attachment[] { };
            }

            // One Attachment per returnval, so the array length equals the match count even when
            // some entries lack the expected children.
            Attachment[] attachments = new Attachment[result.Count];

            for (int i = 0; i < result.Count; i++)
            {
                // Both fields start empty, so a returnval with no medium child, for instance,
                // yields an Attachment whose Medium is an empty string.
                string medium = "";
                string type = "";
                // Only direct children are examined; when a name occurs twice, the later child
                // wins because each match overwrites the variable. Example: children medium=M1,
                // type=T, medium=M2 give Medium M2 and Type T.
                foreach (XmlNode node in result[i].ChildNodes)
                {
                    if (node.Name.Equals("medium"))
                    {
                        medium = node.InnerText;
                    }
                    if (node.Name.Equals("type"))
                    {
                        type = node.InnerText;
                    }
                }

                attachments[i] = new Attachment()
                {
                    Medium = medium,
                    Type = type
                };
            }

            return attachments;
        }

        /// <summary>
        /// Reduces each returnval to the text of its name child, keeping reply order; other
        /// children are ignored and an entry without a name child becomes an empty string.
        /// </summary>
        public string[] IMachine_getSharedFolders(string machine)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_getSharedFolders",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_getSharedFolders>" +
                              "<_this>" + machine + "</_this>" +
                          "</vir:IMachine_getSharedFolders>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return new string[] { };
            }

            string[] folderNames = new string[result.Count];

            for (int i = 0; i < result.Count; i++)
            {
                string folderName = "";
                foreach (XmlNode node in result[i].ChildNodes)
                {
                    if (node.Name.Equals("name"))
                    {
                        folderName = node.InnerText;
                    }
                }

                folderNames[i] = folderName;
            }

            return folderNames;
        }

        /// <summary>
        /// Sends the folder name escaped and reads nothing back; a name the server rejects surfaces
        /// only if it answers with an error status.
        /// </summary>
        public void IMachine_removeSharedFolder(string machine, string name)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_removeSharedFolder",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_removeSharedFolder>" +
                          "<_this>" + machine + "</_this>" +
                              "<name>" + SecurityElement.Escape(name) + "</name>" +
                          "</vir:IMachine_removeSharedFolder>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);
        }

        /// <summary>
        /// Sends the folder name and host path escaped, and the two flags lowercased, so writeable
        /// true is sent as &lt;writable&gt;true&lt;/writable&gt; and automount false as
        /// &lt;automount&gt;false&lt;/automount&gt;.
        /// </summary>
        public void IMachine_createSharedFolder(string machine, string name, string path, bool writeable, bool automount)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_createSharedFolder",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_createSharedFolder>" +
                             "<_this>" + machine + "</_this>" +
                              "<name>" + SecurityElement.Escape(name) + "</name>" +
                              "<hostPath>" + SecurityElement.Escape(path) + "</hostPath>" +
                              "<writable>" + writeable.ToString().ToLower() + "</writable>" +
                             "<automount>" + automount.ToString().ToLower() + "</automount>" +
                          "</vir:IMachine_createSharedFolder>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);
        }

        /// <summary>
        /// Adds a controller under the escaped name with connectionType fixed at 2, and returns the
        /// first returnval text or an empty string; callers cannot pick another connection type
        /// here.
        /// </summary>
        public string IMachine_addStorageController(string machine, string name)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_addStorageController",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_addStorageController>" +
                              "<_this>" + machine + "</_this>" +
                              "<name>" + SecurityElement.Escape(name) + "</name>" +
                              "<connectionType>2</connectionType>" +
                          "</vir:IMachine_addStorageController>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Sends the controller name, port and medium reference escaped, with device fixed at 0 and
        /// type chosen by isDVD (true 2, false 3), the same mapping as aDeviceTypeType in
        /// IVirtualBox_createMedium. port is a string, so a port of 1 is sent as the text 1.
        /// Returns the first returnval text or an empty string.
        /// </summary>
        public string IMachine_attachDevice(string machine, string name, bool isDVD, string medium, string port)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_attachDevice",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_attachDevice>" +
                             "<_this>" + machine + "</_this>" +
                             "<name>" + SecurityElement.Escape(name) + "</name>" +
                              "<controllerPort>" + SecurityElement.Escape(port) + "</controllerPort>" +
                             "<device>0</device>" +
                             "<type>" + (isDVD ? "2" : "3") + "</type>" +
                              "<medium>" + SecurityElement.Escape(medium) + "</medium>" +
                          "</vir:IMachine_attachDevice>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Builds the same name, controllerPort and fixed device 0 elements as
        /// IMachine_attachDevice, plus force true. Returns the first returnval text or an empty
        /// string.
        /// </summary>
        public string IMachine_unmountMedium(string machine, string name, string port)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMachine_unmountMedium",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMachine_unmountMedium>" +
                             "<_this>" + machine + "</_this>" +
                              "<name>" + SecurityElement.Escape(name) + "</name>" +
                              "<controllerPort>" + SecurityElement.Escape(port) + "</controllerPort>" +
                             "<device>0</device>" +
                              "<force>true</force>" +
                          "</vir:IMachine_unmountMedium>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Returns the medium's location text, or an empty string when the reply has none.
        /// </summary>
        public string IMedium_getLocation(string medium)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMedium_getLocation",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMedium_getLocation>" +
                          "<_this>" + medium + "</_this>" +
                          "</vir:IMedium_getLocation>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Sends fixed logicalSize and variant values, so every base storage requested here uses
        /// the same settings and callers cannot choose them. Returns the first returnval text or an
        /// empty string; the call does not wait on anything that text refers to.
        /// </summary>
        public string IMedium_createBaseStorage(string medium)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMedium_createBaseStorage",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMedium_createBaseStorage>" +
                          "<_this>" + medium + "</_this>" +
                              "<logicalSize>53687091200</logicalSize>" +
                              "<variant>5</variant>" +
                          "</vir:IMedium_createBaseStorage>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Returns the format's id text, or an empty string; mediumFormat is a reference of the
        /// kind ISystemProperties_getMediumFormats lists.
        /// </summary>
        public string IMediumFormat_getId(string mediumFormat)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMediumFormat_getId",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMediumFormat_getId>" +
                          "<_this>" + mediumFormat + "</_this>" +
                          "</vir:IMediumFormat_getId>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Returns the format's name text, or an empty string when the reply lacks returnval.
        /// </summary>
        public string IMediumFormat_getName(string mediumFormat)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IMediumFormat_getName",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IMediumFormat_getName>" +
                          "<_this>" + mediumFormat + "</_this>" +
                          "</vir:IMediumFormat_getName>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// enabled is lowercased, so true is sent as true rather than True; no value is read back.
        /// </summary>
        public void INetworkAdapter_setEnabled(string networkAdapter, bool enabled)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "INetworkAdapter_setEnabled",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:INetworkAdapter_setEnabled>" +
                              "<_this>" + networkAdapter + "</_this>" +
                              "<enabled>" + enabled.ToString().ToLower() + "</enabled>" +
                          "</vir:INetworkAdapter_setEnabled>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);
        }

        /// <summary>
        /// The attachment type is escaped caller text sent as is; nothing is read back, so a value
        /// the server rejects shows only as a VirtualBoxException.
        /// </summary>
        public void INetworkAdapter_setAttachmentType(string networkAdapter, string type)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "INetworkAdapter_setAttachmentType",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:INetworkAdapter_setAttachmentType>" +
                              "<_this>" + networkAdapter + "</_this>" +
                              "<attachmentType>" + SecurityElement.Escape(type) + "</attachmentType>" +
                          "</vir:INetworkAdapter_setAttachmentType>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);
        }

        /// <summary>
        /// Sends the host-only interface name escaped; a name read through
        /// IHostNetworkInterface_getName is already decoded text, so escaping it here encodes it
        /// once for the wire and the server sees the original name.
        /// </summary>
        public void INetworkAdapter_setHostOnlyInterface(string networkAdapter, string hostInterfaceName)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "INetworkAdapter_setHostOnlyInterface",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:INetworkAdapter_setHostOnlyInterface>" +
                              "<_this>" + networkAdapter + "</_this>" +
                              "<hostOnlyInterface>" + SecurityElement.Escape(hostInterfaceName) + "</hostOnlyInterface>" +
                          "</vir:INetworkAdapter_setHostOnlyInterface>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);
        }

        /// <summary>
        /// Same form as INetworkAdapter_setHostOnlyInterface, but the escaped name fills the
        /// bridgedInterface element.
        /// </summary>
        public void INetworkAdapter_setBridgedInterface(string networkAdapter, string interfaceName)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "INetworkAdapter_setBridgedInterface",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:INetworkAdapter_setBridgedInterface>" +
                              "<_this>" + networkAdapter + "</_this>" +
                              "<bridgedInterface>" + SecurityElement.Escape(interfaceName) + "</bridgedInterface>" +
                          "</vir:INetworkAdapter_setBridgedInterface>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);
        }

        /// <summary>
        /// Same boolean handling as INetworkAdapter_setEnabled, applied to the audio-adapter
        /// reference that IMachine_getAudioAdapter returns.
        /// </summary>
        public void IAudioAdapter_setEnabled(string audioAdapter, bool enabled)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IAudioAdapter_setEnabled",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IAudioAdapter_setEnabled>" +
                              "<_this>" + audioAdapter + "</_this>" +
                              "<enabled>" + enabled.ToString().ToLower() + "</enabled>" +
                          "</vir:IAudioAdapter_setEnabled>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);
        }

        /// <summary>
        /// Returns the console reference of the session, the kind the IConsole methods take as
        /// console, or an empty string.
        /// </summary>
        public string ISession_getConsole(string session)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "ISession_getConsole",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:ISession_getConsole>" +
                          "<_this>" + session + "</_this>" +
                          "</vir:ISession_getConsole>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Sends only the session reference; the reply isn't read, so a refused unlock appears only
        /// as a VirtualBoxException.
        /// </summary>
        public void ISession_unlockMachine(string session)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "ISession_unlockMachine",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:ISession_unlockMachine>" +
                              "<_this>" + session + "</_this>" +
                          "</vir:ISession_unlockMachine>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);
        }

        /// <summary>
        /// Returns the machine reference held by the session, or an empty string when the reply has
        /// none.
        /// </summary>
        public string ISession_getMachine(string session)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "ISession_getMachine",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:ISession_getMachine>" +
                             "<_this>" + session + "</_this>" +
                          "</vir:ISession_getMachine>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Returns the snapshot's id text, or an empty string, for a snapshot reference such as
        /// IMachine_findSnapshot returns.
        /// </summary>
        public string ISnapshot_getId(string shot)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "ISnapshot_getId",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:ISnapshot_getId>" +
                          "<_this>" + shot + "</_this>" +
                          "</vir:ISnapshot_getId>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Returns the machine reference reached from the console, or an empty string.
        /// </summary>
        public string IConsole_getMachine(string console)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IConsole_getMachine",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IConsole_getMachine>" +
                          "<_this>" + console + "</_this>" +
                          "</vir:IConsole_getMachine>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Returns the display reference that IDisplay_setVideoModeHint takes as display, or an
        /// empty string.
        /// </summary>
        public string IConsole_getDisplay(string console)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IConsole_getDisplay",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IConsole_getDisplay>" +
                              "<_this>" + console + "</_this>" +
                          "</vir:IConsole_getDisplay>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Returns the guest reference that the IGuest methods take as guest, or an empty string.
        /// </summary>
        public string IConsole_getGuest(string console)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IConsole_getGuest",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IConsole_getGuest>" +
                              "<_this>" + console + "</_this>" +
                          "</vir:IConsole_getGuest>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Returns the first returnval text of the power-down reply, or an empty string; nothing
        /// here waits on anything it refers to.
        /// </summary>
        public string IConsole_powerDown(string console)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IConsole_powerDown",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IConsole_powerDown>" +
                            "<_this>" + console + "</_this>" +
                          "</vir:IConsole_powerDown>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Every int is concatenated through ToString and both booleans are lowercased, so display
        /// 0, enabled true, width 1280, height 720 and 32 bits per pixel become
        /// &lt;display&gt;0&lt;/display&gt;, &lt;enabled&gt;true&lt;/enabled&gt;,
        /// &lt;width&gt;1280&lt;/width&gt;, &lt;height&gt;720&lt;/height&gt; and
        /// &lt;bitsPerPixel&gt;32&lt;/bitsPerPixel&gt;. No value is read back.
        /// </summary>
        public void IDisplay_setVideoModeHint(string display, int displayNumber, bool enabled, bool changeOrigin, int originX, int originY, int width, int height, int bitsperpixel)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IDisplay_setVideoModeHint",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IDisplay_setVideoModeHint>" +
                          "<_this>" + display + "</_this>" +
                              "<display>" + displayNumber + "</display>" +
                              "<enabled>" + enabled.ToString().ToLower() + "</enabled>" +
                              "<changeOrigin>" + changeOrigin.ToString().ToLower() + "</changeOrigin>" +
                              "<originX>" + originX + "</originX>" +
                              "<originY>" + originY + "</originY>" +
                              "<width>" + width + "</width>" +
                              "<height>" + height + "</height>" +
                              "<bitsPerPixel>" + bitsperpixel + "</bitsPerPixel>" +
                          "</vir:IDisplay_setVideoModeHint>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);
        }

        /// <summary>
        /// Sends level as an int and parses the first returnval with Convert.ToBoolean, which
        /// accepts true or false in any letter case; other text throws a FormatException, and a
        /// missing returnval reads as false.
        /// </summary>
        public bool IGuest_getAdditionsStatus(string guest, int level)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IGuest_getAdditionsStatus",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IGuest_getAdditionsStatus>" +
                          "<_this>" + guest + "</_this>" +
                              "<level>" + level + "</level>" +
                          "</vir:IGuest_getAdditionsStatus>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return false;
            }

            return Convert.ToBoolean(result[0].InnerText);
        }

        /// <summary>
        /// Sends the user and password escaped, with domain and sessionName left empty, and returns
        /// the guest-session reference, or an empty string when the reply has none.
        /// </summary>
        public string IGuest_createSession(string guest, string user, string password)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IGuest_createSession",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IGuest_createSession>" +
                            "<_this>" + guest + "</_this>" +
                              "<user>" + SecurityElement.Escape(user) + "</user>" +
                              "<password>" + SecurityElement.Escape(password) + "</password>" +
                             "<domain></domain>" +
                             "<sessionName></sessionName>" +
                          "</vir:IGuest_createSession>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Sends fixed waitFor and timeoutMS values, so every call makes the same wait request; the
        /// reply isn't read.
        /// </summary>
        public void IGuestSession_waitFor(string guestSession)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IGuestSession_waitFor",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IGuestSession_waitFor>" +
                              "<_this>" + guestSession + "</_this>" +
                              "<waitFor>1</waitFor>" +
                              "<timeoutMS>0</timeoutMS>" +
                          "</vir:IGuestSession_waitFor>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);
        }

        /// <summary>
        /// Starts a process from the escaped executable path and escaped arguments, which travel as
        /// one string. environmentChanges, flags and timeoutMS are fixed, so callers cannot vary
        /// them. Returns the process reference, the kind IProcess_waitFor and IProcess_read take,
        /// or an empty string.
        /// </summary>
        public string IGuestSession_processCreate(string guestSession, string file, string arguments)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IGuestSession_processCreate",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                           "<vir:IGuestSession_processCreate>" +
                               "<_this>" + guestSession + "</_this>" +
                              "<executable>" + SecurityElement.Escape(file) + "</executable>" +
                              "<arguments>" + SecurityElement.Escape(arguments) + "</arguments>" +
                              "<environmentChanges>VAR=VALUE</environmentChanges>" +
                              "<flags>1</flags>" +
                              "<timeoutMS>0</timeoutMS>" +
                          "</vir:IGuestSession_processCreate>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Sends fixed waitFor and timeoutMS values for the process reference; the reply isn't
        /// read, so the method returns as soon as the server answers.
        /// </summary>
        public void IProcess_waitFor(string process)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IProcess_waitFor",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IProcess_waitFor>" +
                             "<_this>" + process + "</_this>" +
                             "<waitFor>4</waitFor>" +
                              "<timeoutMS>0</timeoutMS>" +
                          "</vir:IProcess_waitFor>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);
        }

        /// <summary>
        /// Sends fixed handle, toRead and timeoutMS values and returns the first returnval text as
        /// the reply holds it, or an empty string.
        /// </summary>
        public string IProcess_read(string process)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IProcess_read",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IProcess_read>" +
                          "<_this>" + process + "</_this>" +
                              "<handle>1</handle>" +
                             "<toRead>100</toRead>" +
                              "<timeoutMS>0</timeoutMS>" +
                          "</vir:IProcess_read>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return string.Empty;
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Parses the first returnval with Convert.ToBoolean; a missing returnval reads as true, so
        /// a loop waiting on this result ends instead of polling forever when the reply lacks a
        /// value.
        /// </summary>
        public bool IProgress_getCompleted(string progress)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IProgress_getCompleted",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IProgress_getCompleted>" +
                              "<_this>" + progress + "</_this>" +
                          "</vir:IProgress_getCompleted>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return true;
            }

            return Convert.ToBoolean(result[0].InnerText);
        }

        /// <summary>
        /// A missing returnval reads as true here as well, so a reply without a value reports the
        /// progress as canceled just as IProgress_getCompleted reports it as completed.
        /// </summary>
        public bool IProgress_getCanceled(string progress)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IProgress_getCanceled",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IProgress_getCanceled>" +
                              "<_this>" + progress + "</_this>" +
                          "</vir:IProgress_getCanceled>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return true;
            }

            return Convert.ToBoolean(result[0].InnerText);
        }

        /// <summary>
        /// Returns the percent as reply text, with 100 as the fallback, in line with
        /// IProgress_getCompleted treating a missing value as done; a caller that converts the text
        /// must handle the fallback and real values alike.
        /// </summary>
        public string IProgress_getPercent(string progress)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IProgress_getPercent",
                ContentXml =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:vir=\"http://www.virtualbox.org/\">" +
                       "<soapenv:Header/>" +
                       "<soapenv:Body>" +
                          "<vir:IProgress_getPercent>" +
                              "<_this>" + progress + "</_this>" +
                          "</vir:IProgress_getPercent>" +
                       "</soapenv:Body>" +
                    "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList result = doc.GetElementsByTagName("returnval");

            if (result.Count == 0)
            {
                return "100";
            }

            return result[0].InnerText;
        }

        /// <summary>
        /// Sends only the progress reference; no value is read back.
        /// </summary>
        public void IProgress_cancel(string progress)
        {
            SoapMessage soapMessage = new SoapMessage()
            {
                Uri = url,
                SoapAction = "IProgress_cancel",
                ContentXml =
                        "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                        " xmlns:vir=\"http://www.virtualbox.org/\">" +
                           "<soapenv:Header/>" +
                           "<soapenv:Body>" +
                              "<vir:IProgress_cancel>" +
                              "<_this>" + progress + "</_this>" +
                              "</vir:IProgress_cancel>" +
                           "</soapenv:Body>" +
                        "</soapenv:Envelope>"
            };

            string response = SendSoapMessage(soapMessage);
        }

        /// <summary>
        /// Performs the HTTP exchange for one envelope and returns the reply body as a string. HTTP
        /// errors become VirtualBoxException, so callers handle one exception type for remote
        /// failures; the request is built fresh by CreateRequest on each attempt.
        /// </summary>
        private string SendSoapMessage(SoapMessage soapMessage)
        {
            try
            {
                // CreateRequest has already written the body; GetResponse sends it and waits. An
                // error status such as 500 makes GetResponse throw a WebException instead of
                // returning, which is how a SOAP fault reaches the catch below. The using block
                // closes the response stream once the text is read.
                using (Stream responseStream = CreateRequest(soapMessage).GetResponse().GetResponseStream())
                {

                    // The body is decoded as UTF-8 whatever charset the reply headers name,
                    // matching the UTF-8 used for requests.
                    StreamReader sr = new StreamReader(responseStream, Encoding.UTF8);
                    return sr.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                // A Response on the WebException means the server answered with an error status;
                // its body, such as a SOAP fault document, becomes the exception message and the
                // WebException is kept as the inner exception. Without one, for example when no
                // connection could be made, only ex.Message is kept.
                if (ex.Response != null)
                {
                    // The using closes the error response stream after the body is read, even
                    // though the throw leaves the block.
                    using (Stream responseStream = ex.Response.GetResponseStream())
                        throw new VirtualBoxException(new StreamReader(responseStream, Encoding.UTF8).ReadToEnd(), ex);
                }
                else
                    throw new VirtualBoxException(ex.Message);
            }
            catch (ObjectDisposedException)
            {
                // ObjectDisposedException leads to resending the same message: the recursive call
                // goes through CreateRequest again, so each attempt gets a new WebRequest and a
                // freshly written body.
                return SendSoapMessage(soapMessage);
            }
        }

        /// <summary>
        /// Creates and prepares a POST request for the message, writing the UTF-8 body before
        /// returning; GetResponse in SendSoapMessage then completes the exchange. The step order
        /// follows WebRequest's rules: length, headers and method must be set before
        /// GetRequestStream is called.
        /// </summary>
        private WebRequest CreateRequest(SoapMessage soapMessage)
        {
            // The body is encoded once, so its byte count and its bytes come from the same array.
            byte[] data = Encoding.UTF8.GetBytes(soapMessage.ContentXml);

            // WebRequest.Create picks the request type from the URI scheme; for http or https it
            // is an HttpWebRequest, which supports the POST body and headers set below.
            WebRequest request = WebRequest.Create(soapMessage.Uri);
            // text/xml with a utf-8 charset is the SOAP 1.1 content type, and the charset matches
            // the encoding used for data.
            request.ContentType = "text/xml;charset=utf-8";
            // ContentLength counts bytes, not characters: an envelope of 500 ASCII characters plus
            // one é has 501 characters but 502 UTF-8 bytes, and 502 must be sent.
            request.ContentLength = data.Length;
            // The header value is the operation name held in SoapAction, sent as given.
            request.Headers.Add("SOAPAction", soapMessage.SoapAction);
            // The method has to be POST before GetRequestStream: asking for a body stream under
            // the default GET method makes that call throw a ProtocolViolationException.
            request.Method = "POST";

            // GetRequestStream opens the connection, and the whole array is written in one call,
            // so the bytes sent match ContentLength exactly.
            Stream requestStream = request.GetRequestStream();
            requestStream.Write(data, 0, data.Length);

            // The request leaves here with its body written but no response fetched; calling
            // GetResponse on it is what sends and receives.
            return request;
        }
    }
}
