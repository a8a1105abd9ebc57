/*
 * Runs three jobs end to end on the test's device against a freshly seeded backend, reading each
 * screen dump the driver returns as text and checking it with substring and regex assertions. The
 * jobs cover the purchase history and reviews, the vouchers, and the inbox. Each tap works on the
 * screen the previous one left, so the steps must stay in order. Some assertions read the
 * backend's in-memory state to prove that a change reached the server.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PririFen.Tests
{
    public class HistoryVouchersInboxTests : JobTest
    {
        // the enabled (tappable) rows of a list on the screen
        private static int Enabled(string screen, string button) => Regex.Matches(screen, "^ *" + button + " Button\r?$", RegexOptions.Multiline).Count;

        [Fact]
        public void HistoryShowsPurchasesAndTheirLinesAndAReviewIsSent()
        {
            LogIn();
            var history = Device.Tap("tuga_resiste_history");
            Assert.Contains("transaction_store TextView \"PririFen Aeroporto\"", history);
            Assert.Contains("transaction_brand_date TextView \"Frango Dourado · ", history);
            Assert.Contains("transaction_total_points TextView \"16,20 € · Pontos 162\"", history);

            // The second argument picks a row by its position, counted from 1. Here that is the
            // second purchase.
            var detail = Device.Tap("history_item_button", 2);
            Assert.Contains("history_detail_item_name TextView \"Sobremesas\"", detail);
            // Carriage returns are dropped so the expected two-line text matches whatever the line
            // ending: a line's name with its total directly on the next line.
            Assert.Contains("history_detail_item_name TextView \"Gelado de baunilha\"\n          history_detail_item_total TextView \"5,30 €\"", detail.Replace("\r", ""));
            Assert.Contains("history_detail_total TextView \"16,20 €\"", detail);
            Device.Back();
            Device.Back();

            var reviews = Device.Tap("tuga_resiste_reviews");
            // Before rating, exactly one visit is still open for review.
            Assert.Equal(1, Enabled(reviews, "history_item_button"));
            Assert.Contains("Como avalia a sua visita?", Device.Tap("history_item_button", 1));
            Device.Tap("rating_star", 4);
            Device.Type("text_input", "Gelado ótimo");
            Assert.Contains("Obrigado pela sua avaliação!", Device.Tap("review_rate"));

            // Closing the thank-you dialog returns to the reviews list, where the rated visit can
            // no longer be tapped.
            reviews = Device.Tap("alert_dialog_message_positive_button");
            Assert.Contains("header_title_big TextView \"Avaliações\"", reviews);
            Assert.Equal(0, Enabled(reviews, "history_item_button"));
            // The fourth star is stored as rating 4 on the server's transaction.
            Assert.Equal(4, Backend.State.Clients[0].Transactions.Single(t => t.Id == 5001).Rating);
        }

        [Fact]
        public void VouchersListAddByCodeAndActivate()
        {
            LogIn();
            var vouchers = Device.Tap("tuga_resiste_vouchers");
            Assert.Contains("voucher_name TextView \"Sobremesa oferta\"", vouchers);
            Assert.Contains("voucher_status TextView \"Utilizado\"", vouchers);

            Device.Type("voucher_footer_number", "NAOEXISTE");
            // An unknown code is refused in an error dialog, which must be closed before the field
            // takes input again.
            Assert.Contains("Não foi possível adicionar o vale.", Device.Tap("voucher_footer_add"));
            Device.Tap("alert_dialog_error_close_button");
            Device.Type("voucher_footer_number", "PRIRI5");
            Assert.Contains("Vale adicionado", Device.Tap("voucher_footer_add"));
            vouchers = Device.Tap("alert_dialog_message_positive_button");
            Assert.Contains("voucher_name TextView \"5 € de desconto\"", vouchers);

            var voucher = Device.Tap("voucher_item_button", 2);
            Assert.Contains("voucher_number TextView \"VERAO2024\"", voucher);
            Assert.Contains("voucher_status TextView \"Inativo\"", voucher);
            Assert.Contains("Vale ativado", Device.Tap("voucher_activate"));
            voucher = Device.Tap("alert_dialog_message_positive_button");
            Assert.Contains("voucher_status TextView \"Ativo\"", voucher);
            Assert.DoesNotContain("voucher_activate", voucher);
            // Back alone shows the change on the list: the voucher name is followed, at most one
            // line further on, by the active status.
            Assert.Matches("voucher_name TextView \"Sobremesa oferta\"\\s+.*\\s+voucher_status TextView \"Ativo\"", Device.Back());
        }

        [Fact]
        public void InboxOpensTheLinkedItemsMarksReadAndArchivesBySwipe()
        {
            Assert.Contains("footer_nav_notifications_pending", LogIn());
            var inbox = Device.Tap("footer_nav_notifications_button");
            // Opening the inbox clears the pending marker and marks every message read on the
            // server, not only the visible ones.
            Assert.Matches("#1\\s+notification_item_root_layout RelativeLayout\\s+notification_icon ImageView\\s+notification_title TextView \"Pontos a dobrar\"", inbox);
            Assert.DoesNotContain("footer_nav_notifications_pending", inbox);
            Assert.All(Backend.State.Clients[0].Messages, m => Assert.True(m.Read));

            Assert.Contains("highlight_details_title TextView \"Pontos a dobrar\"", Device.Tap("notification_item_button", 1));
            Device.Back();
            Assert.Contains("review_questions", Device.Tap("notification_item_button", 2));
            Device.Back();
            Assert.Contains("wall_of_fame_title TextView \"Bem-vindo à app\"", Device.Tap("notification_item_button", 4));
            Device.Back();

            // The swipe archives the first row. Leaving and reopening the inbox shows the server
            // dropped it, so four rows become three.
            Assert.DoesNotContain("Pontos a dobrar", Device.Swipe("notifications_list", 1));
            Device.Tap("footer_nav_resiste_button");
            inbox = Device.Tap("footer_nav_notifications_button");
            Assert.Contains("notifications_list RecyclerView (3 items)", inbox);
            Assert.DoesNotContain("Pontos a dobrar", inbox);
        }
    }
}
