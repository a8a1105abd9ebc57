using System.Linq;
using System.Text.RegularExpressions;
using RestaurantApp;
using Xunit;

namespace PririFen.Tests
{
    // Jobs Order and Order with points, from the Order tab; and the rule that points do not pay beyond themselves.
    public class OrderTests : JobTest
    {
        [Fact]
        public void OrderEatenInAndPaidAtTheStoreIsInTheHistoryAndCanBeRepeated()
        {
            LogIn();
            Device.Tap("footer_nav_shop_button");
            var stores = Device.Tap("order_takeaway");
            // the nearest first; the closed store cannot be chosen
            Assert.Matches("\"PririFen Aeroporto\"\\s+.*Aberto ~ 6.7 Km[\\s\\S]*\"Frango Dourado Cascais\"\\s+.*Indisponível[\\s\\S]*store_button Button \\(disabled\\)[\\s\\S]*\"PririFen Ribeira\"", stores);
            Device.Tap("header_filter");
            Assert.Matches("\"Frango Dourado Cascais\"[\\s\\S]*\"PririFen Aeroporto\"[\\s\\S]*\"PririFen Ribeira\"", Device.Tap("order_stores_sort_alphabetically_button"));
            Assert.DoesNotContain("Frango Dourado Cascais", Device.Tap("order_stores_filter_button", 3));
            Device.Tap("order_stores_filters_close");

            Device.Tap("order_stores_store_button");               // PririFen Aeroporto
            Device.Tap("store_products_product_button");           // Menu PririFen
            Device.Tap("product_menu_level_product_button", 2);   // Wrap de frango
            Device.Tap("product_menu_level_product_button", 3);   // Batatas fritas
            Assert.Contains("product_total TextView \"10,90\"", Device.Tap("product_menu_level_product_button", 6));   // Água
            Device.Tap("product_add_button");
            Device.Tap("store_products_checkout_button");
            Assert.Contains("store_checkout_forward Button \"Continuar\"", Device.Type("store_checkout_table", "12"));
            Device.Tap("store_checkout_forward");
            Assert.Contains("checkout_voucher_total TextView \"0,00 €\"", Device.Check("checkout_voucher_redeem"));
            Device.Tap("checkout_voucher_invoice_details");
            Assert.Contains("Encomenda confirmada", Device.Tap("checkout_invoice_payment_methods"));

            Device.Tap("alert_dialog_message_positive_button");
            Assert.Contains("tuga_points TextView \"499\"", Device.Tap("footer_nav_resiste_button"));
            Assert.Matches("#1\\s+.*\\s+.*\\s+.*\\s+transaction_store TextView \"PririFen Aeroporto\"\\s+transaction_total_points TextView \"0,00 € · Menu grátis\"", Device.Tap("list_button_button", 2));

            Device.Back();
            Device.Tap("footer_nav_shop_button");
            Device.Tap("order_takeaway");
            Assert.Contains("\"Encomendas anteriores\"", Device.Tap("order_stores_store_button"));
            Assert.Contains("store_products_total TextView \"10,90 €\"", Device.Tap("previous_order_item_add_button"));
        }

        [Fact]
        public void CardPaymentStaysUnpaidAndMBWayApprovedByItsHolderIsPaid()
        {
            LogIn();
            Device.Tap("footer_nav_shop_button");
            Device.Tap("order_delivery");
            Device.Tap("order_stores_store_button");               // PririFen Aeroporto
            Device.Tap("store_products_product_button", 2);       // Hambúrguer PririFen
            Device.Tap("product_menu_level_product_button", 2);   // Queijo extra
            Device.Tap("product_add_button");
            Device.Tap("store_products_checkout_button");
            Device.Check("store_checkout_cutlery");
            Assert.Contains("store_checkout_total TextView \"9,00\"", Device.Check("store_checkout_add_bag"));
            Device.Tap("store_checkout_forward");
            Device.Tap("spinner_input");
            Assert.Contains("checkout_voucher_total TextView \"8,10 €\"", Device.Tap("android:text1", 2));   // 10% de desconto
            Device.Tap("checkout_voucher_invoice_details");
            Device.Tap("checkout_invoice_payment_methods");

            var form = Device.Tap("store_payment_method_button", 2);   // card
            var url = Regex.Match(form, "http://127\\.0\\.0\\.1:5080/sibs/\\d+").Value;
            Assert.NotEmpty(url);
            Assert.Contains("Não foi possível concluir o pagamento", Device.Web(url + "/ConfirmSibs"));
            Assert.Equal(4, Backend.State.Orders.Single().Status);

            Device.Tap("alert_dialog_error_close_button");
            Device.Tap("store_payment_method_button", 1);   // MB WAY
            Device.Check("payment_method_mbway_use_app_number");
            Backend.State.ApproveNext();
            Assert.Contains("Encomenda confirmada", Device.Tap("payment_method_mbway_payment"));
            Assert.Equal(2, Backend.State.Orders.Single().Status);
        }

        [Fact]
        public void PlatesOrderedWithPointsSpendThePoints()
        {
            LogIn();
            Device.Tap("footer_nav_shop_button");
            Device.Tap("order_points");
            Device.Tap("order_points_button");   // Aka Corleone, 150 pontos
            for (var i = 0; i < 4; i++)
            {
                Device.Tap("points_product_quantity_increase");
            }
            Assert.Contains("points_product_quantity TextView \"4\"", Device.Screen());   // 649 points
            Device.Tap("points_product_add_button");
            Assert.Contains("\"Finalizar encomenda\"", Device.Screen());
            Device.Tap("points_product_add_button");
            Device.Type("order_name", "Ana Martins");
            Device.Type("order_address", "Rua Augusta 10");
            Device.Type("order_address_postalcode", "1100053");
            Assert.Contains("store_checkout_total TextView \"600 Pontos\"", Device.Type("order_address_location", "Lisboa"));

            Assert.Contains("O seu pedido foi registado", Device.Tap("store_checkout_forward"));
            Assert.Contains("tuga_points TextView \"49\"", Device.Tap("alert_dialog_message_positive_button"));
        }

        [Fact]
        public void PlatesBeyondThePointsAreRefused()
        {
            Loyalty.url = Backend.Url + "/loyalty/";
            var manager = new Manager("PRIRIFEN-ANDROID", "pririfen-secret-2024", Backend.Url + "/", 1, 1, "PRIRIFEN-LOYALTY-APP");
            Assert.True(manager.LoyaltyManager.Login(Phone, Password));

            manager.AddToLoyaltyPrizesSelect(13, 3);   // Mário Belém, 3 x 300 of 649 points
            Assert.False(manager.LoyaltyManager.RedeemPrizes("Ana Martins", "Rua Augusta 10", "1100-053", "Lisboa", "PF002"));
            Assert.Equal(649, manager.LoyaltyManager.Getpoints());
        }
    }
}
