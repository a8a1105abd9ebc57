/*
 * Wraps a label, an optional prefix, an EditText, a mask toggle and a side button found in a
 * container view, and inflates the standard layout only when the input is missing. Styling comes
 * from the shared input configuration, which is read fresh on each use and skipped when absent.
 * The EditText's events become this component's AfterTextChanged, Done, Clicked and
 * FieldButtonClicked events, and focus changes swap the label colour and the background.
 */
using System;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace PririFen.Droid.Code.Components
{
	/// <summary>
	/// Labelled text field, hooked onto a view of the screen (ComponentTextFieldLayout)
	/// </summary>
	public class TextFieldComponent
	{
		#region Events Region
		/// <summary>
		/// Final text after each change
		/// </summary>
		public event EventHandler<string> AfterTextChanged;

		/// <summary>
		/// The keyboard's "done" key
		/// </summary>
		public event EventHandler Done;

		/// <summary>
		/// Tap on a selection-only field (no keyboard)
		/// </summary>
		public event EventHandler Clicked;

		/// <summary>
		/// Tap on the field's side button
		/// </summary>
		public event EventHandler FieldButtonClicked;
		#endregion Events Region

		#region UI Objects Region
		private ViewGroup ContainerView { get; set; }

		private TextView LabelView => ContainerView.FindViewById<TextView>(Resource.Id.text_field_label);

		private TextView PrefixView => ContainerView.FindViewById<TextView>(Resource.Id.text_field_prefix);

		private EditText InputView => ContainerView.FindViewById<EditText>(Resource.Id.text_field_input);

		private ImageButton MaskButton => ContainerView.FindViewById<ImageButton>(Resource.Id.text_field_mask_button);

		private ImageButton FieldButton => ContainerView.FindViewById<ImageButton>(Resource.Id.text_field_button);
		#endregion UI Objects Region

		#region Properties Region
		private Configurations.InputConfiguration InputConfig => DroidManager.Configuration?.AppConfig?.InputConfig;

		/// <summary>
		/// True while a password field hides its text. Only the password branch of InputType and
		/// the mask button change this value.
		/// </summary>
		private bool IsMasked { get; set; }

		/// <summary>
		/// A value of zero or less means there is no limit.
		/// </summary>
		private int MaxChar { get; set; }

		public object Tag { get; set; }

		public string Text
		{
			get => InputView.Text;
			set => InputView.Text = value;
		}

		public string TextLabel
		{
			set => LabelView.Text = value;
		}

		public string TextPrefix
		{
			set
			{
				PrefixView.Text = value;
				PrefixView.Visibility = string.IsNullOrEmpty(value) ? ViewStates.Gone : ViewStates.Visible;
			}
		}

		public InputTypes InputType
		{
			set
			{
				// Any value that carries the password variation bit becomes a masked text field
				// with the mask button shown, whatever its other bits are. ClassNumber alone takes
				// the plain branch.
				if (value.HasFlag(InputTypes.TextVariationPassword))
				{
					IsMasked = true;
					InputView.InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;
					MaskButton.SetImageDrawable(InputConfig?.InputMaskedDrawable);
					MaskButton.Visibility = ViewStates.Visible;
					return;
				}
				InputView.InputType = value;
			}
		}

		public int EditTextMaxChar
		{
			set
			{
				MaxChar = value;
				// The limit applies at once, so existing text longer than the new limit is cut
				// immediately.
				LimitText();
			}
		}

		public IKeyListener KeyListener
		{
			set => InputView.KeyListener = value;
		}
		#endregion Properties Region

		public TextFieldComponent(View view, bool isClickOnly = false, bool hasFieldButton = false)
		{
			ContainerView = (ViewGroup)view;
			// Inflating only when the input is missing lets a container that already holds these
			// children be used as it is.
			if (ContainerView.FindViewById(Resource.Id.text_field_input) == null)
			{
				LayoutInflater.From(view.Context).Inflate(Resource.Layout.ComponentTextFieldLayout, ContainerView);
			}

			if (InputConfig?.InputTextTypeface != null)
			{
				InputView.Typeface = InputConfig.InputTextTypeface;
			}
			// The field starts in the unfocused style before any focus event arrives.
			ToggleLabelState(false);

			InputView.TextChanged += InputViewTextChangedEvent;
			InputView.EditorAction += InputViewEditorActionEvent;
			InputView.FocusChange += (sender, e) => ToggleLabelState(e.HasFocus);
			MaskButton.Click += MaskButtonClickEvent;

			if (isClickOnly)
			{
				// A click-only field never takes focus, so the keyboard stays closed and taps
				// arrive as Clicked, styled as focused.
				InputView.Focusable = false;
				InputView.Click += InputViewClickEvent;
			}

			FieldButton.Visibility = hasFieldButton ? ViewStates.Visible : ViewStates.Gone;
			FieldButton.Click += (sender, e) => FieldButtonClicked?.Invoke(this, e);
		}

		#region Public Methods Region
		public void SetSingleLine(bool singleLine = true)
		{
			InputView.SetSingleLine(singleLine);
		}

		public void AddTextChangedListener(ITextWatcher watcher)
		{
			InputView.AddTextChangedListener(watcher);
		}

		public void RemoveTextChangedListener(ITextWatcher watcher)
		{
			InputView.RemoveTextChangedListener(watcher);
		}

		/// <summary>
		/// Label and background style of the field when focused (true) or not focused (false)
		/// </summary>
		public void ToggleLabelState(bool focused)
		{
			if (InputConfig == null)
			{
				return;
			}

			LabelView.SetTextColor(focused ? InputConfig.FocusLabelTextColor : InputConfig.LabelTextColor);

			var backgroundResourceID = focused ? InputConfig.FocusInputBackgroundResourceID : InputConfig.InputBackgroundResourceID;
			// A resource ID of 0 or less leaves the current background in place.
			if (backgroundResourceID > 0)
			{
				InputView.SetBackgroundResource(backgroundResourceID);
			}
		}
		#endregion Public Methods Region

		#region Private Methods Region
		private void LimitText()
		{
			var text = InputView.Text;
			if (MaxChar > 0 && text != null && text.Length > MaxChar)
			{
				InputView.Text = text.Substring(0, MaxChar);
			}
		}

		private void InputViewTextChangedEvent(object sender, TextChangedEventArgs e)
		{
			// Truncating sets Text, which raises TextChanged again synchronously. That nested call
			// sees the shortened text and raises AfterTextChanged, so returning here avoids
			// reporting the text that was too long. With MaxChar 4, typing a fifth character
			// yields one AfterTextChanged carrying the first four characters.
			if (MaxChar > 0 && InputView.Text?.Length > MaxChar)
			{
				LimitText();
				return;
			}
			AfterTextChanged?.Invoke(this, InputView.Text ?? "");
		}

		private void InputViewEditorActionEvent(object sender, TextView.EditorActionEventArgs e)
		{
			if (e.ActionId == ImeAction.Done)
			{
				Done?.Invoke(this, EventArgs.Empty);
				// Only Done is consumed here. Other editor actions are left unhandled so the
				// keyboard's default behaviour still applies.
				e.Handled = true;
				return;
			}
			e.Handled = false;
		}

		private void InputViewClickEvent(object sender, EventArgs e)
		{
			ToggleLabelState(true);
			Clicked?.Invoke(this, e);
		}

		private void MaskButtonClickEvent(object sender, EventArgs e)
		{
			IsMasked = !IsMasked;
			// Switches between the hidden and visible password variations of the text class, and
			// the icon follows. Either drawable may be null when there is no configuration.
			InputView.InputType = InputTypes.ClassText | (IsMasked ? InputTypes.TextVariationPassword : InputTypes.TextVariationVisiblePassword);
			MaskButton.SetImageDrawable(IsMasked ? InputConfig?.InputMaskedDrawable : InputConfig?.InputUnmaskedDrawable);
		}
		#endregion Private Methods Region
	}
}
