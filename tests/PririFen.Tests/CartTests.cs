/*
 * Builds carts in memory and checks the numbers they derive: line totals, menu choices tied to
 * their menu line, offered units, and the loyalty discount and validation result that ApplyLoyalty
 * returns. Carts that need a store come from CartOfStore, which seeds store 1 into a Manager's
 * _STORES_ with either round-the-clock hours or none, then adds a single 20.00 line. That keeps
 * every expected value traceable by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RestaurantApp;
using RestaurantApp.Model;
using Xunit;

namespace PririFen.Tests
{
    // Rules of the order job (003 Cart): totals over menu lines, the validation before payment, the loyalty discount.
    public class CartTests
    {
        /// <summary>
        /// Only ProductID is set, which is all these cart rules read from the product here.
        /// </summary>
        private static SectionProductObject Product(long id)
        {
            return new SectionProductObject { product = new SectionProduct { ProductID = id } };
        }

        private static Cart CartOfStore(bool open)
        {
            // The store is written straight into _STORES_ below and the cart is built for store id
            // 1, so it finds its hours there.
            var manager = new Manager("key", "secret", "http://127.0.0.1:1/");
            // When open, days 0 to 6 each start at 00:00:00 and last 24*60 = 1440 minutes, the
            // whole day; when closed, there are no hours at all.
            var hours = open ? Enumerable.Range(0, 7).Select(day => new StoreBusinessHour { DayOfWeek = day, TimeOpen = "00:00:00", WorkingTime = 24 * 60 }).ToList() : new List<StoreBusinessHour>();
            manager._STORES_[1] = new StoreObject { store = new Store { StoreID = 1 }, StoreBusinessHour = hours };
            var cart = new Cart(1, manager);
            cart.Lines.Add(new CartItem(null, Product(10), 1, 20m, cart));
            return cart;
        }

        [Fact]
        public void MenuChoicesFollowTheMenuQuantityInTheTotals()
        {
            var cart = new Cart();
            var menu = new CartItem(null, Product(1), 1, 5.00m, cart);
            cart.Lines.Add(menu);
            // A line whose parent id is menu.Id is a choice of that menu rather than a separate
            // item.
            cart.Lines.Add(new CartItem(menu.Id, Product(2), 1, 1.00m, cart));
            cart.Lines.Add(new CartItem(menu.Id, Product(3), 1, 0.50m, cart));

            // The total is 5.00 + 1.00 + 0.50 = 6.50, and MenuValue is the menu with its choices,
            // also 6.50.
            Assert.Equal(6.50m, cart.Total);
            Assert.Equal(6.50m, menu.MenuValue);

            // Raising only the menu's quantity moves every choice with it, so all three lines
            // become 2 and the total doubles to 13.00.
            menu.Quantity += 1;

            Assert.All(cart.Lines, line => Assert.Equal(2m, line.Quantity));
            Assert.Equal(13.00m, cart.Total);
            Assert.Equal(6.50m, menu.MenuValue);
            // Count is 2 although three lines each hold quantity 2, so choices do not add to it.
            Assert.Equal(2m, cart.Count);
        }

        [Fact]
        public void OfferedUnitsAreNotCharged()
        {
            var cart = new Cart();
            var drink = new CartItem(null, Product(4), 3, 2.00m, cart);
            cart.Lines.Add(drink);

            drink.QuantityOffer = 1;

            // The drink is 3 × 2.00 = 6.00; with one unit offered, only 2 units are charged,
            // giving 4.00.
            Assert.Equal(4.00m, cart.Total);
        }

        [Fact]
        public void ChosenPrizesAndVouchersBecomeTheDiscount()
        {
            var cart = CartOfStore(open: true);
            cart.LoyaltyCardInformation = new CardInformation
            {
                Prizes = new List<Prize> { new Prize { Id = 7, DiscountValue = 3m }, new Prize { Id = 8, DiscountValue = 4m } },
                Vouchers = new List<Voucher> { new Voucher { ID = "V1", Value = 10m, Type = (int)Voucher.VoucherTypeEnum.Percentage }, new Voucher { ID = "V2", Value = 2m, Type = (int)Voucher.VoucherTypeEnum.Money } }
            };
            // Only prize 7 (3.00) is chosen, and V1 is the only voucher rebated, so prize 8 and V2
            // give nothing.
            cart.LoyaltyPrizesToRebate = new List<string> { "7" };
            cart.RebateLoyaltyVoucher("V1");

            Assert.Equal(Cart.ValidationResult.Success, cart.ApplyLoyalty());
            // The discount is prize 3.00 plus V1's 10% of the 20.00 line, which is 2.00, making
            // 5.00; TotalWithDiscount is then 20.00 − 5.00 = 15.00.
            Assert.Equal(5m, cart.DiscountLoyalty);
            Assert.Equal(15m, cart.TotalWithDiscount);
        }

        [Fact]
        public void ClosedStoreRefusesTheOrder()
        {
            // With no business hours the validation inside ApplyLoyalty refuses the order before
            // any discount is applied.
            Assert.Equal(Cart.ValidationResult.ErrorReservationBusinessHour, CartOfStore(open: false).ApplyLoyalty());
        }

        [Fact]
        public void OrderBelowTheMinimumOfThePaymentMethodIsRefused()
        {
            var cart = CartOfStore(open: true);
            cart.SetPayMethod(new PaymentMethodStore { MinimumValueForPurchases = 25m });

            // The cart's 20.00 is under the method's minimum of 25.00.
            Assert.Equal(Cart.ValidationResult.MinimumValueError, cart.ApplyLoyalty());
        }
    }
}
