/*
 * Getter and setter pairs for name, port, timeout, mode, enabled flag and certificate, plus
 * read-only connection and security checks. An interface sets no ranges, so each implementation
 * decides what a bad port or timeout does.
 */
using System.Security.Cryptography;
using System.Diagnostics.CodeAnalysis;
using Core;

namespace Ibe200.Database
{
    internal interface IConfigurable
    {
        void SetName(string name);
        string GetName();
        void SetPort(int port);
        int GetPort();
        void SetTimeout(int timeout);
        int GetTimeout();
        void SetMode(int mode);
        int GetMode();
        void SetEnabled(bool enabled);
        bool GetEnabled();
        bool IsConnected();
        bool IsSecure();
        void SetCertificate(CertificateHandle certificate);
        CertificateHandle GetCertificate();
    }
}
