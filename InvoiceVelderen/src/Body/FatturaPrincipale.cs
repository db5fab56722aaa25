/*
 * Copies NumeroFatturaPrincipale and DataFatturaPrincipale from the library's FatturaPrincipale
 * into a local class of the same shape.
 */
using System;
using FatturaElettronica.Core;
using FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali;

namespace InvoiceVelderen.Body
{
    public class FatturaPrincipale
    {
        public FatturaPrincipale()
        {
        }

        /// <summary>
        /// The argument is dereferenced directly, so passing null throws.
        /// </summary>
        public FatturaPrincipale(FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali.FatturaPrincipale fatturaPrincipale)
        {
            DataFatturaPrincipale = fatturaPrincipale.DataFatturaPrincipale;
            NumeroFatturaPrincipale = fatturaPrincipale.NumeroFatturaPrincipale;
        }

        [DataProperty(23)]
        public string NumeroFatturaPrincipale { get; set; }

        /// <summary>
        /// Nullable, so an absent source date carries over as null.
        /// </summary>
        [DataProperty(29)]
        public DateTime? DataFatturaPrincipale { get; set; }
    }
}
