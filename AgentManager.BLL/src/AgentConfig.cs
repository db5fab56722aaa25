/*
 * Holds agent settings as plain get/set properties with no logic or checks. A node license string
 * comes first. Then come feature groups, each an on/off flag paired with the folder paths for that
 * group. Last come the fields that describe the service and the account it runs under. Every value
 * starts as null or false, except the display name, which defaults to "DATUMAgent".
 */
using System;

namespace AgentManager.BLL
{
  public class AgentConfig
  {
    public string NodeLicense { get; set; }

    // invio e ricezione sdi
    public Boolean InvioRicezioneSdiEnable { get; set; }
    public String FolderIn { get; set; }
    /// <summary>
    /// The two output folders sit beside a single input folder; the ERP and intermediate groups
    /// below repeat this In/Out1/Out2 layout.
    /// </summary>
    public String FolderOut1 { get; set; }
    public String FolderOut2 { get; set; }

    // legacy non sdi
    public Boolean NoSDIEnable { get; set; }
    public String FolderInNoSdi { get; set; }

    // cassetto fiscale
    public Boolean PassiveCassettoFiscaleEnable { get; set; }
    public String FolderInPassiveCassettoFiscale { get; set; }

    // ordini nso
    public Boolean OrdiniNSOEnable { get; set; }
    public String FolderInOrdiniNSO { get; set; }

    // ERP Pack
    public Boolean ErpPackEnable { get; set; }
    public String FolderInErpPack { get; set; }
    public String FolderOut1ErpPack { get; set; }
    public String FolderOut2ErpPack { get; set; }

    // doc analogici
    public Boolean DocAnalogiciEnable { get; set; }
    public String FolderInDocAnalogici { get; set; }
    public String FolderOutDocAnalogici { get; set; }

    // passive no metadato
    public Boolean PassiveNoMetaDatoEnable { get; set; }
    public String FolderInPassiveNoMetadato { get; set; }

    // Integration Pack
    public Boolean InvioRicezioneSdiIntermedioEnable { get; set; }
    /// <summary>
    /// This group's flag name differs from its folder names, so match the group by position, not by
    /// a shared prefix.
    /// </summary>
    public String FolderInInter { get; set; }
    public String FolderOut1Inter { get; set; }
    public String FolderOut2Inter { get; set; }

    // service data
    public String ServiceDisplayName { get; set; } = "DATUMAgent";
    public String ServiceDescription { get; set; }
    /// <summary>
    /// The startup type is free text, so nothing here limits it to a fixed set of values.
    /// </summary>
    public String ServiceStartupType { get; set; }
    public String AccountName { get; set; }
    /// <summary>
    /// Kept as given; nothing in this class encrypts or masks it.
    /// </summary>
    public String Password { get; set; }
  }
}
