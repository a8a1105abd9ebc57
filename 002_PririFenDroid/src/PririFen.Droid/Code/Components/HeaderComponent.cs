/*
 * Binds a top header found in an existing layout and offers setters for its title, subtitle,
 * message, colors and back button. Hook locates the header root, shows or hides the filter button
 * with a matching title margin, and wires the back button to a single replaceable handler. When
 * the root is missing, the returned object has no HeaderView, the view getters yield null and the
 * setters that check for null do nothing. A private routine can pad the sibling ScrollView or
 * ListView by the header's measured height once layout has run.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Threading.Tasks;
using Unified.Droid.Utils;

namespace PririFen.Droid.Code.Components
{
    public class HeaderComponent
    {
        #region Events Region
		/// <summary>
        /// Evento de tap no botão back
        /// </summary>
        private event EventHandler _backTapped;

        /// <summary>
        /// Evento de tap no botão back
        /// </summary>
        public event EventHandler BackTapped
        {
            // Subscribing replaces any previous handler rather than adding to it, and
            // unsubscribing clears whatever handler is set regardless of the one passed. Both
            // toggle the back button's visibility. Example: adding A then B leaves only B, and
            // removing A then clears B.
            add => SetBackTappedEvent(value);
            remove => SetBackTappedEvent(null);
        }

        /// <summary>
        /// Sempre que o botão back for tapped
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackViewClickEvent(object sender, EventArgs e)
        {
            // Forwards the click arguments with the header as sender.
            _backTapped?.Invoke(this, e);
        }
		#endregion Events Region

        #region UI Objects Region
        private RelativeLayout HeaderView { get; set; }

        private ImageButton BackView
        {
            get
            {
                // The getters search HeaderView on each access and return null when Hook found no
                // root; the null checks in the setters rely on this.
                var backButton = HeaderView?.FindViewById<ImageButton>(Resource.Id.header_back);

                return backButton;
            }
        }

        private TextView BigTitleView
        {
            get
            {
                var bigTitleView = HeaderView?.FindViewById<TextView>(Resource.Id.header_title_big);

                return bigTitleView;
            }
        }

        private TextView SubtitleView
        {
            get
            {
                var subtitleView = HeaderView?.FindViewById<TextView>(Resource.Id.header_subtitle);

                return subtitleView;
            }
        }

        private TextView MessageView
        {
            get
            {
                var messageView = HeaderView?.FindViewById<TextView>(Resource.Id.header_message);

                return messageView;
            }
        }

        public Button FilterButton
        {
            get
            {
                // Public so callers can attach their own click handling; Hook only sets its
                // visibility.
                var filterButton = HeaderView?.FindViewById<Button>(Resource.Id.header_filter);

                return filterButton;
            }
        }

        #endregion UI Objects Region

        #region Properties Region
        /// <summary>
        /// Controla se deve desativar a recomposição do scroll ao tamanho do Header
        /// </summary>
        public bool PreventScrollReset { get; set; }

        #endregion Properties Region

        #region Static Methods Region
        /// <summary>
        /// Método para nova instância do HeaderComponent
        /// </summary>
        /// <param name="view"></param>
        /// <param name="resourceID"></param>
        /// <returns></returns>
        public static HeaderComponent Hook(View view, int? resourceID = null, bool preventScrollReset = false, bool showFilter = false)
        {
            RelativeLayout rootView = null; //Objecto principal

            // Se não enviar ID do header será o generico
            if (!resourceID.HasValue)
                resourceID = Resource.Id.header_root;

            try
            {
                rootView = view.FindViewById<RelativeLayout>((int)resourceID);
            }
            catch (Exception ex)
            {
                // A failed lookup is logged and leaves rootView null, producing a header whose
                // views all resolve to null.
                ex.LogException();
            }

            var header = new HeaderComponent();

            if (rootView != null)
            {
                header.HeaderView = rootView;
                var bigTitleLayout = header.BigTitleView.LayoutParameters as RelativeLayout.LayoutParams;

                // With the filter shown, the title's right margin drops to 0; otherwise the title
                // keeps GetPixels(25) on its right. The params are written back so the change
                // takes effect.
                if (showFilter)
                {
                    header.FilterButton.Visibility = ViewStates.Visible;
                    bigTitleLayout.RightMargin = 0;
                }
                else
                {
                    header.FilterButton.Visibility = ViewStates.Gone;
                    bigTitleLayout.RightMargin = (int)ScreenUtils.GetPixels(25);
                }

                header.BigTitleView.LayoutParameters = bigTitleLayout;

                //Subscrição dos eventos
                header.BackView.Click += header.BackViewClickEvent;

                // Copied only when a root was found; otherwise it stays false.
                header.PreventScrollReset = preventScrollReset;
            }

            return header;
        }
        #endregion Static Methods Region

        #region Public Methods Region
        /// <summary>
        /// Setup do background color
        /// </summary>
        /// <param name="color"></param>
        public void SetBackgroundColor(Android.Graphics.Color color)
        {
            HeaderView.SetBackgroundColor(color);
        }

        /// <summary>
        /// Setup do Title color
        /// </summary>
        /// <param name="color"></param>
        public void SetTitleColor(Android.Graphics.Color color)
        {
            this.BigTitleView.SetTextColor(color);
        }
        #endregion Public Methods Region

        #region Private Methods Region

        /// <summary>
        /// Setup da recomposição do scroll ao tamanho do Header
        /// </summary>
        private void SetSmartScroll()
        {
            // Measured height is 0 until layout has run, so a background task polls every 50 ms.
            // It then posts this method to the main looper, where the check passes and the padding
            // is applied on the UI thread.
            if (this.HeaderView.MeasuredHeight <= 0)
            {
                _ = Task.Run(async () =>
                {
                    while (this.HeaderView.MeasuredHeight <= 0)
                    {
                        // Small delay to reduce processing
                        await Task.Delay(50);
                    }

                    // Post back on the main thread
                    new Android.OS.Handler(Looper.MainLooper).Post(SetSmartScroll);
                    return;
                });
                return;
            }

            // Expects the header and the scrolling content to be siblings in a RelativeLayout; any
            // other parent ends the routine without changes.
            var parent = this.HeaderView.Parent as RelativeLayout;

            // Validation
            if (parent == null)
                return;

            // Desactivar o clip children
            parent.SetClipChildren(false);

            int contentIndex = 0;

            // Sombra
            if (parent.GetChildAt(contentIndex) is ImageView)
                contentIndex++;

            // Example: a header measured at 120 px gives the scroll content or list a top padding
            // of 120 px, so its first item starts that far down.
            int headerSize = this.HeaderView.MeasuredHeight;

            var scrollView = parent.GetChildAt(contentIndex) as ScrollView;

            if (scrollView != null)
            {
                // For a ScrollView the padding goes on its first child, keeping that child's other
                // paddings; this branch does not reset the scroll position.
                var contentLayout = scrollView.GetChildAt(0);

                if (contentLayout != null)
                    contentLayout.SetPadding(contentLayout.PaddingLeft, headerSize, contentLayout.PaddingRight, contentLayout.PaddingBottom);
                return;
            }

            var listView = parent.GetChildAt(contentIndex) as ListView;

            if (listView != null)
            {
                listView.SetPadding(listView.PaddingLeft, headerSize, listView.PaddingRight, listView.PaddingBottom);

                if (!PreventScrollReset)
                    listView.SmoothScrollToPositionFromTop(0, 0);
            }
        }

        /// <summary>
        /// Setup do evento de back
        /// </summary>
        /// <param name="eventHandler"></param>
        private void SetBackTappedEvent(EventHandler eventHandler)
        {
            // Without a back button the call returns early and leaves _backTapped as it was.
            if (BackView == null)
                return;

            // Cleared first so at most one handler is attached.
            _backTapped = null;

            // Se nulo desativa a View
            if (eventHandler == null)
            {
                this.BackView.Visibility = ViewStates.Gone;
            }
            else
            {
                this.BackView.Visibility = ViewStates.Visible;
                _backTapped += eventHandler;
            }

        }
        #endregion Private Methods Region

        #region UI Setup Region
        /// <summary>
        /// Setup do título
        /// </summary>
        /// <param name="title"></param>
        public void SetTitle(string title)
        {
            // A null title becomes empty, which then hides the title view below.
            title ??= "";

            if (BigTitleView != null)
            {
                BigTitleView.Text = title;

                if (string.IsNullOrWhiteSpace(title))
                {
                    BigTitleView.Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// Setup do título
        /// </summary>
        /// <param name="title"></param>
        public void SetTitle(Java.Lang.ICharSequence text, TextView.BufferType type)
        {
            BigTitleView?.SetText(text, type);
        }

        /// <summary>
        /// Ler o titulo
        /// </summary>
        /// <param name="title"></param>
        public string GetTitle()
        {
            // Returns null when the header has no title view.
            return BigTitleView?.Text;
        }

        /// <summary>
        /// Setup do Subtítulo
        /// </summary>
        /// <param name="subtitle"></param>
        public void SetSubtitle(string subtitle)
        {
            if (SubtitleView == null)
                return;

            // Blank input hides the view and keeps its previous text; only non-blank input updates
            // the text.
            if (string.IsNullOrWhiteSpace(subtitle))
            {
                this.SubtitleView.Visibility = ViewStates.Gone;
            }
            else
            {
                this.SubtitleView.Visibility = ViewStates.Visible;
                SubtitleView.Text = subtitle;
            }
        }

        /// <summary>
        /// Setup da mensagem
        /// </summary>
        /// <param name="message"></param>
        public void SetMessage(string message)
        {
            if (MessageView == null)
                return;

            // Same rule as SetSubtitle.
            if (string.IsNullOrWhiteSpace(message))
            {
                this.MessageView.Visibility = ViewStates.Gone;
            }
            else
            {
                this.MessageView.Visibility = ViewStates.Visible;
                MessageView.Text = message;
            }
        }

        /// <summary>
        /// Remover a back e deixar o título à esquerda
        /// </summary>
        public void SetBackView()
        {
            if (BackView != null)
            {
                this.BackView.Visibility = ViewStates.Gone;


                // The title moves to a GetPixels(25) left margin; _backTapped is left as it was,
                // but no visible button remains to fire it.
                var bigTitleLayout = (RelativeLayout.LayoutParams)BigTitleView.LayoutParameters;

                bigTitleLayout.LeftMargin = (int)ScreenUtils.GetPixels(25);

                BigTitleView.LayoutParameters = bigTitleLayout;
            }
        }
        #endregion UI Setup Region
    }
}
