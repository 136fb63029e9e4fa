/*
 * Adds range checks for the number-of-technicians field to the appointment page it extends. When
 * that field changes, an out-of-range value is pulled back into 1 to 20 and the user gets an
 * error. Before a save, the same range is checked again without changing the value, and an
 * exception there stops the base save from running. An empty field passes both checks.
 */
using System;
using System.Threading.Tasks;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Utilities;

using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Ralrivel.MobilePro.UI.SystemPages.AppointmentPage;
using System.Data.Common;

namespace Ralrivel.MobilePro.Customizations.Bailiwick.SystemForms
{
    public class AppointmentPageV10 : Ralrivel.MobilePro.UI.SystemPages.AppointmentPage.AppointmentPageV14
    {
        /// <summary>
        /// The base handler runs first, so the base page has processed the change before the
        /// technician count check can throw.
        /// </summary>
        protected override void FormFieldValueChanged(FormFieldViewV10 pxamFormFieldViewV10, FormFieldViewEventArgsV10 pfptFormFieldViewEventArgsV10)
        {
            MobileProSqliteConnectionV10 connection = null;

            base.FormFieldValueChanged(pxamFormFieldViewV10, pfptFormFieldViewEventArgsV10);

            try
            {
                // The field name is lower-cased with the invariant culture, so any casing of the
                // name matches the lowercase case label.
                switch (pxamFormFieldViewV10.mstrFieldName.ToLowerInvariant())
                {
                    case "numberoftechnicians":

                        this.ValidateNumberOfTechniciansFieldChanged(pxamFormFieldViewV10);
                        break;
                    default:
                        break;
                }
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(connection);
            }
        }

        /// <summary>
        /// The check runs only if the page has the field, and any exception it throws stops
        /// base.SavePageData from being reached.
        /// </summary>
        protected override Task SavePageData()
        {
            if (this.FormFieldExists("NumberOfTechnicians"))
            {
                this.ValidateNumberOfTechniciansOnSave(this.GetFormFieldView("NumberOfTechnicians"));
            }

            return base.SavePageData();
        }

        /// <summary>
        /// A value below 1 is set to 1 and a value above 20 is set to 20 before the exception is
        /// thrown, so the field already holds the corrected value. For example, 0 becomes 1 and 25
        /// becomes 20. A null value skips both branches and raises nothing.
        /// </summary>
        private void ValidateNumberOfTechniciansFieldChanged(FormFieldViewV10 pxamNumberOfTechsformFieldViewV10)
        {
            bool DoNumberOfTableWrittenCheck = false;

            if (!pxamNumberOfTechsformFieldViewV10.IsValueNull())
            {
                if (pxamNumberOfTechsformFieldViewV10.ValueInt < 1)
                {
                    DoNumberOfTableWrittenCheck = true;
                    pxamNumberOfTechsformFieldViewV10.ValueInt = 1;
                }
                else if (pxamNumberOfTechsformFieldViewV10.ValueInt > 20)
                {
                    DoNumberOfTableWrittenCheck = true;
                    pxamNumberOfTechsformFieldViewV10.ValueInt = 20;
                }
            }

            if (DoNumberOfTableWrittenCheck)
            {
                throw new MobileProException("The number you entered for “# Techs” is invalid. Please enter a number between 1 and 20.", StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Unlike the change-time check, this leaves the value alone and rejects anything outside 1
        /// to 20 inclusive; null passes.
        /// </summary>
        private void ValidateNumberOfTechniciansOnSave(FormFieldViewV10 pxamNumberOfTechsformFieldViewV10)
        {
            if (!pxamNumberOfTechsformFieldViewV10.IsValueNull())
            {
                if (pxamNumberOfTechsformFieldViewV10.ValueInt < 1 || pxamNumberOfTechsformFieldViewV10.ValueInt > 20)
                {
                    throw new MobileProException("The number you entered for “# Techs” is invalid. Please enter a number between 1 and 20.", StatusMessageType.Generic);
                }
            }

        }

    }

}
