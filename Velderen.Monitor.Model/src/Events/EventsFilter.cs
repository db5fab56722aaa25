/*
 * Declares EventsFilter, a class with no members.
 */
namespace Velderen.Monitor.Model.Events
{
    public class EventsFilter
    {   
    }
}
