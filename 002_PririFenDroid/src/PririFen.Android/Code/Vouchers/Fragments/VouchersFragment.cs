/*
 * Shows the user's promotion vouchers in a list followed by a footer row for adding a voucher by
 * number and opening the terms. On first display the fragment fetches the vouchers on a background
 * task, then binds them on the UI thread through a nested adapter. The adapter raises events for
 * item taps, terms-link taps and the add button, and the fragment turns these into navigation or
 * an add request. A successful add shows a message and reloads the list. The fetched list lives on
 * the fragment, so a recreated view rebinds it without fetching again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using PririFen.Droid.Code.Components;
using PririFen.Droid.Code.Settings.Fragments;
using RestaurantApp;
using Unified.Droid.Utils;
using static RestaurantApp.Loyalty;

namespace PririFen.Droid.Code.Vouchers.Fragments
{
    public class VouchersFragment : Fragment
    {

        #region Properties

        /// <summary>
        /// Looked up through View on every access, so it can only be used once OnCreateView has
        /// returned a view.
        /// </summary>
        private RecyclerView VouchersRecyclerView => View.FindViewById<RecyclerView>(Resource.Id.vouchers_list);
        /// <summary>
        /// Stays null until a fetch completes, and is also null after a fetch that returned
        /// nothing; ApplyVouchers treats null as a failed load.
        /// </summary>
        private List<PromotionVoucher> Vouchers { get; set; }

        private VoucherAdapter VouchersRecyclerViewAdapter { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Shows the loading indicator, runs the fetch off the UI thread, then binds the result and
        /// hides the indicator back on the UI thread. The await keeps the bind from running before
        /// Vouchers is assigned.
        /// </summary>
        private async void LoadVouchersAsync()
        {
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });

            await Task.Run(() =>
            {
                Vouchers = DroidManager.Instance.LoyaltyManager.GetPromotionVouchers();
            });

            RunOnUIThread(() =>
            {
                ApplyVouchers();
                LoadingComponent.ToggleLoading(false);
            });
        }

        /// <summary>
        /// Either reports a failed load or builds a fresh adapter over the current list and
        /// attaches it with a vertical linear layout.
        /// </summary>
        private void ApplyVouchers()
        {
            if (Vouchers == null)
            {
                // The variable is declared before it is assigned so the button lambda can capture
                // it and dismiss the same dialog it belongs to. Dismissing then requests
                // navigation back, so the user leaves a screen that has nothing to show.
                AlertDialogError alertDialog = null;
                alertDialog = new AlertDialogError(Activity,
                    GetString(Resource.String.unavailable),
                    GetString(Resource.String.dialog_unable_to_load_message),
                    null, (c, e) =>
                    {
                        alertDialog.Dismiss();
                        RequestReturnNavigation(false);
                    });
                alertDialog.Show();
                return;
            }

            VouchersRecyclerViewAdapter = new VoucherAdapter(Activity)
            {
                Vouchers = Vouchers
            };

            // Removing the handler before adding it keeps exactly one subscription per adapter
            // even if this code runs again for the same instance. The same pattern is used for the
            // two footer events below.
            VouchersRecyclerViewAdapter.VoucherItemButtonClick -= VoucherClickedEvent;
            VouchersRecyclerViewAdapter.VoucherItemButtonClick += VoucherClickedEvent;

            VouchersRecyclerViewAdapter.FooterTermsLinkClick -= FooterTermsLinkClickedEvent;
            VouchersRecyclerViewAdapter.FooterTermsLinkClick += FooterTermsLinkClickedEvent;

            VouchersRecyclerViewAdapter.FooterAddButtonClick -= FooterAddButtonClickedEvent;
            VouchersRecyclerViewAdapter.FooterAddButtonClick += FooterAddButtonClickedEvent;

            VouchersRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));

            VouchersRecyclerView.SetAdapter(VouchersRecyclerViewAdapter);
        }

        /// <summary>
        /// Runs on the background task started by FooterAddButtonClickedEvent. Only the
        /// voucherAdicionadoxSucesso result counts as added; every other result value is treated as
        /// a failure.
        /// </summary>
        private void AddVoucher(string voucher)
        {
            ActiveVoucherResult addVoucherResult = DroidManager.Instance.LoyaltyManager.CreateForExternalVoucher(voucher, true);
            bool added = addVoucherResult == ActiveVoucherResult.voucherAdicionadoxSucesso;

            RunOnUIThread(() =>
            {
                HandleVoucherResult(added);
            });
        }

        /// <summary>
        /// Hides the loading indicator that FooterAddButtonClickedEvent turned on. A failure shows
        /// an error dialog and leaves the list unchanged. A success shows a confirmation and
        /// reloads the list so the new voucher appears.
        /// </summary>
        private void HandleVoucherResult(bool result)
        {
            LoadingComponent.ToggleLoading(false);

            if (!result)
            {
                new AlertDialogError(Activity,
                    GetString(Resource.String.vouchers_error_add_voucher_title),
                    GetString(Resource.String.vouchers_error_add_voucher_message)).Show();

                return;
            }

            new AlertDialogMessage(Activity,
                GetString(Resource.String.vouchers_success_add_voucher_title),
                GetString(Resource.String.vouchers_success_add_voucher_message)).Show();

            Task.Run(() => 
            {
                LoadVouchersAsync();
            });
        }

        #endregion

        #region Events

        /// <summary>
        /// The adapter has already resolved the tapped button to its voucher, so this only opens
        /// the detail screen for it.
        /// </summary>
        private void VoucherClickedEvent(object sender, PromotionVoucher e)
        {
            RequestNavigationTo(new VoucherFragment(e));
        }

        private void FooterTermsLinkClickedEvent(object sender, string e)
        {
            // The terms span in the footer is created with the page name "terms"; any other page
            // name is ignored.
            if(e == "terms")
                RequestNavigationTo(new LegalFragment(LegalFragment.ContentTypes.TermsAndConditions));
        }

        /// <summary>
        /// Turns the loading indicator on before the add request, which blocks on the loyalty
        /// manager, is moved off the UI thread. HandleVoucherResult turns the indicator off again.
        /// </summary>
        private void FooterAddButtonClickedEvent(object sender, string e)
        {
            LoadingComponent.ToggleLoading(true);

            Task.Run(() =>
            {
                AddVoucher(e);
            });
        }

        #endregion

        #region Override Methods

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.VouchersFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            HookHeaderComponent(GetString(Resource.String.vouchers));
            HeaderComponent.SetMessage(GetString(Resource.String.vouchers_header_message));

            // A view recreated while the fragment instance survives reuses the already fetched
            // list, so no second fetch is made.
            if (Vouchers != null)
                ApplyVouchers();
            else
                LoadVouchersAsync();
        }

        #endregion
        /// <summary>
        /// Lays out one row per voucher and then a single footer row. Voucher rows are bound from
        /// Vouchers by position. The footer carries the voucher-number field, the terms text and
        /// the add button.
        /// </summary>
        private class VoucherAdapter : RecyclerView.Adapter
        {
            #region Events

            public event EventHandler<PromotionVoucher> VoucherItemButtonClick;

            public event EventHandler<string> FooterTermsLinkClick;

            public event EventHandler<string> FooterAddButtonClick;

            #endregion
            #region Enums

            private enum ViewType
            {
                Voucher,
                Footer
            }

            #endregion

            #region Properties

            public List<PromotionVoucher> Vouchers { get; set; }

            /// <summary>
            /// Used to resolve strings and passed to the voucher text helpers during binding.
            /// </summary>
            private Activity Activity { get; set; }

            /// <summary>
            /// Replaced on each footer bind, so the add button reads the text field of the most
            /// recently bound footer.
            /// </summary>
            private TextFieldComponent VoucherNumberTextField { get; set; }

            #endregion

            #region Constructor

            public VoucherAdapter(Activity activity)
            {
                Activity = activity;
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Builds the labelled voucher-number field and, when the terms format string is not
            /// blank, renders the highlighted phrase as a coloured, underlined, clickable span.
            /// </summary>
            private void BindFooter(VoucherFooterViewHolder holder)
            {
                var baseView = holder as VoucherFooterViewHolder;

                VoucherNumberTextField = new TextFieldComponent(baseView.VoucherNumberView)
                {
                    TextLabel = Activity.GetString(Resource.String.voucher_number)
                };

                string termsFormat = Activity.GetString(Resource.String.vouchers_terms);

                if (!string.IsNullOrWhiteSpace(termsFormat))
                {
                    string termsHighlighted = Activity.GetString(Resource.String.vouchers_terms_highlighted);

                    // For example, a format of "Accept the {0}" with the highlighted phrase
                    // "terms" gives "Accept the terms". The phrase then starts at index 11 and
                    // ends at 16, and those bounds are used by all three spans.
                    termsFormat = string.Format(termsFormat, termsHighlighted);

                    baseView.TermsTextView.Text = termsFormat;

                    SpannableString mSpan = new SpannableString(baseView.TermsTextView.Text);

                    int startSpan = termsFormat.IndexOf(termsHighlighted);
                    int endSpan = startSpan + termsHighlighted.Length;

                    mSpan.SetSpan(new ForegroundColorSpan(DroidManager.Configuration.AppConfig.Color_1), startSpan, endSpan, SpanTypes.ExclusiveExclusive);
                    mSpan.SetSpan(new UnderlineSpan(), startSpan, endSpan, SpanTypes.ExclusiveExclusive);

                    TermsClickableSpan termsClick = new TermsClickableSpan("terms");
                    // The adapter's own subscribers are attached to the span, so a tap on the
                    // phrase reaches the fragment with the page name "terms".
                    termsClick.LinkClicked += this.FooterTermsLinkClick;

                    mSpan.SetSpan(termsClick, startSpan, endSpan, SpanTypes.ExclusiveExclusive);

                    baseView.TermsTextView.SetText(mSpan, TextView.BufferType.Spannable);
                    // Without LinkMovementMethod, taps on the TextView would not be delivered to
                    // the ClickableSpan.
                    baseView.TermsTextView.MovementMethod = LinkMovementMethod.Instance;
                }

                // Footer holders can be rebound, so the handler is removed before it is added to
                // keep a single subscription.
                baseView.AddButton.Click -= FooterAddButtonClickedEvent;
                baseView.AddButton.Click += FooterAddButtonClickedEvent;
            }

            #endregion

            #region Events

            /// <summary>
            /// Recovers the voucher from the button's Tag, which OnBindViewHolder sets to the
            /// voucher's COD_VALE. Because the lookup goes by code rather than by row position, it
            /// matches the voucher currently bound to that button. If no voucher has that code, no
            /// event is raised.
            /// </summary>
            private void VoucherItemButtonClickedEvent(object sender, EventArgs e)
            {
                long? codVale = (long)(sender as Button)?.Tag;

                if (!codVale.HasValue)
                    return;

                PromotionVoucher voucher = Vouchers.FirstOrDefault(query => query.COD_VALE == codVale);

                if (voucher == null)
                    return;

                VoucherItemButtonClick?.Invoke(sender, voucher);
            }

            private void FooterAddButtonClickedEvent(object sender, EventArgs e)
            {
                FooterAddButtonClick?.Invoke(this, VoucherNumberTextField.Text);
            }

            #endregion

            #region Override Methods

            /// <summary>
            /// Adds one row for the footer, so a null or empty list still shows the footer as its
            /// only row.
            /// </summary>
            public override int ItemCount => (Vouchers?.Count ?? 0) + 1;

            /// <summary>
            /// The footer branch returns before Vouchers is indexed, which keeps the last position
            /// from reading past the list.
            /// </summary>
            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                if (GetItemViewType(position) == (int)ViewType.Footer)
                {
                    BindFooter(holder as VoucherFooterViewHolder);
                    return;
                }

                var voucher = Vouchers[position];
                var baseView = holder as VoucherViewHolder;

                baseView.NameTextView.Text = voucher.NOME;
                baseView.DiscountTextView.Text = voucher.GetDiscountText(Activity);
                baseView.StatusTextView.Text = voucher.GetStatusText(Activity);

                // Chooses one of three looks. Used vouchers get Color_1 status text and the
                // configured item background. Valid vouchers get the primary colours only when
                // ApplyDisabledTextStyle is set. Every other case, including Valid without that
                // flag, gets the gray disabled look, with a dimmed arrow when the flag is set.
                if (voucher.ESTADOEnum == PromotionVoucher.ESTADOENUM.Used)
                {
                    baseView.StatusTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);

                    if (DroidManager.Configuration.AppConfig.VouchersPageConfig.ItemBackgroundDrawable != null)
                        baseView.RootLayout.Background = DroidManager.Configuration.AppConfig.VouchersPageConfig.ItemBackgroundDrawable;
                    else
                        baseView.RootLayout.SetBackgroundColor(DroidManager.Configuration.AppConfig.Color_2);

                    if (DroidManager.Configuration.AppConfig.VouchersPageConfig.ApplyDisabledTextStyle)
                    {
                        baseView.NameTextView.SetTextColor(DroidManager.Configuration.AppConfig.FontColor);
                        baseView.DiscountTextView.SetTextColor(DroidManager.Configuration.AppConfig.FontColor);

                        baseView.ForwardImage.Alpha = 1;
                    }
                }
                else if (voucher.ESTADOEnum == PromotionVoucher.ESTADOENUM.Valid && DroidManager.Configuration.AppConfig.VouchersPageConfig.ApplyDisabledTextStyle)
                {
                    baseView.RootLayout.SetBackgroundColor(DroidManager.Configuration.AppConfig.Color_2);

                    baseView.NameTextView.SetTextColor(DroidManager.Configuration.AppConfig.FontColor);
                    baseView.DiscountTextView.SetTextColor(DroidManager.Configuration.AppConfig.FontColor);

                    baseView.StatusTextView.SetTextColor(Utils.GrayColor);

                    baseView.ForwardImage.Alpha = 1;
                }
                else
                {
                    baseView.StatusTextView.SetTextColor(Utils.GrayColor);

                    if (DroidManager.Configuration.AppConfig.VouchersPageConfig.ItemDisabledBackgroundDrawable != null)
                        baseView.RootLayout.Background = DroidManager.Configuration.AppConfig.VouchersPageConfig.ItemDisabledBackgroundDrawable;
                    else
                        baseView.RootLayout.SetBackgroundColor(Utils.LightGrayColor);

                    if (DroidManager.Configuration.AppConfig.VouchersPageConfig.ApplyDisabledTextStyle)
                    {
                        baseView.NameTextView.SetTextColor(Utils.GrayColor);
                        baseView.DiscountTextView.SetTextColor(Utils.GrayColor);
                        baseView.StatusTextView.SetTextColor(Utils.GrayColor);

                        baseView.ForwardImage.Alpha = 0.5f;
                    }
                }

                // Storing the code on the button lets the shared click handler find the voucher.
                // Removing the handler before adding it keeps recycled holders from firing twice.
                baseView.VoucherButton.Tag = voucher.COD_VALE;
                baseView.VoucherButton.Click -= VoucherItemButtonClickedEvent;
                baseView.VoucherButton.Click += VoucherItemButtonClickedEvent;

                if(DroidManager.Configuration.AppConfig.VouchersPageConfig.ItemElevation > 0)
                {
                    // Earlier rows get slightly more elevation, so each row appears to sit above
                    // the one below it. For example, with ItemElevation 2 and three vouchers,
                    // ItemCount is 4: position 0 gets 2 + 4 × 0.1 = 2.4 and position 2 gets 2.2,
                    // before ScreenUtils.GetPixels converts the value.
                    baseView.RootLayout.Elevation = (float)ScreenUtils.GetPixels(DroidManager.Configuration.AppConfig.VouchersPageConfig.ItemElevation + (ItemCount - position) * .1);
                }
            }

            /// <summary>
            /// Any position at or past the voucher count is the footer. With three vouchers,
            /// positions 0–2 are voucher rows and 3 is the footer; with a null list, position 0 is
            /// the footer.
            /// </summary>
            public override int GetItemViewType(int position)
            {
                if (position >= (Vouchers?.Count ?? 0))
                    return (int)ViewType.Footer;
                else
                    return (int)ViewType.Voucher;
            }

            /// <summary>
            /// Inflates the footer template or the item template to match the view type returned by
            /// GetItemViewType.
            /// </summary>
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                if (viewType == (int)ViewType.Footer)
                {
                    var viewFooterItem = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.VoucherFooterTemplate, parent, false);

                    return new VoucherFooterViewHolder(viewFooterItem);
                }
                else
                {
                    var viewVoucher = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.VoucherItemTemplate, parent, false);

                    return new VoucherViewHolder(viewVoucher);
                }
            }

            #endregion
        }

        /// <summary>
        /// Caches the views of one voucher row so that binding does not search the layout again.
        /// </summary>
        private class VoucherViewHolder : RecyclerView.ViewHolder
        {
            #region Properties

            public RelativeLayout RootLayout { get; set; }

            public TextView NameTextView { get; set; }

            public TextView DiscountTextView { get; set; }

            public TextView StatusTextView { get; set; }

            public ImageView ForwardImage { get; set; }

            public Button VoucherButton { get; set; }

            #endregion

            #region Constructor

            public VoucherViewHolder(View itemView) : base(itemView)
            {
                RootLayout = itemView.FindViewById<RelativeLayout>(Resource.Id.voucher_item_root);
                NameTextView = itemView.FindViewById<TextView>(Resource.Id.voucher_name);
                DiscountTextView = itemView.FindViewById<TextView>(Resource.Id.voucher_discount);
                StatusTextView = itemView.FindViewById<TextView>(Resource.Id.voucher_status);
                ForwardImage = itemView.FindViewById<ImageView>(Resource.Id.voucher_forward);

                VoucherButton = itemView.FindViewById<Button>(Resource.Id.voucher_item_button);
            }

            #endregion
        }

        /// <summary>
        /// Caches the add button, the container that TextFieldComponent wraps, and the terms
        /// TextView.
        /// </summary>
        private class VoucherFooterViewHolder : RecyclerView.ViewHolder
        {
            #region Properties

            public Button AddButton { get; set; }

            public View VoucherNumberView { get; set; }
            public TextView TermsTextView { get; set; }

            #endregion

            #region Constructor

            public VoucherFooterViewHolder(View itemView) : base(itemView)
            {
                AddButton = itemView.FindViewById<Button>(Resource.Id.voucher_footer_add);
                VoucherNumberView = itemView.FindViewById<View>(Resource.Id.voucher_footer_number);
                TermsTextView = itemView.FindViewById<TextView>(Resource.Id.voucher_footer_terms);
            }

            #endregion
        }

        /// <summary>
        /// Carries a fixed page name and reports it through LinkClicked when the span is tapped;
        /// with no subscribers, the tap does nothing.
        /// </summary>
        private class TermsClickableSpan : ClickableSpan
        {
            #region Events

            public event EventHandler<string> LinkClicked;

            #endregion

            #region Properties

            private string PageName { get; set; }

            #endregion

            #region Constructor

            public TermsClickableSpan(string pageName)
            {
                PageName = pageName;
            }

            #endregion

            #region Override Methods

            public override void OnClick(View widget)
            {
                LinkClicked?.Invoke(this, PageName);
            }

            #endregion
        }
    }
}
