/*
 * Contract for a handler of received messages, shaped to subscribe to an event, plus a Refresh
 * call.
 */
using Velderen.Communications;

namespace Velderen.LORVENIA.Common
{
 public interface IDicomListener
 {
  void OnMessageReceived(object sender, MessageReceivedEventArgs args);
  void Refresh();
 }
}
