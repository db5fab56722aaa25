/*
 * Holds one Message string through a plain get/set property.
 */
namespace Velderen.Monitor.Model.Events
{
    public class EventPropsMapping
    {
        private string _message;

        public string Message
        {
            get {
                return _message;
  }
            set { _message = value; }
        }
    }
}
