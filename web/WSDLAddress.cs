using System;
using System.Web.Services.Description;

public class WSDLAddress : SoapExtensionReflector
{
    //  The CLR WSDL.EXE utility invokes the ReflectMethod method.
    public override void ReflectMethod()
    {
        //  The inserted elements only appear once in the WSDL document.
        if (!m_isFirstTime)
        {
            return;
        }

        // The flag is cleared before any work, so a later failure in this call is not retried on
        // the next method reflected by this instance.
        m_isFirstTime = false;

        //  ReflectionContext contains a SOAP port, which defines the message exchange.
        //  This port allows extensibility when exposed as a ServiceDescription object.
        SoapAddressBinding soapAddress =
            this.ReflectionContext.Port.Extensions.Find(typeof(SoapAddressBinding))
                as SoapAddressBinding;
        // A missing key yields null and leaves that part of the original address unchanged.
        string host = System.Configuration.ConfigurationSettings.AppSettings["WebServiceHost"];
        string port = System.Configuration.ConfigurationSettings.AppSettings["WebServicePort"];

        //  Use a UriBuilder because it is not legal to assign null or empty strings
        //  to the name/value pairs of the SoapAddressBinding.Location property.
        UriBuilder SOAPAddress = new UriBuilder(soapAddress.Location);

        //  The value of host extracted from appSettings in Web.config.
        if (host != null)
        {
            SOAPAddress.Host = host;
        }

        //  The value of port extracted from appSettings in Web.config.
        if (port != null)
        {
            // int.Parse throws FormatException on a non-numeric setting, so a malformed
            // WebServicePort stops generation of the description instead of keeping the original
            // port.
            SOAPAddress.Port = int.Parse(port);
        }

        //  The SOAP address now contains host and port information.
        soapAddress.Location = SOAPAddress.Uri.AbsoluteUri;
    }

    /// <summary>
    /// The flag is per instance, so "once" holds only within one reflector object.
    /// </summary>
    private bool m_isFirstTime = true;
}
