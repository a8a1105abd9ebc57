/*
 * Runs the home-screen jobs: accepting new terms, opening each linked screen and coming back, the
 * news and its sharing, the card's statistics, and a purchase registered outside the app. Some
 * jobs build a second driver on the same data folder, which acts as a restart of the app. One
 * builds a driver on a subfolder, which acts as another phone. That subfolder lies inside the data
 * folder, so the base class's recursive delete removes it too.
 */
using PririFen.Device;
using RestaurantApp;
using Xunit;

namespace PririFen.Tests
{
    // Jobs 4, 5 and 8: the home screen (loyalty card), the news and the card's statistics.
    public class HomeTests : JobTest
    {
        [Fact]
        public void HomeAsksForTheNewTermsShowsTheCardAndOpensEachScreen()
        {
            // Bruno Costa accepted terms version 0: the home screen asks again
            var home = LogIn("913456789", "Frango2023");
            Assert.Contains("alert_dialog_radio_title TextView \"Novos termos e condições\"", home);
            // Both radio choices are checked before the positive button accepts the terms and
            // closes the dialog.
            Device.Check("alert_dialog_radio_top_left_button");
            Device.Check("alert_dialog_radio_bottom_right_button");
            home = Device.Tap("alert_dialog_radio_positive_button");
            Assert.DoesNotContain("[dialog]", home);
            Assert.Contains("tuga_qrcode ImageButton [QR \"913456789\"]", home);
            Assert.Contains("tuga_points TextView \"89\"", home);
            Assert.Contains("tuga_resiste_highlight_button", home);

            // For each pair, the link must open a screen with that big header title, and the
            // header's back button must land on the home screen that shows the points.
            foreach (var (link, title) in new[] { ("tuga_resiste_vouchers", "Vales"), ("tuga_resiste_history", "Histórico"), ("tuga_resiste_reviews", "Avaliações"), ("tuga_resiste_stats", "Estatísticas"), ("tuga_resiste_news", "Novidades") })
            {
                Assert.Contains("header_title_big TextView \"" + title + "\"", Device.Tap(link));
                Assert.Contains("tuga_points", Device.Tap("header_back"));
            }
            Assert.Contains("friendly_offer_main_invite", Device.Tap("tuga_resiste_highlight_button"));
            Device.Back();
            // The challenges tab is disabled, so tapping it leaves the footer as it was.
            Assert.Contains("footer_nav_challenges_button Button \"Desafios\" (disabled)", Device.Tap("footer_nav_challenges_button"));
            Assert.Contains("tuga_points", Device.Tap("footer_nav_resiste_button"));

            // the accepted terms are kept by the server
            var restarted = new DeviceDriver(DataFolder);
            restarted.Launch();
            // A restarted app opens on the start-up highlight. Its action leads home, where the
            // terms are not asked for again.
            home = restarted.Tap("highlight_action");
            Assert.Contains("tuga_points", home);
            Assert.DoesNotContain("[dialog]", home);

            // Carla Sousa, on her phone, is outside the friendly-offer campaign: the news carousel takes the banner's place
            var carla = new DeviceDriver(System.IO.Path.Combine(DataFolder, "carla"));
            home = LogIn("914567890", "Lisboa2024", carla);
            Assert.DoesNotContain("tuga_resiste_highlight_button", home);
            Assert.Contains("tuga_resiste_news_list RecyclerView (3 items)", home);
            Assert.Contains("highlight_details_title TextView \"Frango Dourado em Cascais\"", carla.Tap("tuga_resiste_news_item_button", 2));
        }

        [Fact]
        public void NewsOpenAnItemThatSharesAndTheFeaturedOneGreetsAtStart()
        {
            LogIn();
            Assert.Contains("highlights_container RecyclerView (3 items)", Device.Tap("tuga_resiste_news"));
            var detail = Device.Tap("highlight_action", 2);
            Assert.Contains("highlight_details_title TextView \"Frango Dourado em Cascais\"", detail);
            Assert.Contains("highlight_details_content WebView \"A loja Frango Dourado de Cascais está em obras", detail);
            Assert.Contains("chooser \"Partilhar\": Intent { act=android.intent.action.SEND typ=image/* (has extras) }", Device.Tap("highlight_details_share"));

            var restarted = new DeviceDriver(DataFolder);
            // Without a new login, the restart greets with the featured news, and its action
            // reaches a home showing the seeded balance.
            Assert.Contains("highlight_title TextView \"Pontos a dobrar\"", restarted.Launch());
            Assert.Contains("tuga_points TextView \"649\"", restarted.Tap("highlight_action"));
        }

        [Fact]
        public void StatisticsAreTheSumsOfTheCardsTransactions()
        {
            LogIn();
            var statistics = Device.Tap("tuga_resiste_stats");
            // These sums agree with the balance shown elsewhere: 799 earned minus 150 redeemed
            // gives 649.
            Assert.Contains("statistics_points_earned TextView \"799\"", statistics);
            Assert.Contains("statistics_points_redeemed TextView \"150\"", statistics);
            Assert.Contains("statistics_redeemed TextView \"1\"", statistics);
            Assert.Contains("statistics_discount TextView \"0,00 €\"", statistics);
        }

        [Fact]
        public void APurchaseRegisteredByInvoiceCodeShowsItsPointsAfterPullToRefresh()
        {
            Assert.Contains("tuga_points TextView \"649\"", LogIn());

            // the library's loyalty client, with the card the app saved on the phone, registers a 14,30 € purchase
            Loyalty.url = "http://127.0.0.1:5080/loyalty/";
            var loyalty = new Loyalty(1, "PRIRIFEN-LOYALTY-APP", 1, null);
            Assert.NotNull(loyalty.Client);
            Assert.True(loyalty.RegisterTransactionQRCode("FS PF001/2024-0815"));

            // The home screen keeps the old balance until the pull to refresh. The new 792 is 649
            // plus 143 points for 14,30 €, at the ten points per euro seen in the history, where
            // 16,20 € gives 162.
            Assert.Contains("tuga_points TextView \"649\"", Device.Screen());
            Assert.Contains("tuga_points TextView \"792\"", Device.Refresh("tuga_refresh"));
        }
    }
}
