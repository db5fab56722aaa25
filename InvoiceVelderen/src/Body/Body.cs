/*
 * Mirrors the body of an ordinary electronic invoice. The constructor turns each section of the
 * library's body into this namespace's wrapper types. The payment and attachment collections get
 * one wrapper per source item.
 */
using FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiPagamento;
using System.Collections.Generic;
using System.Linq;

namespace InvoiceVelderen.Body
{
    public class Body
    {
        public Body() 
        {
        
        }

        public Body(FatturaElettronica.Ordinaria.FatturaElettronicaBody.FatturaElettronicaBody body)
        {
            DatiGenerali = new DatiGenerali(body.DatiGenerali);
            DatiBeniServizi = new DatiBeniServizi(body.DatiBeniServizi);
            DatiVeicoli = new DatiVeicoli(body.DatiVeicoli);
            // Select runs inside the List constructor, so the conversion happens at once, and a
            // null source collection would throw ArgumentNullException.
            DatiPagamento = new List<DatiPagamento>(body.DatiPagamento.Select(x => new DatiPagamento(x)));
            Allegati = new List<Allegati>(body.Allegati.Select(x => new Allegati(x)));
        }

        public DatiGenerali DatiGenerali { get; set; }
        
        public DatiBeniServizi DatiBeniServizi { get; set; }
        
        public DatiVeicoli DatiVeicoli { get; set; }
        
        public List<DatiPagamento> DatiPagamento { get; set; }
        
        public List<Allegati> Allegati { get; set; }

    }
}
