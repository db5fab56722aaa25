/*
 * Contract for a service that can be started and stopped and that reports its ServiceInfo.
 */
namespace Velderen.LORVENIA.Common
{
 public interface IWebApiDownloadService
 {
  ServiceInfo GetServiceInfo ();
  
  void Start();
  void Stop();
 }
}
