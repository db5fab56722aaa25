/*
 * Plain data holder carrying two client identifier strings, PartitaIva and CodiceFiscale.
 */
using System;

namespace Velderen.LORVENIA.Common.Dto {
 public class ClientInfo {
  public String PartitaIva { get; set; }
  public String CodiceFiscale { get; set; }
 }
}
