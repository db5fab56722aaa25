/*
 * Implements IBaseEvents with two SSL callbacks that do nothing; the AS3 classes hand it to their
 * base classes.
 */
namespace Ibe200.Database {
    internal class NullEventSink : IBaseEvents {
        public void FireSSLStatus(string status) {
        }


        public void FireSSLServerAuthentication(byte[] certEncoded, string subject, string issuer, string status,
            bool[] accept) {
        }
    }
}
