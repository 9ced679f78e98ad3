/*
 * Turns a front-office order into a tree of DTOs from Clients.Orders.Models, adding the
 * delivery-specific details when the order is also a delivery order. Map fills the outer envelope
 * and calls MapOrder, which builds each section of the details through one static helper per
 * section. The delivery-related helpers receive a cast that may be null and return null when their
 * source data is missing, so a plain non-delivery order yields a snapshot whose delivery fields
 * are all null. The class keeps no state, so each call stands on its own.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Clients.Orders.Models;

namespace Plugin.App.Services.Orders
{
    /// <summary>
    /// The class has no fields, and every helper is static, so one instance can be shared and
    /// called concurrently without any setup.
    /// </summary>
    public sealed class OrderSnapshotMapper
    {
        /// <summary>
        /// The IDeliveryOrder cast happens once here and is passed down to every helper; it is null
        /// for orders that are not deliveries. All Guids use the "D" format, 32 hex digits with
        /// hyphens and no braces. CreationStatus is always "Success", and the timestamp is passed
        /// through unchanged.
        /// </summary>
        public OrderDto Map(IOrder order, Guid terminalGroupId, Guid unitId, Guid brandId, long timestamp)
        {
            var delivery = order as IDeliveryOrder;

            return new OrderDto
            {
                Id = order.Id.ToString("D"),
                TerminalGroupId = terminalGroupId.ToString("D"),
                UnitId = unitId.ToString("D"),
                BrandId = brandId.ToString("D"),
                Timestamp = timestamp,
                CreationStatus = "Success",
                Order = MapOrder(order, delivery, terminalGroupId)
            };
        }

        /// <summary>
        /// Comment uses the delivery comment first and falls back to the order comment when there
        /// is no delivery or its comment is null. Unconfirmed can be true only for a delivery order
        /// with no ConfirmTime. IsDeleted is set on its own, apart from Status, so a deleted order
        /// reports Status "cancelled" together with IsDeleted true.
        /// </summary>
        private static OrderDetailsDto MapOrder(IOrder order, IDeliveryOrder delivery, Guid terminalGroupId)
        {
            return new OrderDetailsDto
            {
                Status = ResolveStatus(order, delivery),
                Unconfirmed = delivery != null && delivery.ConfirmTime == null,
                Number = order.Number,
                Sum = order.ResultSum,
                ProcessedPaymentsSum = order.ProcessedPaymentsSum,
                Comment = delivery?.Comment ?? order.Comment,
                SourceKey = order.OriginName,
                WhenCreated = delivery?.CreateTime,
                WhenConfirmed = delivery?.ConfirmTime,
                WhenPrinted = delivery?.PrintTime,
                WhenCookingCompleted = delivery?.CookingFinishTime,
                WhenSended = delivery?.SendTime,
                WhenDelivered = delivery?.ActualDeliverTime,
                WhenClosed = delivery?.DeliveryCloseTime,
                CompleteBefore = delivery?.ExpectedDeliverTime,
                DeliveryZone = delivery?.Zone,
                IndexInCourierRoute = delivery?.IndexInCourierRoute,
                IsAsap = delivery?.IsAsap,
                IsDeleted = order.Status == OrderStatus.Deleted,
                TerminalGroupId = terminalGroupId.ToString("D"),
                Customer = MapCustomer(delivery),
                DeliveryPoint = MapDeliveryPoint(delivery),
                CancelInfo = MapCancelInfo(delivery),
                Problem = MapProblem(delivery),
                Operator = MapEmployee(delivery?.DeliveryOperator),
                CourierInfo = MapCourier(delivery),
                OrderType = MapOrderType(order.OrderType),
                Items = MapItems(order),
                Payments = MapPayments(order),
                Discounts = MapDiscounts(order)
            };
        }

        /// <summary>
        /// The checks run in order of precedence, and the first match wins. A closed order whose
        /// delivery was cancelled reports "cancelled", and a delivered order that is also closed
        /// reports "closed". When delivery is null, each delivery?.DeliveryStatus comparison is
        /// false, so an open non-delivery order falls through to "created".
        /// </summary>
        private static string ResolveStatus(IOrder order, IDeliveryOrder delivery)
        {
            if (order.Status == OrderStatus.Deleted ||
                delivery?.DeliveryStatus == DeliveryStatus.Cancelled)
            {
                return "cancelled";
            }

            if (order.Status == OrderStatus.Closed)
            {
                return "closed";
            }

            if (delivery?.DeliveryStatus == DeliveryStatus.Delivered)
            {
                return "delivered";
            }

            if (delivery?.DeliveryStatus == DeliveryStatus.OnWay ||
                delivery?.DeliveryStatus == DeliveryStatus.Waiting)
            {
                return "sent";
            }

            return "created";
        }

        private static CustomerDto MapCustomer(IDeliveryOrder delivery)
        {
            // A client whose Id is Guid.Empty counts as no customer and gives null, not an object
            // with an empty id.
            if (delivery?.Client == null || delivery.Client.Id == Guid.Empty)
            {
                return null;
            }

            return new CustomerDto
            {
                Id = delivery.Client.Id.ToString("D")
            };
        }

        /// <summary>
        /// Both the delivery operator and the courier use this method, so a change to the employee
        /// shape affects both sections.
        /// </summary>
        private static EmployeeDto MapEmployee(IUser user)
        {
            if (user == null)
            {
                return null;
            }

            return new EmployeeDto
            {
                Id = user.Id.ToString("D"),
                Name = user.Name
            };
        }

        private static DeliveryPointDto MapDeliveryPoint(IDeliveryOrder delivery)
        {
            // A point is produced if any one of address, latitude or longitude is present. A null
            // delivery makes all three null-conditional reads null, so non-delivery orders get no
            // point.
            if (delivery?.Address == null &&
                delivery?.Latitude == null &&
                delivery?.Longitude == null)
            {
                return null;
            }

            // Address and Coordinates are built independently of each other. Coordinates appears
            // when at least one value is set. For example, a latitude with a null longitude gives
            // a Coordinates object whose Longitude is null. Street and City are nested only when
            // present.
            return new DeliveryPointDto
            {
                Comment = delivery?.Address?.AdditionalInfo,
                Address = delivery?.Address == null
                    ? null
                    : new AddressDto
                    {
                        Line1 = delivery.Address.Line1,
                        Index = delivery.Address.Index,
                        House = delivery.Address.House,
                        Building = delivery.Address.Building,
                        Flat = delivery.Address.Flat,
                        Entrance = delivery.Address.Entrance,
                        Floor = delivery.Address.Floor,
                        Doorphone = delivery.Address.Doorphone,
                        Street = delivery.Address.Street == null
                            ? null
                            : new StreetDto
                            {
                                Name = delivery.Address.Street.Name,
                                City = delivery.Address.Street.City == null
                                    ? null
                                    : new CityDto
                                    {
                                        Name = delivery.Address.Street.City.Name
                                    }
                            }
                    },
                Coordinates = delivery.Latitude == null && delivery.Longitude == null
                    ? null
                    : new CoordinatesDto
                    {
                        Latitude = (decimal?)delivery.Latitude,
                        Longitude = (decimal?)delivery.Longitude
                    }
            };
        }

        private static CancelInfoDto MapCancelInfo(IDeliveryOrder delivery)
        {
            // Cancel info appears when a cancel time, a cause, or a non-blank comment exists. A
            // whitespace-only comment alone does not trigger it, but once another field triggers
            // it, the comment is copied as it is.
            if (delivery?.CancelTime == null &&
                delivery?.CancelCause == null &&
                string.IsNullOrWhiteSpace(delivery?.CancelComment))
            {
                return null;
            }

            return new CancelInfoDto
            {
                WhenCancelled = delivery?.CancelTime,
                Comment = delivery?.CancelComment,
                Cause = delivery?.CancelCause == null
                    ? null
                    : new CancelCauseDto
                    {
                        Name = delivery.CancelCause.Name
                    }
            };
        }

        private static ProblemDto MapProblem(IDeliveryOrder delivery)
        {
            // Every delivery order gets a Problem object, even when HasProblem is false.
            if (delivery == null)
            {
                return null;
            }

            return new ProblemDto
            {
                HasProblem = delivery.HasProblem,
                Description = delivery.ProblemComment
            };
        }

        private static CourierInfoDto MapCourier(IDeliveryOrder delivery)
        {
            // Without a courier the whole section is null, so IsCourierSelectedManually is dropped
            // as well.
            if (delivery?.Courier == null)
            {
                return null;
            }

            return new CourierInfoDto
            {
                Courier = MapEmployee(delivery.Courier),
                IsCourierSelectedManually = delivery.IsCourierSelectedManually
            };
        }

        private static OrderTypeDto MapOrderType(IOrderType orderType)
        {
            if (orderType == null)
            {
                return null;
            }

            // OrderServiceType and the other enum values in this class are sent as their enum
            // member names through ToString.
            return new OrderTypeDto
            {
                Id = orderType.Id.ToString("D"),
                Name = orderType.Name,
                OrderServiceType = orderType.OrderServiceType.ToString()
            };
        }

        /// <summary>
        /// A null Items collection gives null. A collection with no qualifying items gives an empty
        /// list, unlike discounts, which collapse to null.
        /// </summary>
        private static List<OrderItemDto> MapItems(IOrder order)
        {
            if (order.Items == null)
            {
                return null;
            }

            var items = new List<OrderItemDto>();

            foreach (var item in order.Items)
            {
                var cookingItem = item as IOrderCookingItem;

                // Items that are not IOrderCookingItem are left out entirely, not mapped with
                // default values.
                if (cookingItem == null)
                {
                    continue;
                }

                // For cooking items that are not product items, this cast is null, which leaves
                // ResultSum, Price and Product null for that item.
                var productItem = item as IOrderProductItem;
                var resultSum = productItem?.ResultSum;

                // Price is a unit price derived from the total. For example, amount 2 with result
                // sum 300 gives 150. An amount of zero or less gives null, which avoids dividing
                // by zero. Comment is always null.
                items.Add(new OrderItemDto
                {
                    Type = ResolveItemType(item),
                    Status = item.Status.ToString(),
                    Amount = cookingItem.Amount,
                    Price = cookingItem.Amount > 0 && resultSum != null
                        ? resultSum / cookingItem.Amount
                        : null,
                    ResultSum = resultSum,
                    PositionId = item.Id.ToString("D"),
                    Comment = null,
                    Product = MapProduct(productItem)
                });
            }

            return items;
        }

        /// <summary>
        /// Compound is tested before Product, so an item that implements both interfaces reports
        /// "Compound".
        /// </summary>
        private static string ResolveItemType(IOrderRootItem item)
        {
            if (item is IOrderCompoundItem)
            {
                return "Compound";
            }

            if (item is IOrderProductItem)
            {
                return "Product";
            }

            if (item is IOrderServiceItem)
            {
                return "Service";
            }

            return "Unknown";
        }

        private static ProductDto MapProduct(IOrderProductItem item)
        {
            if (item?.Product == null)
            {
                return null;
            }

            return new ProductDto
            {
                Id = item.Product.Id.ToString("D"),
                Name = item.Product.Name
            };
        }

        /// <summary>
        /// Discounts are filtered: rounding entries and discounts tied to a discount payment item
        /// are skipped. The result is null rather than empty when nothing remains.
        /// </summary>
        private static List<DiscountDto> MapDiscounts(IOrder order)
        {
            if (order.AppliedDiscounts == null)
            {
                return null;
            }

            var discounts = new List<DiscountDto>();

            foreach (var discount in order.AppliedDiscounts)
            {
                if (discount.IsRounding || discount.Discount?.DiscountPaymentItem != null)
                {
                    continue;
                }

                // Both selective lists come only from a selectively applied discount with a
                // non-empty per-item dictionary, and both read the same dictionary, so they match
                // in count and order. For example, {A: 10, B: 5} gives SelectivePositions [A, B]
                // and SelectivePositionsWithSum [{A, 10}, {B, 5}].
                discounts.Add(new DiscountDto
                {
                    Sum = discount.DiscountSum,
                    DiscountType = discount.Discount?.DiscountType == null
                        ? null
                        : new DiscountTypeDto
                        {
                            Name = discount.Discount.DiscountType.Name
                        },
                    SelectivePositions = discount.Discount?.IsSelectivelyApplied == true &&
                                         discount.DiscountSumByOrderItemId != null &&
                                         discount.DiscountSumByOrderItemId.Count > 0
                        ? discount.DiscountSumByOrderItemId
                            .Select(x => x.Key.ToString("D"))
                            .ToList()
                        : null,
                    SelectivePositionsWithSum = discount.Discount?.IsSelectivelyApplied == true &&
                                                discount.DiscountSumByOrderItemId != null &&
                                                discount.DiscountSumByOrderItemId.Count > 0
                        ? discount.DiscountSumByOrderItemId
                            .Select(x => new SelectivePositionWithSumDto
                            {
                                PositionId = x.Key.ToString("D"),
                                Sum = x.Value
                            })
                            .ToList()
                        : null
                });
            }

            return discounts.Count > 0 ? discounts : null;
        }

        /// <summary>
        /// Every payment is included with no filtering, and an empty collection stays an empty
        /// list. The payment type is nested only when Type is set, with Kind given as its enum
        /// name.
        /// </summary>
        private static List<PaymentDto> MapPayments(IOrder order)
        {
            if (order.Payments == null)
            {
                return null;
            }

            var payments = new List<PaymentDto>();

            foreach (var payment in order.Payments)
            {
                payments.Add(new PaymentDto
                {
                    Sum = payment.Sum,
                    IsPrepay = payment.IsPrepay,
                    PaymentType = payment.Type == null
                        ? null
                        : new PaymentTypeDto
                        {
                            Id = payment.Type.Id.ToString("D"),
                            Name = payment.Type.Name,
                            Kind = payment.Type.Kind.ToString()
                        }
                });
            }

            return payments;
        }
    }
}
