/*
 * Exposes one accessor that returns an INodeSource.
 */
using Core;
using System.Security.Cryptography.X509Certificates;

namespace Ibe200.Database
{
    internal interface IResolver
    {
        INodeSource GetNodeSource();
    }
}
