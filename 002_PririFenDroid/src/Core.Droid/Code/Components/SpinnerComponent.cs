using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace PririFen.Droid.Code.Components
{
	/// <summary>
	/// Labelled list of options, hooked onto a view of the screen (ComponentSpinnerLayout).
	/// With an empty option, position 0 of the list is "none" and the items start at position 1.
	/// </summary>
	public class SpinnerComponent
	{
		/// <summary>
		/// An option was chosen (args: AdapterView.ItemSelectedEventArgs with the position in the list)
		/// </summary>
		public event EventHandler ItemSelected;

		#region UI Objects Region
		private ViewGroup ContainerView { get; set; }

		private TextView LabelView => ContainerView.FindViewById<TextView>(Resource.Id.spinner_label);

		private Spinner SpinnerView => ContainerView.FindViewById<Spinner>(Resource.Id.spinner_input);
		#endregion UI Objects Region

		#region Properties Region
		private Configurations.InputConfiguration InputConfig => DroidManager.Configuration?.AppConfig?.InputConfig;

		private bool HasEmptyItem { get; set; }

		public string TextLabel
		{
			set => LabelView.Text = value;
		}

		/// <summary>
		/// Index of the chosen item; -1 when none is chosen
		/// </summary>
		public int SelectedIndex
		{
			get => SpinnerView.SelectedItemPosition - (HasEmptyItem ? 1 : 0);
			set => SpinnerView.SetSelection(Math.Max(value + (HasEmptyItem ? 1 : 0), 0));
		}

		public bool Enabled
		{
			set => SpinnerView.Enabled = value;
		}
		#endregion Properties Region

		public SpinnerComponent(View view, bool hasEmptyItem = true, bool isDisabled = false)
		{
			ContainerView = (ViewGroup)view;
			if (ContainerView.FindViewById(Resource.Id.spinner_input) == null)
			{
				LayoutInflater.From(view.Context).Inflate(Resource.Layout.ComponentSpinnerLayout, ContainerView);
			}
			HasEmptyItem = hasEmptyItem;

			if (InputConfig != null)
			{
				LabelView.SetTextColor(InputConfig.LabelTextColor);
			}

			SpinnerView.Enabled = !isDisabled;
			SpinnerView.ItemSelected += (sender, e) => ItemSelected?.Invoke(this, e);
		}

		#region Public Methods Region
		public void SetItems<T>(List<T> items, Func<object, string> getter = null)
		{
			var texts = items?.Select(item => getter != null ? getter(item) : item?.ToString()).ToList() ?? new List<string>();
			if (HasEmptyItem)
			{
				texts.Insert(0, ContainerView.Context.GetString(Resource.String.spinner_component_no_selection));
			}

			SpinnerView.Adapter = new ArrayAdapter<string>(ContainerView.Context, Android.Resource.Layout.SimpleSpinnerItem, texts);
		}

		public void SetContainerViewBackgroundColor(Color color)
		{
			SpinnerView.SetBackgroundColor(color);
		}
		#endregion Public Methods Region
	}
}
