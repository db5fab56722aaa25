using System.IO;
using Velderen.Common.FileSystem;
using Velderen.Communications;
using Velderen.LORVENIA.Common;

namespace Velderen.LORVENIA.Windows.AgentService
{
    /// <summary>
    /// The listener CommunicationService finds in the agent: writes each file that reaches an endpoint,
    /// whole or chunk by chunk, into the upload folder of the endpoint's binding, with its file action.
    /// </summary>
    public class DicomListener : IDicomListener
    {
        public void OnMessageReceived(object sender, MessageReceivedEventArgs args)
        {
            Binding binding = ((MessagingManager)sender).LocalBinding;
            IMessage message = args.Message;
            byte[] body = (byte[])message.Body;
            ChunkInfo chunk = message.ChunkInfo;

            Directory.CreateDirectory(binding.UploadPath);
            string part = Path.Combine(binding.UploadPath, (chunk.IsChunk ? chunk.CorrelationId : message.MessageId).ToString("N") + ".part");
            using (FileStream stream = new FileStream(part, chunk.ChunkOffset == 0 ? FileMode.Create : FileMode.Open))
            {
                stream.Position = chunk.ChunkOffset;
                stream.Write(body, 0, body.Length);
            }
            if (!chunk.IsChunk || chunk.ChunkOffset + body.Length == chunk.TotalSize)
                FileSystemHelper.MoveFile(part, Path.Combine(binding.UploadPath, Path.GetFileName(message.FileName)), binding.FileAction);
        }

        public void Refresh()
        {
        }
    }
}
