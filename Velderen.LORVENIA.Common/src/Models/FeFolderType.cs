/*
 * Numbers folder kinds, where each obsolete name shares its value with the newer name, so stored
 * numbers keep meaning the same folder.
 */
using System;

namespace Velderen.LORVENIA.Common.Models {
 public enum FeFolderType {
  /// <summary>
  /// Because None also equals 0, default(FeFolderType) is In_Standard, and ToString on a shared
  /// value may return either name.
  /// </summary>
  In_Standard = 0,
  [Obsolete ("Use In_Standard")]
  None = 0,
  Out_Notification = 1,
  [Obsolete ("Use Out_Notification")]
  Notification = 1,
  Out_Export = 2,
  [Obsolete ("Use Out_Export")]
  Export = 2,
  In_NoSdi = 3,
  In_PassiveCassettoFiscale = 4,
  In_OrdiniNsoCassettoFiscale = 5,
  In_ErpPack = 6,
  ErpPackConservation = 7,
  ErpPackNotification = 8,
  In_Analogici = 9,
  Out_Analogici = 10,
  In_PassiveNoMetadato = 11,
  In_InterStandard = 12,
  [Obsolete ("Use In_InterStandard")]
  NoneInter = 12,
  /// <summary>
  /// Values 13 and 14 each appear twice, once under the newer name and once under an obsolete one
  /// further down.
  /// </summary>
  Out_ExportInter = 13,
  Out_NotificationInter = 14,
  [Obsolete ("Use Out_ExportInter")]
  ExportInter = 13,
  [Obsolete ("Use Out_NotificationExport")]
  NotificationInter = 14
 }
}
