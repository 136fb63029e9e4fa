/*
 * Image that acts as a button: a single-tap recognizer created in the constructor raises the
 * Clicked event on each tap and also carries whatever Command and CommandParameter are bound. The
 * two property-changed callbacks copy each new bound value onto that recognizer, so a tap both
 * raises Clicked and runs the command with its parameter.
 */
using System;
using System.Windows.Input;
using Ralrivel.MobilePro.Core;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton
{
	public class CustomMobileProImageButton : Image
	{
		#region Properties

		public static readonly BindableProperty CommandProperty =
			BindableProperty.Create(
				"Command",
				typeof(ICommand),
				typeof(CustomMobileProImageButton),
				null,
				BindingMode.OneWay,
				propertyChanged: OnCommandProperty_Changed);

		public static readonly BindableProperty CommandParameterProperty =
			BindableProperty.Create(
				"CommandParameter",
				typeof(object),
				typeof(CustomMobileProImageButton),
				null,
				BindingMode.OneWay,
				propertyChanged: OnCommandParameterProperty_Changed);

		/// <summary>
		/// Created in the constructor before any property can be set, so both property-changed
		/// callbacks can use it without a null check.
		/// </summary>
		TapGestureRecognizer mxamTapGestureRecognizer;

		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		private static void OnCommandProperty_Changed(BindableObject pxamBindableObject, object pobjOldValue, object pobjNewValue)
		{
			if (pxamBindableObject is CustomMobileProImageButton xamCustomMobileProImageButton)
			{
				// A cleared binding passes null here, which leaves the recognizer with no command
				// while Clicked still fires.
				xamCustomMobileProImageButton.mxamTapGestureRecognizer.Command = (ICommand)pobjNewValue;
			}
		}

		public object CommandParameter
		{
			get { return GetValue(CommandParameterProperty); }
			set { SetValue(CommandParameterProperty, value); }
		}

		private static void OnCommandParameterProperty_Changed(BindableObject pxamBindableObject, object pobjOldValue, object pobjNewValue)
		{
			if (pxamBindableObject is CustomMobileProImageButton xamCustomMobileProImageButton)
			{
				xamCustomMobileProImageButton.mxamTapGestureRecognizer.CommandParameter = pobjNewValue;
			}
		}


		#endregion

		#region Events

		public event EventHandler<EventArgs> Clicked;

		#endregion

		#region Event Handlers

		private void XamImageTapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			Clicked?.Invoke(this, e);
		}

		#endregion

		#region Constructors

		public CustomMobileProImageButton()
		{
			mxamTapGestureRecognizer = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
			mxamTapGestureRecognizer.Tapped += XamImageTapGestureRecognizer_Tapped;

			GestureRecognizers.Add(mxamTapGestureRecognizer);
		}

		#endregion
	}
}
