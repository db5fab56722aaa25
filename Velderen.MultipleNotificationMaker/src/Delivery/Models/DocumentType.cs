/*
 * Enumerates two document kinds: FTV (value 0) and FTA (value 1).
 */
namespace Velderen.MultipleNotificationMaker.Delivery.Models
{
    public enum DocumentType
    {
        FTV,
        FTA
    }
}
