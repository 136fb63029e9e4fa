/*
 * Shows a form field's text label, optionally with an icon, and turns it into a tappable link when
 * the field has a detail form or an on-click action. Initialize sets the label up as a standalone
 * field from its own model. InitializeEmbeddedFormFieldView sets it up as the caption of a parent
 * field, taking the style, text, icon and required marker from that parent. Both methods end by
 * adding a tap handler if one was not added before. A tap runs the on-click action first,
 * otherwise opens the detail form, wrapped in the app's UI event start and end calls.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.System.Form;
using Ralrivel.MobilePro.Data.System.FormField;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.Utilities.AttachmentUtility;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.LabelFormFieldView
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LabelFormFieldViewV10 : FormFieldViewV10
	{
        /// <summary>
        /// The label's gesture recognizer count serves as the flag. If the field has neither
        /// DetailForm nor OnClick, no recognizer is added, so this stays false and later initialize
        /// calls check again.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return (xxamFieldLabel.GestureRecognizers.Count > 0);
            }
        }

        public LabelFormFieldViewV10()
		{
			InitializeComponent();
        }

        public override void Initialize( SystemFormPage pxamSystemFormPage, FormFieldModelV10 psqlFormFieldModelV10 )
        {
            ImageSource xamLabelIconImageSource = null;

            base.Initialize( pxamSystemFormPage, psqlFormFieldModelV10 );

            Label = psqlFormFieldModelV10.mstrLabel;
            // Sets only the view's own visibility; only the IsHidden setter also toggles the inner
            // label.
            base.IsVisible = !IsHidden;            

            xxamFieldLabel.Style = Application.Current.Resources[ "LabelFormFieldLabelStyle" ] as Xamarin.Forms.Style;

            // With no icon name in the model, the icon image is left as it was, keeping its
            // earlier visibility and source.
            if ( !string.IsNullOrEmpty( psqlFormFieldModelV10.mstrLabelIcon ) )
            {
                xamLabelIconImageSource = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>().GetIconImageSource( psqlFormFieldModelV10.mstrLabelIcon );
                if ( xamLabelIconImageSource != null )
                {
                    xxamFieldLabelIconImage.Source = xamLabelIconImageSource;
                    xxamFieldLabelIconImage.IsVisible = true;
                }
                else
                {
                    xxamFieldLabelIconImage.IsVisible = false;
                }
            }

            // Must run after the style assignment above, because a link replaces that style with
            // the link style and accent color.
            if ( !IsInitialized )
            {
                InitializeOnClickEventHandler();
            }
        }

        public override void InitializeEmbeddedFormFieldView( FormFieldViewV10 pxamParentFormFieldViewV10 )
        {
            ImageSource xamLabelIconImageSource = null;

            base.InitializeEmbeddedFormFieldView( pxamParentFormFieldViewV10 );

            // The error style wins over the required style, which wins over the plain one. For
            // example, a required parent that failed validation gets the error style.
            if ( pxamParentFormFieldViewV10.mblnFormFieldDataValidated && !pxamParentFormFieldViewV10.IsValid )
            {
                xxamFieldLabel.Style = Application.Current.Resources[ "FormFieldErrorLabelStyle" ] as Xamarin.Forms.Style;
            }
            else if ( pxamParentFormFieldViewV10.IsRequired )
            {
                xxamFieldLabel.Style = Application.Current.Resources[ "FormFieldRequiredLabelStyle" ] as Xamarin.Forms.Style;
            }
            else
            {
                xxamFieldLabel.Style = Application.Current.Resources[ "FormFieldLabelStyle" ] as Xamarin.Forms.Style;
            }

            if ( !string.IsNullOrEmpty( pxamParentFormFieldViewV10.msqlFormFieldModelV10.mstrLabelIcon ) )
            {
                xamLabelIconImageSource = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>().GetIconImageSource( pxamParentFormFieldViewV10.msqlFormFieldModelV10.mstrLabelIcon );
                if ( xamLabelIconImageSource != null )
                {
                    xxamFieldLabelIconImage.Source = xamLabelIconImageSource;
                    xxamFieldLabelIconImage.IsVisible = true;
                }
                else
                {
                    xxamFieldLabelIconImage.IsVisible = false;
                }
            }

            Label = pxamParentFormFieldViewV10.msqlFormFieldModelV10 != null ? pxamParentFormFieldViewV10.msqlFormFieldModelV10.mstrLabel : string.Empty;
            // A required parent gets a trailing marker, so "Name" becomes "Name *".
            if ( pxamParentFormFieldViewV10.IsRequired )
                Label += " *";

            if ( !IsInitialized )
            {
                InitializeOnClickEventHandler();
            }
        }

        private void InitializeOnClickEventHandler()
        {
            // Either value being non-empty makes the label a link; the tap handler later decides
            // which one to act on.
            if ( !string.IsNullOrEmpty( DetailForm ) || !string.IsNullOrEmpty( OnClick ) )
            {
                xxamFieldLabel.Style = Application.Current.Resources[ "FormFieldLinkLabelStyle" ] as Xamarin.Forms.Style;
                // The cast expects the AccentColor resource to be a Color. Setting TextColor
                // directly overrides any color the link style sets.
                xxamFieldLabel.TextColor = ( Color ) Application.Current.Resources[ "AccentColor" ];
                xxamFieldLabel.GestureRecognizers.Add( new TapGestureRecognizer
                {
                    Command = new Xamarin.Forms.Command(() => OnXxamFieldLabel_ItemTapped( xxamFieldLabel ))
                } );
            }
        }

		public string Label
		{
			get
			{
				return xxamFieldLabel.Text;
			}
			set
			{
				xxamFieldLabel.Text = value;
			}
		}

        public override bool IsHidden
		{
			get
            {
                return base.IsHidden;
            }
			set
			{
                base.IsHidden = value;
                // Keeps the inner label's visibility in step with the hidden state, separate from
                // the view's own visibility.
                xxamFieldLabel.IsVisible = !IsHidden;
            }
		}
        
		private void OnXxamFieldLabel_ItemTapped( Label xxamFieldLabel )
		{
			// When StartUIEvent returns false the tap is ignored, so EndUIEvent in the finally
			// block runs only after a successful start.
			if ( !MobileProApp.Instance.StartUIEvent() )
				return;

			try
			{
                // OnClick takes precedence over DetailForm. A value that is only whitespace still
                // made the label a link at registration, but triggers nothing here.
                if ( !string.IsNullOrWhiteSpace( OnClick ) )
                {
                    ExecuteOnClick();
                }
                else if ( !string.IsNullOrWhiteSpace( DetailForm ) )
                {
                    LoadDetailFormPage();                    
                }
			}
			catch ( Exception ex )
			{
				// Exceptions from the action or page load are shown in an error dialog instead of
				// propagating out of the gesture command.
				ErrorLogger.ShowErrorDialogue( ErrorSeverity.Error, ex.Message, ex, StatusMessageType.Generic );
			}
			finally
			{
				MobileProApp.Instance.EndUIEvent();
			}
		}

    }
}
