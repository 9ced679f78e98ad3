/*
 * Enum.Parse matches payload strings to these names exactly, case included.
 */
namespace Plugin.App.Models.Transport.Common;

public enum OrderServiceType
{
    Common,
    DeliveryByCourier,
    DeliveryByClient
}
