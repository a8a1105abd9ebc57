/*
 * Reuses the product screen to pick one product option. The option's product and levels feed the
 * base screen. Back clears the option's IsSelected flag and add sets it, and both then return the
 * same way. The quantity view update is turned into a no-op, and the total, separator and like
 * button are hidden.
 */
using System;
using Android.Views;
using Android.Widget;
using RestaurantApp.Model;
using Unified.Droid.Utils;

namespace PririFen.Droid.Code.Order.Fragments
{
    public class ProductInnerFragment : ProductFragment
    {
        private ProductOption Option;

        public ProductInnerFragment(ref ProductOption option)
            : base(option.Product)
        {
            Option = option;
            // Levels comes from the option, so the base screen shows this option's levels.
            Levels = Option.OptionLevels;
        }

        protected override void BackButtonClickEvent(object sender, EventArgs e)
        {
            // The caller learns the choice only through IsSelected, because back and add return
            // identically.
            Option.IsSelected = false;
            RequestReturnNavigation(false);
        }

        /// <summary>
        /// Left empty so the base quantity view is not adjusted for an option.
        /// </summary>
        protected override void ApplyQuantityView(double elevation)
        {
        }

        protected override void AddButtonClickEvent(object sender, EventArgs e)
        {
            Option.IsSelected = true;
            RequestReturnNavigation(false);
        }

        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // Adds 20 dp, converted to pixels, as left and right margins around a label that fills
            // its parent.
            layoutParams.SetMargins((int)ScreenUtils.GetPixels(20), 0, (int)ScreenUtils.GetPixels(20), 0);

            AddTextView.LayoutParameters = layoutParams;
            AddTextView.Gravity = GravityFlags.Center;
            AddTextView.Text = GetString(Resource.String.add);

            TotalTextView.Visibility = ViewStates.Gone;
            AddSeparatorView.Visibility = ViewStates.Gone;
            LikeButton.Visibility = ViewStates.Gone;
        }
    }
}
