using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Velderen.Communications.Helpers
{
    public static class JsonHelper
    {
        /// <summary>
        /// The header of a message as JSON: everything but the body, with the properties as an object.
        /// </summary>
        public static string DicomMessageToJson(IMessage message)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            foreach (string key in message.Properties.AllKeys)
            {
                properties[key] = message.Properties[key];
            }
            return JsonConvert.SerializeObject(new
            {
                message.MessageId,
                message.CorrelatedId,
                message.FileName,
                message.Compressed,
                message.Sender,
                message.Recipient,
                message.ChunkInfo,
                Properties = properties
            });
        }
    }
}
