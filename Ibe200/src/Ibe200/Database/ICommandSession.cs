/*
 * Contract for a disposable session object that opens or connects to a host, works with named
 * stores and records, exchanges data, and exposes a native handle. Open and Connect take the same
 * parameters, except that Open adds a trailing domain. Because the interface extends IDisposable,
 * holders can scope it with a using block.
 */
using System;
using System.Collections;

namespace Ibe200.Database
{
    internal interface ICommandSession : IDisposable
    {
        void Open(string host, int port, int timeout, int flags, CertificateHandle certificate, IRecordHandle key, Core.ObjectList options, string user, int authMode, string password, string domain);
        void SetExporter(CertificateExporter exporter);
        void SelectStore(string storeName);
        IRecordHandle FindRecord(string name);
        IRecordHandle LoadRecord(string name, byte[] data);
        IRecordHandle ImportRecord(string name, string password);
        byte[] ReadBytes(string name);
        CertificateHandle[] GetCertificates(string storeName);
        /// <summary>
        /// GetHandle and SetHandle read and replace the native handle as an IntPtr.
        /// </summary>
        IntPtr GetHandle();
        int GetLastError();
        string GetProperty(string name);
        bool Exists(string name);
        string ResolvePath(string path);
        IAsyncResourceHandle OpenResource(string name);
        string Encode(string format, byte[] data);
        IWriterBase CreateWriter(string format, byte[] data);
        void Store(byte[] data, string name, string password, int flags);
        void Connect(string host, int port, int timeout, int flags, CertificateHandle certificate, IRecordHandle key, Core.ObjectList options, string user, int authMode, string password);
        void Send(int command, byte[] data, string name);
        void Close();
        void SetHandle(IntPtr handle);
        string Format(byte[] data, int offset, int length, int flags, string encoding);
        /// <summary>
        /// Hashtable is non-generic, so callers must cast its keys and values from object.
        /// </summary>
        Hashtable GetProperties();
    }
}
