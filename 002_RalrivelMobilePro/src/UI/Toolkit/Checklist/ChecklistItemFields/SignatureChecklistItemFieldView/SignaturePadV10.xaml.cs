using Xamarin.Forms;
using SignaturePad.Forms;
using Telerik.XamarinForms.ImageEditor;
using System.IO;
using System.Windows.Input;
using System;
using Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.SignatureChecklistItemFieldView
{
    /// <summary>
    /// This user contol handles the UI layout for capturing a user signature.
    /// </summary>
    public partial class SignaturePadV10 : ContentView
    {
        /// <summary>
        /// Turning this Boolean on disables the "TextChanged" event for the editable name Entry box.
        /// </summary>
        bool mblnTextChangedEventIsDisabled = false;

        /// <summary>
        /// Two-way, so names typed into the Entry flow back to the bound source. A null value shows
        /// as an empty Entry.
        /// </summary>
        public static BindableProperty SignedNameProperty =
          BindableProperty.Create("SignedName",
                                typeof(string),
                                typeof(SignaturePadV10),
                                default(string),
                                BindingMode.TwoWay,
                                propertyChanged: OnSignedNameProperty_Changed);


        public string SignedName
        {
            get { return (string)GetValue(SignedNameProperty); }
            set { SetValue(SignedNameProperty, value); }
        }

        static void OnSignedNameProperty_Changed(BindableObject pxamBindableObject, object pobjOldValue, object pobjNewValue)
        {
            SignaturePadV10 pxamSignaturePadV10 = pxamBindableObject as SignaturePadV10;

            if (pxamSignaturePadV10 != null)
            {
                // The flag is raised while the Entry is written from the property, so the
                // TextChanged handler does not write the same value back into SignedName; the
                // two-way binding would otherwise echo every change from the source.
                pxamSignaturePadV10.mblnTextChangedEventIsDisabled = true;

                // Update UI when the signed name has been set.
                pxamSignaturePadV10.xxamSignatureNameEntry.Text = (string)pobjNewValue;

                // Reset right after the assignment, so typing by the user updates SignedName
                // again. TextChanged fires synchronously inside the Text setter, which is why the
                // flag only needs to cover that single line.
                pxamSignaturePadV10.mblnTextChangedEventIsDisabled = false;
            }
        }


        /// <summary>
        /// Any non-null source switches the field into saved-image mode, and null switches it back
        /// to the sign-now pad and name box.
        /// </summary>
        public static readonly BindableProperty ExistingSignatureImageSourceProperty = 
          BindableProperty.Create("ExistingSignatureImageSource",
                                typeof(ImageSource),
                                typeof(SignaturePadV10),
                                default(ImageSource),
                                BindingMode.OneWay,
                                propertyChanged: OnExistingSignatureImageSourceProperty_Changed);


        public ImageSource ExistingSignatureImageSource
        {
            get { return (ImageSource)GetValue(ExistingSignatureImageSourceProperty); }
            set { SetValue(ExistingSignatureImageSourceProperty, value); }
        }

        static void OnExistingSignatureImageSourceProperty_Changed(BindableObject pxamBindableObject, object pobjOldValue, object pobjNewValue)
        {
          SignaturePadV10 pxamSignaturePadV10 = pxamBindableObject as SignaturePadV10;

          if (pxamSignaturePadV10 != null)
          {
            // .............................................................
            // When a new ImageSource has been assigned, then we 
            // need to display the ExistingSignatureImage UI elements
            // and hide the "sign now" Signature Image Entry Elements
            // , otherwise...
            // .............................................................

            if (pobjNewValue != null)
            {
              //-----------------------------------
              // Display image ui elements.
              //-----------------------------------

              pxamSignaturePadV10.xxamExistingSignatureImage.IsVisible = true;

              //-----------------------------
              // Hide signature entry ui elements.
              //-----------------------------

              pxamSignaturePadV10.xxamSignatureNameEntry.IsVisible = false;
              // The pad's stack layout is hidden rather than the pad alone, so its tap recognizer
              // cannot fire while a saved image is shown. Only the image button raises a command
              // in that state.
              pxamSignaturePadV10.xxamSignatureEntrySignaturePadStackLayout.IsVisible = false;

              //---------------------------
              // Update ExistingSignatureImage ImageSource.
              //---------------------------

              pxamSignaturePadV10.xxamExistingSignatureImage.Source = (ImageSource)pobjNewValue;
            }
            else
            {
              //-----------------------------------
              // Hide image ui elements.
              //-----------------------------------

              pxamSignaturePadV10.xxamExistingSignatureImage.IsVisible = false;
              // The source is cleared as well as hidden, so a later reset or a new source starts
              // from an empty image.
              pxamSignaturePadV10.xxamExistingSignatureImage.Source = null;

              //-----------------------------
              // Display signature entry ui elements.
              //-----------------------------

              pxamSignaturePadV10.xxamSignatureNameEntry.IsVisible = true;
              pxamSignaturePadV10.xxamSignatureEntrySignaturePadStackLayout.IsVisible = true;
            }
          }
        }


        public SignaturePadV10()
        {
            InitializeComponent();

            // An empty ClearText leaves the pad with no visible clear label, so the pad is reset
            // only through ClearValueSwitch or the command wired to the tap.
            this.xxamSignatureEntrySignaturePad.ClearText = "";            
        }

      public event EventHandler SignatureField_Focused;

      /// <summary>
      /// Fires when the signature name entry recieves
      /// keyboard input focus.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      void OnXxamSignatureNameEntry_Focused(object sender, FocusEventArgs e)
      {
        // Validate that the user did not someone other than the main thread that created the top level window.
        if (MobileProApp.Instance.StartUIEvent())
        {
          // EndUIEvent runs in the finally block, so it always pairs with a successful
          // StartUIEvent even if a subscriber throws.
          try
          {
            if (this.SignatureField_Focused != null)
            {
              // Propagate the focused event to parent controls.
              this.SignatureField_Focused(sender, null);



            } // if ( this.SignatureField_Focused != null)
          } // try
          finally
          {
            // Make sure the operation is finished.
            MobileProApp.Instance.EndUIEvent();
          }
        } // if (MobileProApp.Instance.StartUIEvent())
      }

      /// <summary>
      /// Fires when the user is editing the signed name.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      void OnXxamSignatureNameEntry_TextChanged(object sender, TextChangedEventArgs e)
      {
        // Only update the SignedName if the TextChanged event is enabled.
        if (!this.mblnTextChangedEventIsDisabled)
        {
          // When signed name is changed, then update 
          // document signed by value.
          this.SignedName = this.xxamSignatureNameEntry.Text;
        }
      }


      /// <summary>
      /// Changing this value clears the signature pad and the existing signature image.
      /// </summary>
      public bool ClearValueSwitch
      {
        get { return (bool)GetValue(ClearValueSwitchProperty); }
        set { SetValue(ClearValueSwitchProperty, value); }
      }

      public static readonly BindableProperty ClearValueSwitchProperty =
      BindableProperty.Create("ClearValueSwitch",
                              typeof(bool),
                              typeof(SignaturePadV10),
                              default(bool),
                              BindingMode.OneWay,
                              propertyChanged: OnClearValueSwitchProperty_Changed);

      /// <summary>
      /// Only the fact that the value changed matters, not whether it is true or false. Flipping
      /// the switch either way resets the field, but setting the same value again raises no change
      /// and does nothing.
      /// </summary>
      static void OnClearValueSwitchProperty_Changed(BindableObject bindable, object oldValue, object newValue)
      {
        SignaturePadV10 pxamSignaturePadV10 = bindable as SignaturePadV10;

        if (pxamSignaturePadV10 != null)
        {
          // When the switch changes, then the signature
          // UI should be cleared.

          pxamSignaturePadV10.xxamSignatureEntrySignaturePad.Clear();

          // ExistingSignatureImageSource itself is left as it is. If the parent later sets the
          // same image source again, no property change fires and the saved image stays hidden.
          pxamSignaturePadV10.xxamExistingSignatureImage.Source = null;
          pxamSignaturePadV10.xxamExistingSignatureImage.IsVisible = false;
          pxamSignaturePadV10.xxamSignatureEntrySignaturePadStackLayout.IsVisible = true;
          // The visibility here matches the null branch of the image source handler, so after a
          // reset the pad and the name box show as if no saved signature had been assigned.
          // SignedName and SignatureStream are not reset here.
          pxamSignaturePadV10.xxamSignatureNameEntry.IsVisible = true;
        }
      }


      void OnXxamSyncImage_Clicked(object sender, EventArgs e)
      {
        try
        {
          // When no command is bound, a click on the saved image does nothing.
          if (this.SignatureImageSourceClickedCommand != null)
          {
            // Pose the chained clicked event to the a Command happening in this View's parent.
            this.SignatureImageSourceClickedCommand.Execute(null);
          }
        }
        catch (Exception er)
        {
          // Exceptions thrown by the bound command are logged here rather than passed on to the
          // caller.
          ErrorLogger.LogError(ErrorSeverity.Error, "Failed to Download image.", er, StatusMessageType.Generic);
        }
      }



      /// <summary>
      /// Occurs when Image has been tapped.
      /// This is propagate to the parent view to handle.
      /// </summary>
      public ICommand SignatureImageSourceClickedCommand
      {
        get { return (ICommand)GetValue(SignatureImageSourceClickedCommandProperty); }
        set { SetValue(SignatureImageSourceClickedCommandProperty, value); }
      }


      public static readonly BindableProperty SignatureImageSourceClickedCommandProperty =
        BindableProperty.Create("SignatureImageSourceClickedCommand",
                              typeof(ICommand),
                              typeof(SignaturePadV10),
                              default(ICommand),
                              BindingMode.OneWay);


      //-------------------------------
      // Signature Stream
      //-------------------------------

      /// <summary>
      /// Contains the signature stream.
      /// </summary>
      public Stream SignatureStream
      {
        get { return (Stream)GetValue(SignatureStreamProperty); }
        set { SetValue(SignatureStreamProperty, value); }
      }

      /// <summary>
      /// Nothing in this view writes this property; it only carries the value for the binding.
      /// </summary>
      public static readonly BindableProperty SignatureStreamProperty =
        BindableProperty.Create("SignatureStream",
                                typeof(Stream),
                                typeof(SignaturePadV10),
                                default(Stream),
                                BindingMode.TwoWay);



      /// <summary>
      /// Occurs when the user taps on the signature
      /// image to edit the image.
      /// This is propagate to the parent view to handle.
      /// </summary>
      public ICommand EditableSignatureImageClickedCommand
      {
        get { return (ICommand)GetValue(EditableSignatureImageClickedCommandProperty); }
        set { SetValue(EditableSignatureImageClickedCommandProperty, value); }
      }

      public static readonly BindableProperty EditableSignatureImageClickedCommandProperty =
        BindableProperty.Create("EditableSignatureImageClickedCommand",
                              typeof(ICommand),
                              typeof(SignaturePadV10),
                              default(ICommand),
                              BindingMode.OneWay);

      /// <summary>
      /// The pad is declared IsEnabled="False", so it never takes strokes itself. A tap on the
      /// surrounding stack layout is the only input, and it is handed to the parent through
      /// EditableSignatureImageClickedCommand.
      /// </summary>
      void OnXxamSignaturePadView_Tapped(object sender, EventArgs e)
      {
        try
        {
          if (this.EditableSignatureImageClickedCommand != null)
          {
            // Pose the chained clicked event to the a Command happening in this View's parent.
            this.EditableSignatureImageClickedCommand.Execute(null);
          }
        }
        catch (Exception er)
        {
          // Any exception from the parent's command is logged and swallowed, so a failing command
          // does not crash the UI event. The same message text is used as for the image button.
          ErrorLogger.LogError(ErrorSeverity.Error, "Failed to Download image.", er, StatusMessageType.Generic);
        }
      }



      /// <summary>
      /// Cleared event
      /// </summary>
      /// <param name="sender">Sender.</param>
      /// <param name="e">Event args.</param>
    void OnXxamSignatureEntrySignaturePad_Cleared(object sender, EventArgs e)
    {
    }



  }
}
