using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFieldView;
using Xamarin.Essentials;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView
{
    /// <summary>
    /// Adds the orientation rules for summary fields; every other behaviour is inherited unchanged.
    /// </summary>
    public class MProTableViewV14 : MProTableViewV10
    {
        /// <summary>
        /// Runs once per field view, so the index decides the portrait cut-off. With five fields
        /// and none in the navigation view, indexes 0 to 2 show and 3 and 4 hide.
        /// </summary>
        public override void ToggleTableFieldVisibilityForSummaryFields(int pintNumberOfVisibleTableFieldsWithDisplayInNavigationViewSet, TableFieldViewV10 pxamTableFieldViewV10, DisplayOrientation pxamDisplayOrientation, int pintTableFieldViewIndex)
        {
            if(pintNumberOfVisibleTableFieldsWithDisplayInNavigationViewSet > 0)
            {
                // In landscape every field shows; in portrait only fields flagged for the
                // navigation view show.
                pxamTableFieldViewV10.IsVisible = (pxamTableFieldViewV10.msqlTableFieldModelV10.mblnDisplayInNavigationView && pxamDisplayOrientation == DisplayOrientation.Portrait) || pxamDisplayOrientation == DisplayOrientation.Landscape;
            }
            else
            {
                // No Fields are configured to display in Navigation View, so we've got to fallback and handle it uniquely based upon orientation
                if (pxamDisplayOrientation == DisplayOrientation.Portrait)
                {
                    // We only want the first three visible in this mode
                    pxamTableFieldViewV10.IsVisible = pintTableFieldViewIndex < 3;
                }
                else
                {
                    // Display both collections in landscape mode
                    pxamTableFieldViewV10.IsVisible = true;
                }
            }
        }
    }
}
