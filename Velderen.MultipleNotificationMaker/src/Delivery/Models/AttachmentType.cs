/*
 * Enumerates attachment kinds; XPA is the only member.
 */
namespace Velderen.MultipleNotificationMaker.Delivery.Models
{
    public enum AttachmentType
    {
        XPA
    }
}
