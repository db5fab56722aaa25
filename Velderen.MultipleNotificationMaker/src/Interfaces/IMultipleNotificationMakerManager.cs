/*
 * Builds a PdV notification from a package id, package result, per-file results and process data,
 * then sends that notification to a destination file path.
 */
using System.Collections.Generic;
using Velderen.MultipleNotificationMaker.Delivery.Models;

namespace Velderen.MultipleNotificationMaker.Interfaces
{
    public interface IMultipleNotificationMakerManager
    {
        PdV CreateMultipleNotification(string idPackage, PdVResult resultPackage, IEnumerable<PdvFileResult> fileResults, PdvPackageProcess packageProcess);

        void SendMultipleNotification(PdV notification, string destinationFilePath);
    }
}
