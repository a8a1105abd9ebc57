/*
 * Binds a bottom navigation bar found inside an existing view hierarchy and keeps it in step with
 * app-wide state. Hook finds the bar's root, starts a one-time height measurement, draws the
 * selected item, reapplies the pending markers and wires each button to raise
 * NavigationItemClicked with its item. The pending flags, the selected item and the instance
 * listening for incoming notifications are static. Every footer hooked later therefore starts with
 * the same state, and only the most recently hooked one reacts to
 * NotificationObject.ReceivedNotification. The look and size of each item come from drawables and
 * colors in DroidManager.Configuration.AppConfig.
 */
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content.Resources;
using System;
using System.Threading.Tasks;
using Unified.Droid.Utils;
using static Android.Views.View;

namespace PririFen.Droid.Code.Components
{
    /// <summary>
    /// Instances hold only RootView as state; create them through Hook, which does the lookup,
    /// drawing and event wiring that a plain constructor call skips.
    /// </summary>
    public class FooterComponent
    {
        #region Events Region
        /// <summary>
        /// Evento de clique num item da navegação
        /// </summary>
        public event EventHandler<NavigationItems> NavigationItemClicked;

        /// <summary>
        /// Marca notificações pendentes quando chega nova notificação
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void NewNotificationEvent(object sender, EventArgs e)
        {
            // Runs only for the footer last passed to Hook, since Hook moves the
            // ReceivedNotification subscription to each new instance; the stored flag also carries
            // over to footers hooked afterwards.
            SetNotificationsPending(true);
        }

        /// <summary>
        /// Evento de clique na tag de notificácões
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotificationsButtonClickEvent(object sender, EventArgs e)
        {
            // With no subscriber the tap is dropped; the button of the selected item is disabled
            // by SetNavigationItem, so the current item never raises itself.
            NavigationItemClicked?.Invoke(this, NavigationItems.Notifications);
        }

        /// <summary>
        /// Evento de clique na tag de definicões
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingsButtonClickEvent(object sender, EventArgs e)
        {
            NavigationItemClicked?.Invoke(this, NavigationItems.Settings);
        }

        /// <summary>
        /// Evento de clique Challenges
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChallengesButtonClickEvent(object sender, EventArgs e)
        {
            NavigationItemClicked?.Invoke(this, NavigationItems.Challenges);
        }
        private void OrderButtonClickEvent(object sender, EventArgs e)
        {
            // Reachable only while OrderButton is enabled, which ResetNavigationItems ties to
            // FooterConfig.OrdersEnabled.
            NavigationItemClicked?.Invoke(this, NavigationItems.Order);
        }

        /// <summary>
        /// Evento de clique JalreMex
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void JalreMexButtonClickEvent(object sender, EventArgs e)
        {
            NavigationItemClicked?.Invoke(this, NavigationItems.JalreMex);
        }
        #endregion Events Region

        // Objectos do Layout
        #region UI Objects Region
        /// <summary>
        /// Objeto ViewGroup principal
        /// </summary>
        ViewGroup RootView;

        /// <summary>
        /// Objeto RelativeLayout do botão Challenges
        /// </summary>
        private RelativeLayout ChallengesLayout
        {
            get
            {
                // Every UI property repeats FindViewById on RootView at each access instead of
                // caching, so the hooked layout must contain each of these IDs for the setup code,
                // which uses the results directly.
                var layout = RootView.FindViewById<RelativeLayout>(Resource.Id.footer_nav_challenges_layout);

                return layout;
            }
        }

        /// <summary>
        /// Objeto Button Challenges
        /// </summary>
        private Button ChallengesButton
        {
            get
            {
                var button = RootView.FindViewById<Button>(Resource.Id.footer_nav_challenges_button);

                return button;
            }
        }

        /// <summary>
        /// Objeto ImageView Challenges
        /// </summary>
        private ImageView ChallengesImageView
        {
            get
            {
                // The icon is either given a new drawable or recolored, depending on which
                // drawables FooterConfig provides for this item.
                var button = RootView.FindViewById<ImageView>(Resource.Id.footer_nav_challenges_image);

                return button;
            }
        }

        /// <summary>
        /// Objeto RelativeLayout do botão Order
        /// </summary>
        private RelativeLayout OrderLayout
        {
            get
            {
                // The Order properties look up the footer_nav_shop IDs, and the JalreMex
                // properties below use the footer_nav_resiste IDs.
                var layout = RootView.FindViewById<RelativeLayout>(Resource.Id.footer_nav_shop_layout);

                return layout;
            }
        }

        /// <summary>
        /// Objeto Button Order
        /// </summary>
        private Button OrderButton
        {
            get
            {
                var button = RootView.FindViewById<Button>(Resource.Id.footer_nav_shop_button);

                return button;
            }
        }

        /// <summary>
        /// Objeto ImageView Order
        /// </summary>
        private ImageView OrderImageView
        {
            get
            {
                var button = RootView.FindViewById<ImageView>(Resource.Id.footer_nav_shop_image);

                return button;
            }
        }

        /// <summary>
        /// Objeto RelativeLayout do botão JalreMex
        /// </summary>
        private RelativeLayout JalreMexLayout
        {
            get
            {
                var layout = RootView.FindViewById<RelativeLayout>(Resource.Id.footer_nav_resiste_layout);

                return layout;
            }
        }

        /// <summary>
        /// Objeto Button JalreMex
        /// </summary>
        private Button JalreMexButton
        {
            get
            {
                var button = RootView.FindViewById<Button>(Resource.Id.footer_nav_resiste_button);

                return button;
            }
        }

        /// <summary>
        /// Objeto ImageView JalreMex
        /// </summary>
        private ImageView JalreMexImageView
        {
            get
            {
                var button = RootView.FindViewById<ImageView>(Resource.Id.footer_nav_resiste_image);

                return button;
            }
        }

        /// <summary>
        /// Objeto RelativeLayout do botão notificações
        /// </summary>
        private RelativeLayout NotificationsLayout
        {
            get
            {
                var layout = RootView.FindViewById<RelativeLayout>(Resource.Id.footer_nav_notifications_layout);

                return layout;
            }
        }

        /// <summary>
        /// Objeto Button notificacões
        /// </summary>
        private Button NotificationsButton
        {
            get
            {
                var button = RootView.FindViewById<Button>(Resource.Id.footer_nav_notifications_button);

                return button;
            }
        }

        /// <summary>
        /// Objeto ImageView notificacões
        /// </summary>
        private ImageView NotificationsImageView
        {
            get
            {
                var button = RootView.FindViewById<ImageView>(Resource.Id.footer_nav_notifications_image);

                return button;
            }
        }

        /// <summary>
        /// Objeto View Notifications Pending
        /// </summary>
        private View NotificationsPendingView
        {
            get
            {
                // Shown or hidden by SetNotificationsPending only when no pending-specific
                // notifications drawable is configured; ResetNavigationItems hides it on every
                // hook.
                var view = RootView.FindViewById<View>(Resource.Id.footer_nav_notifications_pending);

                return view;
            }
        }

        /// <summary>
        /// Objeto RelativeLayout do botão defininções
        /// </summary>
        private RelativeLayout SettingsLayout
        {
            get
            {
                var layout = RootView.FindViewById<RelativeLayout>(Resource.Id.footer_nav_settings_layout);

                return layout;
            }
        }

        /// <summary>
        /// Objeto Button defininções
        /// </summary>
        private Button SettingsButton
        {
            get
            {
                var button = RootView.FindViewById<Button>(Resource.Id.footer_nav_settings_button);

                return button;
            }
        }

        /// <summary>
        /// Objeto ImageView de definicões
        /// </summary>
        private ImageView SettingsImageView
        {
            get
            {
                var button = RootView.FindViewById<ImageView>(Resource.Id.footer_nav_settings_image);

                return button;
            }
        }

        /// <summary>
        /// Objeto View Settings Pending
        /// </summary>
        private View SettingsPendingView
        {
            get
            {
                // Same role as the notifications marker, driven by SetSettingsPending.
                var view = RootView.FindViewById<View>(Resource.Id.footer_nav_settings_pending);

                return view;
            }
        }
        #endregion UI Objects Region

        #region Properties Region
        /// <summary>
        /// Dimensão do footer
        /// </summary>
        public static int CommonHeight { get; private set; }

        /// <summary>
        /// Se tem pendentes de definicões ou não
        /// </summary>
        public static bool HasPendingSettings { get; set; }

        /// <summary>
        /// Se tem pendentes de notificacões ou não
        /// </summary>
        private static bool HasPendingNotifications { get; set; }

        /// <summary>
        /// Item do footer selecionado
        /// </summary>
        private static NavigationItems SelectedNavigationItem { get; set; }

        /// <summary>
        /// Footer subscrito ao evento de notificações
        /// </summary>
        private static FooterComponent SubscribedFooter;
        #endregion Properties Region

        #region Public Methods Region
        /// <summary>
        /// Método para nova instância do FooterComponent
        /// </summary>
        /// <param name="view"></param>
        /// <param name="selectedNavigation"></param>
        /// <param name="resourceID"></param>
        /// <returns></returns>
        public static FooterComponent Hook(View view, NavigationItems selectedNavigation, int? resourceID = null)
        {
            // Remains null if the lookup below throws; construction and setup proceed regardless.
            ViewGroup rootView = null; // Objecto principal

            // Se não enviar ID do footer será o generico
            if (!resourceID.HasValue)
                resourceID = Resource.Id.footer_root;

            try
            {
                rootView = view.FindViewById<ViewGroup>((int)resourceID);

                // Guardar dimensão do footer
                MeasureFooterHeight(rootView);
            }
            catch (Exception ex)
            {
                // Any exception from the lookup or from starting the measurement is logged and not
                // rethrown.
                ex.LogException();
            }

            // Objeto com valores
            FooterComponent footer = new FooterComponent
            {
                RootView = rootView
            };

            // Setup do layout
            footer.SetNavigationItem(selectedNavigation);

            // Setup dos pendentes
            footer.SetNotificationsPending(HasPendingNotifications);
            // Order matters: SetNavigationItem runs first because its reset hides both pending
            // markers and it stores SelectedNavigationItem. The pending setters read that value to
            // choose between on and off drawables. Called earlier, their result would be
            // overwritten.
            footer.SetSettingsPending(HasPendingSettings);

            // Subscrição dos eventos
            footer.ChallengesButton.Click += footer.ChallengesButtonClickEvent;
            footer.OrderButton.Click += footer.OrderButtonClickEvent;
            footer.JalreMexButton.Click += footer.JalreMexButtonClickEvent;
            footer.NotificationsButton.Click += footer.NotificationsButtonClickEvent;
            footer.SettingsButton.Click += footer.SettingsButtonClickEvent;
            // Only one footer at a time listens for new notifications: the previous instance's
            // handler is detached before the new one attaches, and SubscribedFooter then moves to
            // the new instance. Example: hooking footer A and then footer B leaves only B's
            // NewNotificationEvent on ReceivedNotification.
            if (SubscribedFooter != null)
                NotificationObject.ReceivedNotification -= SubscribedFooter.NewNotificationEvent;
            NotificationObject.ReceivedNotification += footer.NewNotificationEvent;
            SubscribedFooter = footer;

            // Retorno
            return footer;
        } 

        /// <summary>
        /// Setup de pendentes para notificacões
        /// </summary>
        /// <param name="hasPendingNotifications"></param>
        public void SetNotificationsPending(bool hasPendingNotifications)
        {
            // Guardar valor para os próximos packs
            HasPendingNotifications = hasPendingNotifications;

            // Se existe icons específicos de pendentes
            if (DroidManager.Configuration.AppConfig.FooterConfig.NotificationsPendingOffDrawable != null)
            {
                // This is a four-way choice. Pending with Notifications selected gives
                // NotificationsPendingOnDrawable, and pending with another item selected gives
                // NotificationsPendingOffDrawable. Not pending gives NotificationsOnDrawable or
                // NotificationsOffDrawable by the same selection test. Example: a notification
                // arrives while Settings is selected, so the icon becomes
                // NotificationsPendingOffDrawable.
                NotificationsImageView.SetImageDrawable(HasPendingNotifications
                    ?
                    SelectedNavigationItem == NavigationItems.Notifications
                    ? DroidManager.Configuration.AppConfig.FooterConfig.NotificationsPendingOnDrawable
                    : DroidManager.Configuration.AppConfig.FooterConfig.NotificationsPendingOffDrawable
                    :
                    SelectedNavigationItem == NavigationItems.Notifications
                    ? DroidManager.Configuration.AppConfig.FooterConfig.NotificationsOnDrawable
                    : DroidManager.Configuration.AppConfig.FooterConfig.NotificationsOffDrawable);
            }
            else
            {
                // Without pending-specific drawables, the separate marker view carries the pending
                // state, and the icon set by SetNavigationItem stays as it is.
                NotificationsPendingView.Visibility = HasPendingNotifications ? ViewStates.Visible : ViewStates.Gone;
            }
        }
        #endregion Public Methods Region

        #region Private Methods Region
        /// <summary>
        /// Setup de pendentes para definicões
        /// </summary>
        /// <param name="hasPendingSettings"></param>
        private void SetSettingsPending(bool hasPendingSettings)
        {
            // Guardar valor para os próximos packs
            HasPendingSettings = hasPendingSettings;

            // Se existe icons específicos de pendentes
            if (DroidManager.Configuration.AppConfig.FooterConfig.SettingsPendingOffDrawable != null)
            {
                // Same four-way choice as for notifications, keyed on Settings being the selected
                // item. This method is only called from Hook, while HasPendingSettings is publicly
                // settable, so a change to that flag shows on the next hooked footer.
                SettingsImageView.SetImageDrawable(HasPendingSettings
                    ?
                    SelectedNavigationItem == NavigationItems.Settings
                    ? DroidManager.Configuration.AppConfig.FooterConfig.SettingsPendingOnDrawable
                    : DroidManager.Configuration.AppConfig.FooterConfig.SettingsPendingOffDrawable
                    :
                    SelectedNavigationItem == NavigationItems.Settings
                    ? DroidManager.Configuration.AppConfig.FooterConfig.SettingsOnDrawable
                    : DroidManager.Configuration.AppConfig.FooterConfig.SettingsOffDrawable);
            }
            else
            {
                SettingsPendingView.Visibility = HasPendingSettings ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        /// <summary>
        /// Medir a altura do footer
        /// </summary>
        /// <param name="footerView"></param>
        private static void MeasureFooterHeight(View footerView)
        {
            // Height is measured once: after a positive value is stored in the static
            // CommonHeight, later calls return at once.
            if (CommonHeight > 0)
                return;

            // The view has no height until it has been laid out, so a fire-and-forget task polls
            // every 100 ms until Height is non-zero. Hook does not wait, so CommonHeight reads 0
            // until the first positive result is stored. A null view ends the loop at once and
            // stores 0, leaving the next hook to try again.
            _ = Task.Run(async () =>
            {
                while (footerView != null && footerView.Height == 0)
                {
                    await Task.Delay(100);
                }

                CommonHeight = footerView?.Height ?? 0;
                return;
            });
        }
        #endregion Private Methods Region

        #region UI Setup Region
        /// <summary>
        /// Setup de item selectionado
        /// </summary>
        /// <param name="navigationItem"></param>
        private void SetNavigationItem(NavigationItems navigationItem)
        {
            // Resetar valores por defeito
            this.ResetNavigationItems();

            // Stored here because the pending setters that Hook calls next compare against this
            // static value.
            SelectedNavigationItem = navigationItem;

            // In drawable mode the selected item becomes a square of GetPixels(80) per side with
            // no horizontal margins. ResetNavigationItems gives the other items GetPixels(64)
            // sides and GetPixels(4) margins on each side.
            var doubleSize = (int)ScreenUtils.GetPixels(80);

            // Each case first disables its own button, then uses the on drawable if one is
            // configured or else falls back to tinting. NotSpecified matches no case and leaves
            // every item in the reset state.
            switch (navigationItem)
            {
                // Challenges
                case NavigationItems.Challenges:
                    {
                        ChallengesButton.Enabled = false;

                        // Se existe drawable para estado on
                        if (DroidManager.Configuration.AppConfig.FooterConfig.ChallengesOnDrawable != null)
                        {
                            ChallengesImageView.SetImageDrawable(DroidManager.Configuration.AppConfig.FooterConfig.ChallengesOnDrawable);

                            // The cast requires each item layout's parent to be a LinearLayout;
                            // the params object is assigned back so the view picks up the new size
                            // and margins.
                            var layoutParams = (LinearLayout.LayoutParams)ChallengesLayout.LayoutParameters;
                            layoutParams.Height = doubleSize;
                            layoutParams.Width = doubleSize;
                            layoutParams.LeftMargin = 0;
                            layoutParams.RightMargin = 0;

                            ChallengesLayout.LayoutParameters = layoutParams;
                        }
                        else
                        {
                            // Fallback when no on drawable exists: the background takes Color_1
                            // with no elevation and the icon is filtered to Color_2. These are the
                            // reverse of the colors the reset gives unselected items.
                            ChallengesLayout.BackgroundTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.Color_1);
                            ChallengesLayout.Elevation = 0;

                            ChallengesImageView.SetColorFilter(DroidManager.Configuration.AppConfig.Color_2);
                        }
                    }

                    break;

                case NavigationItems.Order:
                    {
                        OrderButton.Enabled = false;

                        // Se existe drawable para estado on
                        if (DroidManager.Configuration.AppConfig.FooterConfig.OrderOnDrawable != null)
                        {
                            OrderImageView.SetImageDrawable(DroidManager.Configuration.AppConfig.FooterConfig.OrderOnDrawable);

                            var layoutParams = (LinearLayout.LayoutParams)OrderLayout.LayoutParameters;
                            layoutParams.Height = doubleSize;
                            layoutParams.Width = doubleSize;
                            layoutParams.LeftMargin = 0;
                            layoutParams.RightMargin = 0;

                            OrderLayout.LayoutParameters = layoutParams;
                        }
                        else
                        {
                            OrderLayout.BackgroundTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.Color_1);
                            OrderLayout.Elevation = 0;

                            OrderImageView.SetColorFilter(DroidManager.Configuration.AppConfig.Color_2);
                        }
                    }

                    break;

                case NavigationItems.JalreMex:
                    {
                        JalreMexButton.Enabled = false;

                        // Se existe drawable para estado on
                        if (DroidManager.Configuration.AppConfig.FooterConfig.HomeOnDrawable != null)
                        {
                            JalreMexImageView.SetImageDrawable(DroidManager.Configuration.AppConfig.FooterConfig.HomeOnDrawable);

                            var layoutParams = (LinearLayout.LayoutParams)JalreMexLayout.LayoutParameters;
                            layoutParams.Height = doubleSize;
                            layoutParams.Width = doubleSize;
                            layoutParams.LeftMargin = 0;
                            layoutParams.RightMargin = 0;

                            JalreMexLayout.LayoutParameters = layoutParams;
                        }
                        else
                        {
                            JalreMexLayout.BackgroundTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.Color_1);
                            JalreMexLayout.Elevation = 0;

                            JalreMexImageView.SetColorFilter(DroidManager.Configuration.AppConfig.Color_2);
                        }
                    }
                    break;

                // Notifications
                case NavigationItems.Notifications:
                    {
                        NotificationsButton.Enabled = false;

                        // Se existe drawable para estado on
                        if (DroidManager.Configuration.AppConfig.FooterConfig.NotificationsOnDrawable != null)
                        {
                            NotificationsImageView.SetImageDrawable(DroidManager.Configuration.AppConfig.FooterConfig.NotificationsOnDrawable);

                            var layoutParams = (LinearLayout.LayoutParams)NotificationsLayout.LayoutParameters;
                            layoutParams.Height = doubleSize;
                            layoutParams.Width = doubleSize;
                            layoutParams.LeftMargin = 0;
                            layoutParams.RightMargin = 0;

                            NotificationsLayout.LayoutParameters = layoutParams;
                        }
                        else
                        {
                            NotificationsLayout.BackgroundTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.Color_1);
                            NotificationsLayout.Elevation = 0;

                            NotificationsImageView.SetColorFilter(DroidManager.Configuration.AppConfig.Color_2);
                        }
                    }

                    break;

                // Settings
                case NavigationItems.Settings:
                    {
                        SettingsButton.Enabled = false;

                        // Se existe drawable para estado on
                        if (DroidManager.Configuration.AppConfig.FooterConfig.SettingsOnDrawable != null)
                        {
                            SettingsImageView.SetImageDrawable(DroidManager.Configuration.AppConfig.FooterConfig.SettingsOnDrawable);

                            var layoutParams = (LinearLayout.LayoutParams)SettingsLayout.LayoutParameters;
                            layoutParams.Height = doubleSize;
                            layoutParams.Width = doubleSize;
                            layoutParams.LeftMargin = 0;
                            layoutParams.RightMargin = 0;

                            SettingsLayout.LayoutParameters = layoutParams;
                        }
                        else
                        {
                            SettingsLayout.BackgroundTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.Color_1);
                            SettingsLayout.Elevation = 0;

                            SettingsImageView.SetColorFilter(DroidManager.Configuration.AppConfig.Color_2);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Resetar layout dos itens da navegação
        /// </summary>
        private void ResetNavigationItems()
        {
            // Restores every item to its unselected look before SetNavigationItem highlights one,
            // so only the chosen item ends up highlighted. With an off drawable configured, an
            // item gets that drawable, a GetPixels(64) square and GetPixels(4) side margins.
            // Otherwise it gets a Color_2 background, GetPixels(5) elevation and a gray icon
            // filter.
            ChallengesButton.Enabled = true;

            var singleSize = (int)ScreenUtils.GetPixels(64);
            // Kept unrounded and cast to int at each use.
            var margin = ScreenUtils.GetPixels(4);

            if (DroidManager.Configuration.AppConfig.FooterConfig.ChallengesOffDrawable != null)
            {
                ChallengesImageView.SetImageDrawable(DroidManager.Configuration.AppConfig.FooterConfig.ChallengesOffDrawable);

                var layoutParams = (LinearLayout.LayoutParams)ChallengesLayout.LayoutParameters;
                layoutParams.Height = singleSize;
                layoutParams.Width = singleSize;
                layoutParams.LeftMargin = (int)margin;
                layoutParams.RightMargin = (int)margin;

                ChallengesLayout.LayoutParameters = layoutParams;
            }
            else
            {
                ChallengesLayout.BackgroundTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.Color_2);

                ChallengesLayout.Elevation = (float)ScreenUtils.GetPixels(5);

                // The gray is read from the app's color resources through RootView.Resources, so
                // RootView must be set before this runs.
                ChallengesImageView.SetColorFilter(new Android.Graphics.Color(ResourcesCompat.GetColor(RootView.Resources, Resource.Color.Gray, null)));
            }

            // The other buttons are always re-enabled, but Order's button follows
            // FooterConfig.OrdersEnabled, so OrderButtonClickEvent can only fire when that flag is
            // true.
            OrderButton.Enabled = DroidManager.Configuration.AppConfig.FooterConfig.OrdersEnabled;
            if (DroidManager.Configuration.AppConfig.FooterConfig.OrderOffDrawable != null)
            {
                OrderImageView.SetImageDrawable(DroidManager.Configuration.AppConfig.FooterConfig.OrderOffDrawable);

                var layoutParams = (LinearLayout.LayoutParams)OrderLayout.LayoutParameters;
                layoutParams.Height = singleSize;
                layoutParams.Width = singleSize;
                layoutParams.LeftMargin = (int)margin;
                layoutParams.RightMargin = (int)margin;

                OrderLayout.LayoutParameters = layoutParams;
            }
            else
            {
                OrderLayout.BackgroundTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.Color_2);

                OrderLayout.Elevation = (float)ScreenUtils.GetPixels(5);

                OrderImageView.SetColorFilter(new Android.Graphics.Color(ResourcesCompat.GetColor(RootView.Resources, Resource.Color.Gray, null)));
            }

            JalreMexButton.Enabled = true;
            if (DroidManager.Configuration.AppConfig.FooterConfig.HomeOffDrawable != null)
            {
                JalreMexImageView.SetImageDrawable(DroidManager.Configuration.AppConfig.FooterConfig.HomeOffDrawable);

                var layoutParams = (LinearLayout.LayoutParams)JalreMexLayout.LayoutParameters;
                layoutParams.Height = singleSize;
                layoutParams.Width = singleSize;
                layoutParams.LeftMargin = (int)margin;
                layoutParams.RightMargin = (int)margin;

                JalreMexLayout.LayoutParameters = layoutParams;
            }
            else
            {
                JalreMexLayout.BackgroundTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.Color_2);

                JalreMexLayout.Elevation = (float)ScreenUtils.GetPixels(5);

                JalreMexImageView.SetColorFilter(new Android.Graphics.Color(ResourcesCompat.GetColor(RootView.Resources, Resource.Color.Gray, null)));
            }

            NotificationsButton.Enabled = true;
            // Both pending markers are hidden here; Hook re-applies them from the static flags
            // after the selection is drawn.
            NotificationsPendingView.Visibility = ViewStates.Gone;
            if (DroidManager.Configuration.AppConfig.FooterConfig.NotificationsOffDrawable != null)
            {
                NotificationsImageView.SetImageDrawable(DroidManager.Configuration.AppConfig.FooterConfig.NotificationsOffDrawable);

                var layoutParams = (LinearLayout.LayoutParams)NotificationsLayout.LayoutParameters;
                layoutParams.Height = singleSize;
                layoutParams.Width = singleSize;
                layoutParams.LeftMargin = (int)margin;
                layoutParams.RightMargin = (int)margin;

                NotificationsLayout.LayoutParameters = layoutParams;
            }
            else
            {
                NotificationsLayout.BackgroundTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.Color_2);

                NotificationsLayout.Elevation = (float)ScreenUtils.GetPixels(5);

                NotificationsImageView.SetColorFilter(new Android.Graphics.Color(ResourcesCompat.GetColor(RootView.Resources, Resource.Color.Gray, null)));
            }

            SettingsButton.Enabled = true;
            SettingsPendingView.Visibility = ViewStates.Gone;
            if (DroidManager.Configuration.AppConfig.FooterConfig.SettingsOffDrawable != null)
            {
                SettingsImageView.SetImageDrawable(DroidManager.Configuration.AppConfig.FooterConfig.SettingsOffDrawable);

                var layoutParams = (LinearLayout.LayoutParams)SettingsLayout.LayoutParameters;
                layoutParams.Height = singleSize;
                layoutParams.Width = singleSize;
                layoutParams.LeftMargin = (int)margin;
                layoutParams.RightMargin = (int)margin;

                SettingsLayout.LayoutParameters = layoutParams;
            }
            else
            {
                SettingsLayout.BackgroundTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.Color_2);

                SettingsLayout.Elevation = (float)ScreenUtils.GetPixels(5);

                SettingsImageView.SetColorFilter(new Android.Graphics.Color(ResourcesCompat.GetColor(RootView.Resources, Resource.Color.Gray, null)));
            }
        }
        #endregion UI Setup Region

        #region Enums Region
        /// <summary>
        /// Itens da navegação do footer
        /// </summary>
        public enum NavigationItems
        {
            /// <summary>
            /// This is the default of the static SelectedNavigationItem before any hook. Passing it
            /// to Hook leaves all items unselected and makes the pending setters pick the off
            /// variants.
            /// </summary>
            NotSpecified = 0,
            Challenges = 1,
            Order = 2,
            JalreMex = 3,
            Notifications = 4,
            Settings = 5,
        }
        #endregion Enums Region
    }
}
