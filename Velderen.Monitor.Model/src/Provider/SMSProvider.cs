using Velderen.Common.Logging;
using Velderen.Monitor.Model.NetfunService;
using Velderen.Monitor.Model.Properties;

namespace Velderen.Monitor.Model.Provider
{
    /// <summary>
    /// Sends SMS notifications through the SMS gateway's web service, at the address of the
    /// setting Velderen_Monitor_Model_NetfunService_smsService.
    /// </summary>
    public class SMSProvider
    {
        public void SendMessage(string number, string text)
        {
            using (smsService service = new smsService())
            {
                service.Url = Settings.Default.Velderen_Monitor_Model_NetfunService_smsService;
                string answer = service.sendSms(number, text);
                Logger.WriteInfo("SMS to {0} sent: {1}", number, answer);
            }
        }
    }
}
