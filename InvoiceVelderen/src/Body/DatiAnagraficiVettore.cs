/*
 * Extends DatiAnagrafici with NumeroLicenzaGuida. The base constructor copies the inherited fields
 * from the same source object, and then this constructor adds the licence number.
 */
using FatturaElettronica.Core;
using InvoiceVelderen.Common;

namespace InvoiceVelderen.Body
{
    public class DatiAnagraficiVettore : DatiAnagrafici
    { 
        public DatiAnagraficiVettore()
        {

        }
        public DatiAnagraficiVettore(FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali.DatiAnagraficiVettore datiAnagraficiVettore) : base(datiAnagraficiVettore)
        {
            NumeroLicenzaGuida = datiAnagraficiVettore.NumeroLicenzaGuida;
        }

        [DataProperty(20)]
        public string NumeroLicenzaGuida { get; set; }
    }
}
