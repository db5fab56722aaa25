/*
 * Return codes with fixed numbers: Ok 0, Warning 10, Error 99.
 */
namespace Velderen.MultipleNotificationMaker.Delivery.Models
{
    public enum ReturnCodeType
    {
        Ok = 0,
        Warning = 10,
        Error = 99
    }
}
