/*
 * Builds a list row from an inflated layout and fills its image, label, forward arrow and button
 * background from XML attributes. The alert icon is shown or hidden later through SetAlert.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace PririFen.Droid.Code.Components
{
	public class ListButton : RelativeLayout
	{
		/// <summary>
		/// Hides the base Click, so handlers attach to the inner Button and fire only for taps on
		/// that button.
		/// </summary>
		public new event EventHandler Click
		{
			add { Button.Click += value; }
			remove { Button.Click -= value; }
		}

		/// <summary>
		/// Each access searches the view tree again and finds nothing until the constructor has
		/// inflated the layout.
		/// </summary>
		private ImageView ImageItem => FindViewById<ImageView>(Resource.Id.list_button_item_image);

		private ImageView ImageAlert => FindViewById<ImageView>(Resource.Id.list_button_item_alert);

		private TextView TextLabel => FindViewById<TextView>(Resource.Id.list_button_label);

		private ImageView ImageForward => FindViewById<ImageView>(Resource.Id.list_button_forward);

		private Button Button => FindViewById<Button>(Resource.Id.list_button_button);

		public ListButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			// Must run before the attribute reads, since every child property looks up views from
			// this layout.
			LayoutInflater.From(context).Inflate(Resource.Layout.ComponentListButtonLayout, this);

			Android.Content.Res.TypedArray typedArray = context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.ListButton, 0, 0);

			try
			{
				ImageItem.SetImageDrawable(typedArray.GetDrawable(Resource.Styleable.ListButton_itemImgSrc));
				ImageItem.Elevation = typedArray.GetDimension(Resource.Styleable.ListButton_itemImgElevation, 0);
				TextLabel.Text = typedArray.GetString(Resource.Styleable.ListButton_labelText);
				// With no colour attribute the default 0 gives fully transparent text.
				TextLabel.SetTextColor(typedArray.GetColor(Resource.Styleable.ListButton_labelTextColor, 0));
				// visibility controlled outside listbutton setup (if alert required at creation)
				ImageForward.SetImageDrawable(typedArray.GetDrawable(Resource.Styleable.ListButton_forwardImgSrc));
				Button.Background = typedArray.GetDrawable(Resource.Styleable.ListButton_buttonBackground);

			}
			finally
			{
				// Sits in finally so the TypedArray is recycled even if a setter throws.
				typedArray.Recycle();
			}
		}

		public void SetAlert(bool visible)
		{
			// Gone also frees the icon's layout space, which Invisible would keep.
			if(visible) ImageAlert.Visibility = ViewStates.Visible;
			else ImageAlert.Visibility = ViewStates.Gone;
		}
	}
}
