/*
 * Groups an invoice's line details and summary rows by turning each item of the library's two
 * collections into a DettaglioLinee or DatiRiepilogo wrapper, in the same order.
 */
using FatturaElettronica.Core;
using System.Collections.Generic;
using System.Linq;

namespace InvoiceVelderen.Body
{
    public class DatiBeniServizi
    {
        public DatiBeniServizi() 
        { 
        }

        public DatiBeniServizi(FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiBeniServizi.DatiBeniServizi datiBeniServizi)
        {
            // Both source collections must be non-null, because Select throws on a null source.
            DatiRiepilogo = new List<DatiRiepilogo>(datiBeniServizi.DatiRiepilogo.Select(x => new DatiRiepilogo(x)));
            DettaglioLinee = new List<DettaglioLinee>(datiBeniServizi.DettaglioLinee.Select(x => new DettaglioLinee(x)));
        }

        [DataProperty(23)]
        public List<DettaglioLinee> DettaglioLinee { get; set; }

        [DataProperty(29)]
        public List<DatiRiepilogo> DatiRiepilogo { get; set; }
    }
}
