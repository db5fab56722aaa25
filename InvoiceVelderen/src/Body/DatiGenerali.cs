/*
 * Converts the general data section of an invoice into wrapper objects: one DatiGeneraliDocumento,
 * seven lists built item by item, and single DatiTrasporto and FatturaPrincipale objects. Each
 * conversion is left to the wrapper's own constructor, so this class only sets the shape of the
 * tree. The parameterless constructor leaves every property null, so code that builds one by hand
 * must set the lists before reading them.
 */
using FatturaElettronica.Common;
using System.Collections.Generic;
using System.Linq;

namespace InvoiceVelderen.Body
{
    public class DatiGenerali
    {
        public DatiGenerali() 
        { 
        
        }

        public DatiGenerali(FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali.DatiGenerali datiGenerali)
        {
            DatiGeneraliDocumento = new DatiGeneraliDocumento(datiGenerali.DatiGeneraliDocumento);
            // Each new List enumerates its Select at once. Every source collection must therefore
            // be non-null, and each resulting list keeps the source order.
            DatiOrdineAcquisto = new List<DatiOrdineAcquisto>(datiGenerali.DatiOrdineAcquisto.Select(x => new DatiOrdineAcquisto(x)));
            DatiContratto = new List<DatiContratto>(datiGenerali.DatiContratto.Select(x => new DatiContratto(x)));
            DatiConvenzione = new List<DatiConvenzione>(datiGenerali.DatiConvenzione.Select(x => new DatiConvenzione(x)));
            DatiRicezione = new List<DatiRicezione>(datiGenerali.DatiRicezione.Select(x => new DatiRicezione(x)));
            DatiFattureCollegate = new List<DatiFattureCollegate>(datiGenerali.DatiFattureCollegate.Select(x => new DatiFattureCollegate(x)));
            DatiSAL = new List<DatiSAL>(datiGenerali.DatiSAL.Select(x => new DatiSAL(x)));
            DatiDDT = new List<DatiDDT>(datiGenerali.DatiDDT.Select(x => new DatiDDT(x)));
            // DatiTrasporto and FatturaPrincipale are wrapped without a null check here, so what
            // happens when the source lacks them depends on those constructors.
            DatiTrasporto = new DatiTrasporto(datiGenerali.DatiTrasporto);
            FatturaPrincipale = new FatturaPrincipale(datiGenerali.FatturaPrincipale);
        }

        public List<DatiContratto> DatiContratto { get; set; }
        public List<DatiConvenzione> DatiConvenzione { get; set; }
        public List<DatiDDT> DatiDDT { get; set; }
        public List<DatiFattureCollegate> DatiFattureCollegate { get; set; }
        public DatiGeneraliDocumento DatiGeneraliDocumento { get; set; }
        public List<DatiOrdineAcquisto> DatiOrdineAcquisto { get; set; }
        public List<DatiRicezione> DatiRicezione { get; set; }
        public List<DatiSAL> DatiSAL { get; set; }
        public DatiTrasporto DatiTrasporto { get; set; }
        public FatturaPrincipale FatturaPrincipale { get; set; }
    }
}
