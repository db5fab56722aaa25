namespace Ibe200.Database
{
    /// <summary>
    /// Private key algorithm identifier.
    /// </summary>
    internal class PrivateKeyAlgorithm : AlgorithmIdentifier
    {
        /// <summary>
        /// AlgorithmIdentifier for the private key.
        /// </summary>
        public PrivateKeyAlgorithm() : base()
        {
        }
    }
}
