/*
 * Runs the ordering jobs from the footer's shop tab: the store list, product options, checkout,
 * vouchers and payment, then the effect on the balance, the history and later orders. The first
 * job eats in with a free-menu voucher and repeats the order. The second pays a delivery by card,
 * which fails, then by MB WAY, which the backend's test hook approves, and keeps a later cart's
 * observations. The third orders plates paid in points. Prices appear with a decimal comma, and
 * several checks read the backend's order list directly.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PririFen.Tests
{
    // Jobs Order and Order with points, from the Order tab.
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
            // Alphabetical sorting puts the stores in a new order. The third filter button then
            // hides the closed store's brand.
            Assert.Matches("\"Frango Dourado Cascais\"[\\s\\S]*\"PririFen Aeroporto\"[\\s\\S]*\"PririFen Ribeira\"", Device.Tap("order_stores_sort_alphabetically_button"));
            Assert.DoesNotContain("Frango Dourado Cascais", Device.Tap("order_stores_filter_button", 3));
            Device.Tap("order_stores_filters_close");

            Device.Tap("order_stores_store_button");               // PririFen Aeroporto
            // back at the list, the sort and the brand filter stay as chosen
            Assert.DoesNotContain("Frango Dourado Cascais", Device.Back());
            Device.Tap("order_stores_store_button");
            Device.Tap("store_products_product_button");           // Menu PririFen
            Device.Tap("product_menu_level_product_button", 2);   // Wrap de frango
            Device.Tap("product_menu_level_product_button", 3);   // Batatas fritas
            // With the chosen options, the menu comes to 10,90.
            Assert.Contains("product_total TextView \"10,90\"", Device.Tap("product_menu_level_product_button", 6));   // Água
            Device.Tap("product_add_button");
            Device.Tap("store_products_checkout_button");
            // the menu line is edited from checkout: its price follows the new choices
            Device.Tap("Editar");
            Device.Tap("product_menu_level_product_button", 4);   // Salada verde (+0,50)
            Assert.Contains("checkout_item_name TextView \"Menu PririFen 11,40\"", Device.Tap("product_add_button"));
            Device.Tap("Editar");
            Device.Tap("product_menu_level_product_button", 3);   // Batatas fritas again
            Assert.Contains("checkout_item_name TextView \"Menu PririFen 10,90\"", Device.Tap("product_add_button"));
            // The continue button appears only once a table number is typed.
            Assert.Contains("store_checkout_forward Button \"Continuar\"", Device.Type("store_checkout_table", "12"));
            Device.Tap("store_checkout_forward");
            // Redeeming the voucher brings the amount due to 0,00 €.
            Assert.Contains("checkout_voucher_total TextView \"0,00 €\"", Device.Check("checkout_voucher_redeem"));
            Device.Tap("checkout_voucher_invoice_details");
            Assert.Contains("Encomenda confirmada", Device.Tap("checkout_invoice_payment_methods"));

            Device.Tap("alert_dialog_message_positive_button");
            // The balance falls from the seeded 649 to 499, 150 points fewer. The history's first
            // row records the order as a free menu at 0,00 €.
            Assert.Contains("tuga_points TextView \"499\"", Device.Tap("footer_nav_resiste_button"));
            Assert.Matches("#1\\s+.*\\s+.*\\s+.*\\s+transaction_store TextView \"PririFen Aeroporto\"\\s+transaction_total_points TextView \"0,00 € · Menu grátis\"", Device.Tap("list_button_button", 2));

            Device.Back();
            Device.Tap("footer_nav_shop_button");
            Device.Tap("order_takeaway");
            Assert.Contains("\"Encomendas anteriores\"", Device.Tap("order_stores_store_button"));
            // The store offers the previous order, and adding it puts the same 10,90 € in the
            // cart.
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
            Device.Tap("product_menu_level_product_button", 3);   // Batatas fritas, suggested with the burger
            Device.Tap("product_add_button");
            Device.Tap("store_products_checkout_button");
            Device.Check("store_checkout_cutlery");
            // Cutlery and a bag bring the total to 11,90. The spinner's second voucher takes 10%,
            // so 11,90 × 0,9 gives 10,71 €.
            Assert.Contains("store_checkout_total TextView \"11,90\"", Device.Check("store_checkout_add_bag"));
            Device.Tap("store_checkout_forward");
            Device.Tap("spinner_input");
            Assert.Contains("checkout_voucher_total TextView \"10,71 €\"", Device.Tap("android:text1", 2));   // 10% de desconto
            Device.Tap("checkout_voucher_invoice_details");
            Device.Tap("checkout_invoice_payment_methods");

            var form = Device.Tap("store_payment_method_button", 2);   // card
            // The card form points at the gateway path with a numeric id. That URL is needed to
            // drive the confirmation below.
            var url = Regex.Match(form, "http://127\\.0\\.0\\.1:5080/sibs/\\d+").Value;
            Assert.NotEmpty(url);
            // a link to the gateway's home page, which has no path, leaves the form open
            Assert.Contains("WebView \"http://127.0.0.1:5080/\"", Device.Web("http://127.0.0.1:5080/"));
            // The confirmation fails and the server keeps the order with status 4, still holding a
            // line for product 201.
            Assert.Contains("Não foi possível concluir o pagamento", Device.Web(url + "/ConfirmSibs"));
            Assert.Equal(4, Backend.State.Orders.Single().Status);
            Assert.Contains(Backend.State.Orders.Single().Lines, line => line.ProductId == 201);

            Device.Tap("alert_dialog_error_close_button");
            Device.Tap("store_payment_method_button", 1);   // MB WAY
            Device.Check("payment_method_mbway_use_app_number");
            // The approval is set before the tap so that the MB WAY request this tap sends is
            // approved. The order's status then becomes 2.
            Backend.State.ApproveNext();
            Assert.Contains("Encomenda confirmada", Device.Tap("payment_method_mbway_payment"));
            Assert.Equal(2, Backend.State.Orders.Single().Status);

            // the next order's payment methods are left by back, as no payment of it was tried
            Device.Tap("alert_dialog_message_positive_button");
            Device.Tap("footer_nav_shop_button");
            Device.Tap("order_delivery");
            Device.Tap("order_stores_store_button");
            Device.Tap("previous_order_item_add_button");
            Device.Tap("store_products_checkout_button");
            Device.Check("store_checkout_add_bag");
            Device.Type("store_checkout_obs", "Sem cebola");
            Device.Tap("store_checkout_forward");
            Device.Tap("checkout_invoice_payment_methods");
            Assert.Contains("header_subtitle TextView \"NIF para a fatura\"", Device.Back());

            // its observations, kept by the cart, come back at the store's checkout with table service
            Device.Back();
            Device.Back();
            Device.Back();
            Device.Back();
            Device.Tap("order_takeaway");
            Device.Tap("order_stores_store_button");
            Assert.Contains("text_field_input EditText \"Sem cebola\"", Device.Tap("store_products_checkout_button"));
        }

        [Fact]
        public void PlatesOrderedWithPointsSpendThePoints()
        {
            LogIn();
            Device.Tap("footer_nav_shop_button");
            // The first plate is sold out and cannot be chosen.
            Assert.Contains("order_points_button Button \"Esgotado\" (disabled)", Device.Tap("order_points"));   // Kruella Denfer
            Device.Tap("order_points_button", 2);   // Gonçalo Mar, 250 pontos
            Device.Tap("points_product_quantity_increase");
            // A third plate would need 3 × 250 = 750 of the 649 points, so the quantity stops at
            // 2.
            Assert.Contains("points_product_quantity TextView \"2\"", Device.Tap("points_product_quantity_increase"));   // at most 2 of 649 points
            Device.Tap("points_product_add_button");
            // each chosen plate counts at its own points: 149 are left, under the 150 of an Aka Corleone
            Assert.Contains("points_product_add_button Button \"Adicionar\" (disabled)", Device.Tap("order_points_button", 1));
            Device.Tap("prize_header_back");
            Assert.Contains("\"Finalizar encomenda\"", Device.Screen());
            Device.Tap("points_product_add_button");
            Device.Type("order_name", "Ana Martins");
            Device.Type("order_address", "Rua Augusta 10");
            Device.Type("order_address_postalcode", "1100053");
            // The total shows once the address fields are filled: two plates at 250 each give 500
            // points.
            Assert.Contains("store_checkout_total TextView \"500 Pontos\"", Device.Type("order_address_location", "Lisboa"));

            Assert.Contains("O seu pedido foi registado", Device.Tap("store_checkout_forward"));
            // 649 minus 500 leaves 149 on the card.
            Assert.Contains("tuga_points TextView \"149\"", Device.Tap("alert_dialog_message_positive_button"));
        }
    }
}
