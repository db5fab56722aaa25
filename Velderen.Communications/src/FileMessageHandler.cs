/*
 * Passes serialized messages through a folder on disk. Send writes a message, or just its body, as
 * a file in the binding's folder. Listen first drains files already there and then reacts to
 * watcher events, while Receive polls for one file. Readers claim a file by its path in
 * _processingFiles under lock(this), which keeps the watcher callback, Listen and Receive from
 * handling the same file at once, and each reader releases its claim when done. A file that
 * deserializes without an exception is deleted afterwards. Initialize sets the filter and
 * subfolder mode that LookForFile and the watcher use, so it has to run before Listen.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Velderen.Common.FileSystem;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Velderen.Common.Logging;



namespace Velderen.Communications
{
    class FileMessageHandler : IMessageHandler
    {
        protected bool _lookInSubdirs = false;
        protected string _filter = "*";
        protected FileSystemWatch fsw = null;
        /// <summary>
        /// Paths currently claimed by a reader. Every access is under lock(this), and whoever takes
        /// a claim removes it in a finally block.
        /// </summary>
        protected StringCollection _processingFiles = new System.Collections.Specialized.StringCollection();
        private static HandlerCapabilites _capabilities;   

        static FileMessageHandler()
        {
            _capabilities = new HandlerCapabilites();
            // One instance is shared by all handlers and reports no size limit on messages.
            _capabilities.MaxMessageSize = long.MaxValue;
        }

        #region IMessageHandler Members

        public bool Send(Binding binding, IMessage message)
        {
            // Throws ApplicationException when the folder is missing; the folder is never created
            // here.
            EnsureFolder(binding);
            // The name is changed on the caller's message object before serialization, so a
            // wrapped message carries the new name. An empty name becomes a GUID plus .bin, and a
            // path such as C:\out\a.dat is cut to a.dat so the file is written into
            // binding.Address.
            if (String.IsNullOrEmpty(message.FileName))
            {
                message.FileName = string.Format("{0}.bin", Guid.NewGuid().ToString());
            }
            else
            {
                FileInfo fileInfo = new FileInfo(message.FileName);
                message.FileName = fileInfo.Name;
                
            }

            // An unwrapped message with a byte[] body is written as-is. Any other body, and any
            // wrapped message, goes through BinaryFormatter.
            byte[] data = message.Body as byte[];
            MemoryStream ms = new MemoryStream();
            IFormatter formatter = new BinaryFormatter();
            if (binding.WrapMessage)
            {
                // Wrapping serializes the whole IMessage, which is the form that OnFileChanged and
                // Receive expect when they cast the result to IMessage.
                formatter.Serialize(ms, message);                
                data = ms.ToArray();
            }
            else
            {
                if(data == null)
                {
                    formatter.Serialize(ms, message.Body);
                    data = ms.ToArray();
                }
            }
            // Each chunk of a file gets a file of its own, so no chunk overwrites one not yet read.
            string path = System.IO.Path.Combine(binding.Address, binding.WrapMessage && message.ChunkInfo.IsChunk ? message.MessageId + "_" + message.FileName : message.FileName);
            // WriteAllBytes replaces a file with the same name. Two unchunked messages with one
            // FileName therefore leave only the later one if the first has not been read yet.
            File.WriteAllBytes(path, data);
            // Failures reach the caller as exceptions, so the method returns true whenever it
            // completes.
            return true;
        }

        static void EnsureFolder(Binding binding)
        {
            if (!System.IO.Directory.Exists(binding.Address))
            {
                throw new ApplicationException(string.Format("Directory not found: {0}",binding.Address));
            }
        }

        /// <summary>
        /// Runs synchronously. Files present now are handled one by one on the calling thread
        /// before the watcher is created.
        /// </summary>
        public void Listen(Binding binding)
        {
            // Look for unprocessed files in the folder
            for (string file = LookForFile(binding.Address); file != null; file = LookForFile(binding.Address))
            {
                // The finally releases each claim even when handling throws. The exception then
                // ends Listen, so the watcher is not started and the failed file stays in the
                // folder.
                try
                {
                    OnFileChanged(file);
                }
                finally
                {
                    lock (this) _processingFiles.Remove(file);
                }
            }
            // enter listen mode waiting for files
            Logger.Write("FileMessageHandler - Starting Listening on folder {0}",binding.Address);                        
            // Create the FileSystemWatch object
            fsw = FileWatchFactory.CreateFileSystemWatch(binding.Address, _filter, _lookInSubdirs);
            fsw.EventFired += new FileChangedHandler(OnFileEventFired);
            fsw.Enabled = true;            
        }

        /// <summary>
        /// Raised by the watcher. A path already in _processingFiles makes the call return at once,
        /// which drops repeated events for the same file.
        /// </summary>
        void OnFileEventFired(object sender, FileEventArgs args)
        {
            // Add the file to being processed if not already            
            lock (this)
            {
                if (!_processingFiles.Contains(args.FileName))
                {
                    _processingFiles.Add(args.FileName);
                }
                else
                    return;
            }
            // A file still being written can't be read yet; Linux reports no event when its writer
            // closes it, so the read is tried again for up to 5 s. The file is released either way.
            try
            {
                // attempt runs from 0 to 50, so a file gets up to 51 reads with 100 ms pauses
                // between them. The filter turns false on the failure at attempt 50, once the file
                // is gone, or for any other exception type, and the exception then leaves this
                // method after the finally.
                for (int attempt = 0; ; attempt++)
                {
                    try
                    {
                        OnFileChanged(args.FileName);
                        break;
                    }
                    catch (Exception ex) when ((ex is IOException || ex is SerializationException) && attempt < 50 && File.Exists(args.FileName))
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            finally
            {
                lock (this) _processingFiles.Remove(args.FileName);
            }
        }

        /// <summary>
        /// Deserializes with the formatter from MessageBinder and raises MessageReceived on the
        /// calling thread before the file is deleted. Content that is not an IMessage raises no
        /// event but is still deleted. An exception from reading or from a handler skips the
        /// deletion and leaves the file in place.
        /// </summary>
        private void OnFileChanged(string path)
        {
            Logger.Write("File Changed : {0}", path);            
            BinaryFormatter formatter = MessageBinder.CreateFormatter();
            using (FileStream file = File.Open(path, FileMode.Open))
            {
                IMessage message = formatter.Deserialize(file) as IMessage;
                if (message != null)
                {
                    if (MessageReceived != null)
                    {
                        MessageReceived(this, new MessageReceivedEventArgs(message));
                    }
                }
            }
            FinalizeFile(path);
        }

        /// <summary>
        /// timeout is in seconds; zero or negative leaves endTime at DateTime.MaxValue, so the loop
        /// waits until a file appears. With timeout 3, the folder is checked at once and then after
        /// each 1 s sleep until 3 s have passed, and null is returned if nothing appeared.
        /// </summary>
        public IMessage Receive(Binding binding, int timeout)
        {
            EnsureFolder(binding);
            string file = LookForFile(binding.Address);
            DateTime endTime = DateTime.MaxValue;
            if (timeout>0)
                endTime = DateTime.Now.AddSeconds(timeout);            
            for (; file == null && DateTime.Now < endTime; file = LookForFile(binding.Address))
            {
                Thread.Sleep(1000);
            }
            IMessage result = null;
            if (file != null)
            {
                try
                {
                    BinaryFormatter formatter = MessageBinder.CreateFormatter();
                    using (FileStream ch = File.Open(file, FileMode.Open))
                    {
                        result = formatter.Deserialize(ch) as IMessage;
                    }
                    FinalizeFile(file);
                }
                finally
                {
                    // Releases the claim LookForFile made, even when deserialization throws. In
                    // that case the file is not deleted and can be picked up again.
                    lock (this) _processingFiles.Remove(file);
                }

            }
            return result;
        }

        /// <summary>
        /// Takes the first unclaimed file, in the order GetFiles returns them, and claims it by
        /// full path inside the same lock, so two callers on this handler never get the same path.
        /// Returns null when the folder holds no unclaimed match.
        /// </summary>
        string LookForFile(string folder)
        {
            DirectoryInfo di = new DirectoryInfo(folder);
            SearchOption so = _lookInSubdirs ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            lock (this)
			{

				FileInfo[] files = di.GetFiles(_filter, so);
				// loop over available files and look for one not being processed
				foreach (FileInfo file in files)
				{
					// if the file is not being processed
					if (!_processingFiles.Contains(file.FullName))
					{
						// add it to be processed
						_processingFiles.Add(file.FullName);
						// return file
						return file.FullName;
					}
				}
			}
            return null;
        }

        static void FinalizeFile(string file)
        {
            File.Delete(file);
        }

        /// <summary>
        /// Missing or empty keys keep the defaults, which are * and the top folder only. subdirs is
        /// compared without case: TRUE turns it on, and any other non-empty text turns it off.
        /// </summary>
        public void Initialize(NameValueCollection config)
        {
            if (!string.IsNullOrEmpty(config["filter"]))
            {
                _filter = config["filter"];
            }
            if (!string.IsNullOrEmpty(config["subdirs"]))
            {
                _lookInSubdirs = (config["subdirs"].ToLower() == "true") ? true : false;
            }
        }

        #endregion

        #region IMessageHandler Members

        public event MessageReceivedEventHandler MessageReceived;
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Removing the handler through a new delegate instance works because delegates compare
        /// equal by target and method. Nothing happens here if Listen was never called.
        /// </summary>
        public void Dispose()
        {
            if (fsw != null)
            {
                fsw.Enabled = false;
                fsw.EventFired -= new FileChangedHandler(OnFileEventFired);
                fsw.Dispose();
            }
        }

        

        #endregion

        #region IMessageHandler Members
        public bool SendFile(Binding binding, DicomAddress destnode, string localFilePath, string filename)
        {

            throw new Exception("The method or operation is not implemented.");

        }

        #endregion


        #region IMessageHandler Members

        public Velderen.Communications.HandlerCapabilites Capabilities
        {
            get { return FileMessageHandler._capabilities; }
        }

        private Node node = null;
        public Velderen.Communications.Node Node
        {
            get
            {
                return node;
            }
            set
            {
                node = value;
            }
        }

        #endregion
    }
}
