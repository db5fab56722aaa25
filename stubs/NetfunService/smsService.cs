// Stand-in for the SMS gateway's SOAP web-reference proxy (NetfunService.smsService): the gateway's
// WSDL is not in the repo, so this client offers the one call the monitor makes, posting the number
// and the text as a SOAP request to Url (SMSProvider sets it from the monitor's settings).
using System.Web.Services;
using System.Web.Services.Protocols;

namespace Velderen.Monitor.Model.NetfunService
{
    [WebServiceBinding(Name = "smsServiceSoap", Namespace = "urn:smsService")]
    public class smsService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Sends one text message; returns the gateway's answer.
        /// </summary>
        [SoapDocumentMethod("urn:smsService/sendSms", RequestNamespace = "urn:smsService", ResponseNamespace = "urn:smsService",
            Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string sendSms(string number, string text)
        {
            object[] results = Invoke("sendSms", new object[] { number, text });
            return (string)results[0];
        }
    }
}
