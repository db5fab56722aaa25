/*
 * Copies one pension fund contribution entry, with its codes and its amounts, from the library
 * type into plain settable properties in a single constructor.
 */
using FatturaElettronica.Core;

namespace InvoiceVelderen.Body
{
    public class DatiCassaPrevidenziale
    {
        public DatiCassaPrevidenziale()
        {

        }
        /// <summary>
        /// Every property is read from the source, so the source must be non-null. Nothing is
        /// checked, rounded or converted here.
        /// </summary>
        public DatiCassaPrevidenziale(FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali.DatiCassaPrevidenziale datiCassaPrevidenziale)
        {
            AlCassa = datiCassaPrevidenziale.AlCassa;
            AliquotaIVA = datiCassaPrevidenziale.AliquotaIVA;
            ImponibileCassa = datiCassaPrevidenziale.ImponibileCassa;
            ImportoContributoCassa = datiCassaPrevidenziale.ImportoContributoCassa;
            Natura = datiCassaPrevidenziale.Natura;
            RiferimentoAmministrazione = datiCassaPrevidenziale.RiferimentoAmministrazione;
            Ritenuta = datiCassaPrevidenziale.Ritenuta;
            TipoCassa = datiCassaPrevidenziale.TipoCassa;
        }

        [DataProperty(27)]
        public string TipoCassa { get; set; }

        /// <summary>
        /// The four amounts are non-nullable decimals, so after the parameterless constructor each
        /// one reads 0 and cannot show that it is missing.
        /// </summary>
        [DataProperty(33)]
        public decimal AlCassa { get; set; }

        [DataProperty(39)]
        public decimal ImportoContributoCassa { get; set; }

        [DataProperty(45)]
        public decimal ImponibileCassa { get; set; }

        [DataProperty(51)]
        public decimal AliquotaIVA { get; set; }

        [DataProperty(57)]
        public string Ritenuta { get; set; }

        [DataProperty(63)]
        public string Natura { get; set; }

        [DataProperty(69)]
        public string RiferimentoAmministrazione { get; set; }
    }
}
