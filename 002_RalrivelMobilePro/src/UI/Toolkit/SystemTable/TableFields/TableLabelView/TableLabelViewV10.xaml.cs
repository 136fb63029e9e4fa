/*
 * Shows a table field's column heading as label text and, when the field's model names a label
 * icon, resolves that icon through a versioned attachment utility and shows or hides the image to
 * match. Initialize must be called after construction, since the constructor only builds the XAML.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Utilities.AttachmentUtility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFields.TableLabelView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TableLabelViewV10 : Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFieldView.TableFieldViewV10
    {
        #region Fields

        /// <summary>
        /// Field view passed to Initialize; its model supplies the heading and the icon name.
        /// </summary>
        private Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFieldView.TableFieldViewV10 mxamTableFieldViewV10;

        #endregion


        #region Constructor

        public TableLabelViewV10()
        {
            InitializeComponent();
        }


        #endregion


        #region Access Methods

        public void Initialize(Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFieldView.TableFieldViewV10 pxamTableFieldViewV10)
        {
            mxamTableFieldViewV10 = pxamTableFieldViewV10;

            xxamTableFieldViewLabel.Text = mxamTableFieldViewV10.msqlTableFieldModelV10.mstrColumnHeading;

            // With no icon name, the image's visibility is left unchanged.
            if (!string.IsNullOrEmpty(mxamTableFieldViewV10.msqlTableFieldModelV10.mstrLabelIcon))
            {
                var lxamAttachmentUtilityV10 = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>();

                ImageSource lxamImageSourceV10 = lxamAttachmentUtilityV10.GetIconImageSource(mxamTableFieldViewV10.msqlTableFieldModelV10.mstrLabelIcon);


                // An icon name that yields no image source hides the image instead.
                if (lxamImageSourceV10 != null)
                {
                    xxamTableFieldLabelIconImage.Source = lxamImageSourceV10;
                    xxamTableFieldLabelIconImage.IsVisible = true;
                    // Returning here skips the hide below.
                    return;
                }
                xxamTableFieldLabelIconImage.IsVisible = false;
            }
        }


        #endregion
    }
}
