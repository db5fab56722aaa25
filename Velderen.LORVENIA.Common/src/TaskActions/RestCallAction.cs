/*
 * Calls a REST endpoint with WebClient as a scheduled action and writes the response body to the
 * console. FireAction requires Url and defaults Method to GET. It sends Payload as a JSON POST
 * only when Method is POST in any letter case; every other method value results in a GET. A
 * missing Url throws before any request, while request failures are logged with the url, method
 * and payload and are not rethrown.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Velderen.Common.Logging;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [Velderen.TaskScheduler.Reflection.ActionType(Id = "RestCallAction", Name = "Esegue una chiamata REST ad un servizio")]
    public class RestCallAction : Velderen.TaskScheduler.Interfaces.IActionHandler
    {
        [Velderen.TaskScheduler.Reflection.ActionProperty]
        public String Url { get; set; }
        [Velderen.TaskScheduler.Reflection.ActionProperty]
        public String Method { get; set; }
        [Velderen.TaskScheduler.Reflection.ActionProperty]
        public String Payload { get; set; }

        public void FireAction(Velderen.TaskScheduler.Actions.ActionContext context)
        {
            if (context.Properties.ContainsKey("Url") && context.Properties["Url"] != null)
            {
                Url = context.Properties["Url"].ToString();
            }
            else
            {
                Logger.WriteInfo("URL mancante obbligatorio");
                throw new Exception("URL mancante obbligatorio nel metodo RestCallAction");
            }

            if (context.Properties.ContainsKey("Method") && context.Properties["Method"] != null)
            {
                Method = context.Properties["Method"].ToString();
            }
            else
            {
                Method = "GET";
            }

            if (context.Properties.ContainsKey("Payload") && context.Properties["Payload"] != null)
                Payload = context.Properties["Payload"].ToString();

            try
            {
                if (Method.ToUpper() == "POST")
                {
                    SendDataPOST(Url, Payload);
                }
                else
                {
                    SendDataGET(Url);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteInfo("Errore in esecuzione query: " + ex.Message);
                Logger.WriteInfo("Url: " + Url);
                Logger.WriteInfo("Method: " + Method);
                Logger.WriteInfo("Payload: " + (Payload ?? " [EMPTY] "));
                Logger.WriteError(ex);
            }
        }

        /// <summary>
        /// WebClient throws WebException on a non-success status; FireAction catches it and logs
        /// it.
        /// </summary>
        public void SendDataPOST(string url, string payload)
        {
            WebClient wc = new WebClient();
            wc.Headers[HttpRequestHeader.ContentType] = "application/json";
            // UploadString sends the payload with the POST method and returns the response body as
            // a string.
            string HtmlResult = wc.UploadString(url, payload);
            if (HtmlResult != null)
                Console.Out.WriteLine(HtmlResult);
        }

        public void SendDataGET(string url)
        {
            WebClient wc = new WebClient();
            wc.Headers[HttpRequestHeader.ContentType] = "application/json";
            string HtmlResult = wc.DownloadString(url);
            if (HtmlResult != null) Console.Out.WriteLine(HtmlResult);
        }
    }
}
