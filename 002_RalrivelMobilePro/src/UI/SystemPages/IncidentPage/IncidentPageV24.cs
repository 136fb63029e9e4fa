/*
 * Keeps the incident form's linked fields consistent when the user changes one of them.
 * FormFieldValueChanged sends each changed field to helpers that look up related rows in the local
 * SQLite store. An address fills in its company, a company fills in its mail-to address, and a
 * project task fills in company, address, contact and service code. Price schedule, time zone and
 * a customer hold check are refreshed along the way. Helpers set a field and then call
 * FormFieldValueChanged again, so one edit cascades; each opens its own connection and releases it
 * before that call. Failures are rethrown as MobileProException, and company addresses missing
 * locally go to an overridable sync hook.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;

namespace Ralrivel.MobilePro.UI.SystemPages.IncidentPage
{
    /// <summary>
    /// Form page for incidents; all behaviour comes from the change handler and the lookup helpers
    /// below, which read and write fields by name through GetFormFieldView.
    /// </summary>
    class IncidentPageV24 : SystemFormPage
    {
        public IncidentPageV24()
        {
        }

        /// <summary>
        /// Matches the field name after lowering it, so "AddressID" and "addressid" take the same
        /// branch. The dependent updates run first and the change is then always passed to the base
        /// page. Helpers in this class also call this method with null event args for fields they
        /// set themselves, so the base handler is reached with null args in those cases.
        /// </summary>
        protected override void FormFieldValueChanged(FormFieldViewV10 pxamFormFieldViewV10, FormFieldViewEventArgsV10 pfptFormFieldViewEventArgsV10)
        {
            switch (pxamFormFieldViewV10.mstrFieldName.ToLower())
            {
                case "addressid":
                    // The company is filled from the address before the price schedule is
                    // defaulted, so the schedule lookup can see the new company as well as the
                    // address.
                    UpdateCompanyFieldsFromAddress(false);
                    DefaultPriceSchedule();
                    UpdateTimeZoneCode();
                    break;
                case "companyid":
                    UpdateAddressFieldsFromCompany(false);
                    DefaultPriceSchedule();
                    // Runs after the address and price schedule updates, so when the hold check
                    // clears the fields it also clears anything those updates filled in.
                    ValidateCompany(false);
                    break;
                case "equipmentlineid":
                    DefaultPriceSchedule();
                    break;
                case "projecttaskid":
                    DefaultPriceSchedule();
                    UpdateAssociatedProjectTaskFields();
                    break;
                case "billingaddressid":
                    // Billing fields only keep the billing company and billing address in step;
                    // they do not touch price schedule or time zone.
                    UpdateCompanyFieldsFromAddress(true);
                    break;
                case "billingcompanyid":
                    UpdateAddressFieldsFromCompany(true);
                    ValidateCompany(true);
                    break;
                default:
                    break;
            }

            base.FormFieldValueChanged(pxamFormFieldViewV10, pfptFormFieldViewEventArgsV10);
        }

        /// <summary>
        /// Fills a blank company, or billing company, from the chosen address. The blank-company
        /// guard also ends the address→company→address cascade: when the company handler sets the
        /// address back and re-enters here, the company is already filled and nothing more happens.
        /// </summary>
        private void UpdateCompanyFieldsFromAddress(bool pblnIsBillingAddress)
        {
            FormFieldViewV10 fptCompanyIDFormFieldViewV10 = GetFormFieldView("CompanyID");
            FormFieldViewV10 fptAddressIDFormFieldViewV10 = GetFormFieldView("AddressID");
            FormFieldViewV10 fptBillingCompanyIDFormFieldViewV10 = GetFormFieldView("BillingCompanyID");
            FormFieldViewV10 fptBillingAddressIDFormFieldViewV10 = GetFormFieldView("BillingAddressID");

            MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null;
            DynamicTableStoreV10 fptDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
            DynamicTableRecordV10 sqlAssociatedCompanyValue = null;
            string strAddressID;

            try
            {
                string strCompanyID;
                if (!pblnIsBillingAddress)
                {
                    strCompanyID = fptCompanyIDFormFieldViewV10.ValueString;
                    strAddressID = fptAddressIDFormFieldViewV10.ValueString;
                }
                else
                {
                    strCompanyID = fptBillingCompanyIDFormFieldViewV10.ValueString;
                    strAddressID = fptBillingAddressIDFormFieldViewV10.ValueString;
                }

                // Does nothing when a company is already chosen or no address is chosen; no
                // connection is opened in that case.
                if (string.IsNullOrWhiteSpace(strCompanyID) && !string.IsNullOrWhiteSpace(strAddressID))
                {
                    psqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                    DynamicTableRecordV10 addressRecord = fptDynamicTableStoreV10.Fetch(psqlMobileProSqliteConnectionV10, "Address", strAddressID);
                    if (addressRecord != null)
                    {
                        // A CompanyID stored on the address row wins; the search over Company rows
                        // runs only when that column is blank.
                        if (!string.IsNullOrWhiteSpace(addressRecord["CompanyID"].ValueString))
                        {
                            sqlAssociatedCompanyValue = fptDynamicTableStoreV10.Fetch(psqlMobileProSqliteConnectionV10, "Company", addressRecord["CompanyID"].ValueString);
                        }
                        else
                        {
                            // The same address ID is bound three times, once for each of the
                            // ship-to, bill-to and mail-to parameters.
                            List<DynamicTableRecordV10> linkedCompanyRecords = fptDynamicTableStoreV10.FetchMultiple(psqlMobileProSqliteConnectionV10, "Company", null, "(ShipToAddressID = @ShipToAddressID OR BillToAddressID = @BillToAddressID OR MailToAddressID = @MailToAddressID)", new object[] { strAddressID, strAddressID, strAddressID });
                            // Ties are broken by role, mail-to first, then ship-to, then bill-to.
                            // For example, if company A has this address as ship-to and company B
                            // has it as mail-to, B is chosen.
                            if (linkedCompanyRecords.Count == 1)
                                sqlAssociatedCompanyValue = linkedCompanyRecords[0];
                            else if (linkedCompanyRecords.Count > 0)
                            {
                                sqlAssociatedCompanyValue = linkedCompanyRecords.Find(sqlDynamicTableRecordV10 => sqlDynamicTableRecordV10["MailToAddressID"].ValueString.Equals(strAddressID));
                                if (sqlAssociatedCompanyValue == null)
                                {
                                    sqlAssociatedCompanyValue = linkedCompanyRecords.Find(sqlDynamicTableRecordV10 => sqlDynamicTableRecordV10["ShipToAddressID"].ValueString.Equals(strAddressID));
                                    if (sqlAssociatedCompanyValue == null)
                                    {
                                        sqlAssociatedCompanyValue = linkedCompanyRecords.Find(sqlDynamicTableRecordV10 => sqlDynamicTableRecordV10["BillToAddressID"].ValueString.Equals(strAddressID));
                                    }
                                }
                            }
                        }

                        // Released before the cascaded change handler runs, because that handler
                        // and the helpers it calls open their own connections.
                        MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);

                        if (sqlAssociatedCompanyValue != null)
                        {
                            if (!pblnIsBillingAddress)
                            {
                                fptCompanyIDFormFieldViewV10.ValueString = sqlAssociatedCompanyValue["CompanyID"].ValueString;
                                // Re-entering the handler as a CompanyID change pulls in the
                                // company's address, price schedule and hold check.
                                FormFieldValueChanged(fptCompanyIDFormFieldViewV10, null);
                            }
                            else
                            {
                                fptBillingCompanyIDFormFieldViewV10.ValueString = sqlAssociatedCompanyValue["CompanyID"].ValueString;
                                FormFieldValueChanged(fptBillingCompanyIDFormFieldViewV10, null);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
                // Any failure, including one raised by the cascaded handlers, is rethrown wrapped
                // with the original exception as inner exception.
                throw new MobileProException("Error occurred while updating related customer fields." , ex , StatusMessageType.Generic);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Whenever a company is set, replaces the address, or billing address, with that company's
        /// mail-to address, overwriting any address already chosen. If the mail-to address is not
        /// stored locally, its ID is handed to SyncAddressRecordFromRalrivelServer instead of
        /// changing the field.
        /// </summary>
        private void UpdateAddressFieldsFromCompany(bool pblnIsBillingCompany)
        {
            MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null;

            FormFieldViewV10 fptCompanyIDFormFieldViewV10 = GetFormFieldView("CompanyID");
            FormFieldViewV10 fptAddressIDFormFieldViewV10 = GetFormFieldView("AddressID");
            FormFieldViewV10 fptBillingCompanyIDFormFieldViewV10 = GetFormFieldView("BillingCompanyID");
            FormFieldViewV10 fptBillingAddressIDFormFieldViewV10 = GetFormFieldView("BillingAddressID");
            DynamicTableStoreV10 fptDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();

            try
            {
                string strCompanyID;
                string strAddressID;
                if (!pblnIsBillingCompany)
                {
                    strCompanyID = fptCompanyIDFormFieldViewV10.ValueString;
                    strAddressID = fptAddressIDFormFieldViewV10.ValueString;
                }
                else
                {
                    strCompanyID = fptBillingCompanyIDFormFieldViewV10.ValueString;
                    strAddressID = fptBillingAddressIDFormFieldViewV10.ValueString;
                }

                // The connection is opened before the blank-company check, so a blank company
                // simply opens and releases it.
                psqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                if (!string.IsNullOrWhiteSpace(strCompanyID))
                {
                    DynamicTableRecordV10 sqlCompanyRecord = fptDynamicTableStoreV10.Fetch(psqlMobileProSqliteConnectionV10, "Company", strCompanyID);
                    if (sqlCompanyRecord != null)
                    {
                        // The mail-to ID is read directly from the company row; a company without
                        // one finds no Address row and falls through to the sync hook.
                        DynamicTableRecordV10 sqlAssociatedMailToAddressValue = fptDynamicTableStoreV10.Fetch(psqlMobileProSqliteConnectionV10, "Address", sqlCompanyRecord["MailToAddressID"].ValueString);

                        // Released before the cascade or sync hook, both of which may open
                        // connections of their own.
                        MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);

                        if (sqlAssociatedMailToAddressValue != null)
                        {
                            if (!pblnIsBillingCompany)
                            {
                                fptAddressIDFormFieldViewV10.ValueString = sqlAssociatedMailToAddressValue["AddressID"].ValueString;
                                // Re-entering as an AddressID change runs the address helpers; the
                                // company is already set, so the address-to-company step stops at
                                // its guard.
                                FormFieldValueChanged(fptAddressIDFormFieldViewV10, null);
                            }
                            else
                            {
                                fptBillingAddressIDFormFieldViewV10.ValueString = sqlAssociatedMailToAddressValue["AddressID"].ValueString;
                                FormFieldValueChanged(fptBillingAddressIDFormFieldViewV10, null);
                            }
                        }
                        else
                        {
                            // The company row is local but its mail-to Address row is not, so the
                            // hook is given the ID to fetch.
                            SyncAddressRecordFromRalrivelServer(sqlCompanyRecord["MailToAddressID"].ValueString);
                        }

                    }
                    else if (GetPendingOnDemandRecord("CompanyID") != null && GetPendingOnDemandRecord("CompanyID").ContainsKey("MailToAddressID") && !string.IsNullOrWhiteSpace(GetPendingOnDemandRecord("CompanyID")["MailToAddressID"].ValueString))
                    {
                        // The company is not in the local table, so the record fetched on demand
                        // for CompanyID is used instead, provided it carries a non-blank
                        // MailToAddressID.
                        SyncAddressRecordFromRalrivelServer(GetPendingOnDemandRecord("CompanyID")["MailToAddressID"].ValueString);
                    }
                }
            }
            catch (Exception ex)
            {
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
                throw new MobileProException("Error occurred while updating related Address fields.", ex, StatusMessageType.Generic);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Picks a price schedule by precedence: project task's project, then address, then
        /// company, then the company's category. Each lookup runs only while no non-blank value has
        /// been found and its source field is filled. Example: with no project task and an address
        /// whose PriceSchedule is null, the company query decides. If nothing is found, the
        /// PriceSchedule field keeps its current value.
        /// </summary>
        private void DefaultPriceSchedule()
        {
            MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null;
            FormFieldViewV10 fptPriceScheduleFieldView = GetFormFieldView("PriceSchedule");
            FormFieldViewV10 fptProjectTaskFormFieldView = GetFormFieldView("ProjectTaskID");
            FormFieldViewV10 fptCompanyFormFieldView = GetFormFieldView("CompanyID");
            FormFieldViewV10 fptAddressFormFieldView = GetFormFieldView("AddressID");

            SqliteSchemaUtilV10 fptSqliteSchemaUtilV10 = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>();
            string strPriceScheduleValue = null;

            try
            {
                psqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                if (string.IsNullOrWhiteSpace(strPriceScheduleValue) && !string.IsNullOrWhiteSpace(fptProjectTaskFormFieldView.ValueString))
                {
                    // The field's Value is bound to @ProjectTaskID; the schedule comes from the
                    // Project that owns the task, found by ProjectNumber.
                    strPriceScheduleValue = psqlMobileProSqliteConnectionV10.ExecuteScalar<string>("SELECT pr.PriceSchedule FROM Project pr JOIN ProjectTask pt ON pr.ProjectNumber = pt.ProjectNumber WHERE pt.ID = @ProjectTaskID", fptProjectTaskFormFieldView.Value);
                }

                if (string.IsNullOrWhiteSpace(strPriceScheduleValue) && !string.IsNullOrWhiteSpace(fptAddressFormFieldView.ValueString))
                {
                    strPriceScheduleValue = psqlMobileProSqliteConnectionV10.ExecuteScalar<string>("SELECT PriceSchedule FROM Address WHERE AddressID = @AddressID", fptAddressFormFieldView.Value);
                }

                if (string.IsNullOrWhiteSpace(strPriceScheduleValue) && !string.IsNullOrWhiteSpace(fptCompanyFormFieldView.ValueString))
                {
                    strPriceScheduleValue = psqlMobileProSqliteConnectionV10.ExecuteScalar<string>("SELECT PriceSchedule FROM Company WHERE CompanyID = @CompanyID", fptCompanyFormFieldView.Value);

                    if(string.IsNullOrWhiteSpace(strPriceScheduleValue))
                    {
                        // The category fallback runs only when the company row has no schedule.
                        // The table's existence is checked first so the join is not run against a
                        // schema without CompanyCategory.
                        if (fptSqliteSchemaUtilV10.TableExists(psqlMobileProSqliteConnectionV10, "CompanyCategory"))
                        {
                            strPriceScheduleValue = psqlMobileProSqliteConnectionV10.ExecuteScalar<string>("SELECT cc.PriceSchedule FROM CompanyCategory cc JOIN Company c on c.Category = cc.Category WHERE c.CompanyID = @CompanyID", fptCompanyFormFieldView.Value);
                        }
                    }
                }

                // A blank or null result never overwrites a schedule already on the form.
                if (!string.IsNullOrWhiteSpace(strPriceScheduleValue))
                {
                    fptPriceScheduleFieldView.Value = strPriceScheduleValue;
                }
            }
            catch (Exception ex)
            {
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
                throw new MobileProException("Error occurred when defaulting price schedule. ", ex, StatusMessageType.Generic);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Copies the address's TimeZone into the TimeZone field, but only when the application
        /// setting Timesheet.SchedulingTimezone exists and equals "Address" in any letter case.
        /// With no address, the setting absent, another setting value, or a blank address time
        /// zone, the field is left unchanged.
        /// </summary>
        private void UpdateTimeZoneCode()
        {
            MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null;

            FormFieldViewV10 fptTimeZoneFormFieldViewV10 = GetFormFieldView("TimeZone");
            FormFieldViewV10 fptAddressIDFormFieldViewV10 = GetFormFieldView("AddressID");

            MProApplicationSettingStoreV10 fptMobileApplicationSettingStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();
            string strAddressTimeZoneValue = null;
            try
            {
                psqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                if (!string.IsNullOrWhiteSpace(fptAddressIDFormFieldViewV10.ValueString) && fptMobileApplicationSettingStoreV10.ApplicationSettingExists(psqlMobileProSqliteConnectionV10, "Timesheet.SchedulingTimezone") && fptMobileApplicationSettingStoreV10.FetchApplicationSettingValue(psqlMobileProSqliteConnectionV10, "Timesheet.SchedulingTimezone").Equals("Address", StringComparison.OrdinalIgnoreCase))
                {
                    strAddressTimeZoneValue = psqlMobileProSqliteConnectionV10.ExecuteScalar<string>("SELECT TimeZone FROM Address WHERE AddressID = @AddressID", fptAddressIDFormFieldViewV10.Value);
                }
                if (!string.IsNullOrWhiteSpace(strAddressTimeZoneValue))
                {
                    fptTimeZoneFormFieldViewV10.Value = strAddressTimeZoneValue;
                }
            }
            catch (Exception ex)
            {
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
                throw new MobileProException("Error occurred when updating work order TimeZone.", ex, StatusMessageType.Generic);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Runs the customer hold check and reacts by severity. At level "Warning" the user is
        /// warned and the fields are kept. At level "Error" the user is told and the company and
        /// address fields for the chosen side are cleared. Any other failing level shows an
        /// Error-severity dialogue but clears nothing.
        /// </summary>
        private void ValidateCompany(bool pblnIsBillingCompany)
        {
            FormFieldViewV10 psvCompanyCodeFormFieldViewV10 = GetFormFieldView("CompanyCode");
            FormFieldViewV10 psvCompanyIDFormFieldViewV10 = GetFormFieldView("CompanyID");
            FormFieldViewV10 psvAddressCodeFormFieldViewV10 = GetFormFieldView("AddressCode");
            FormFieldViewV10 psvAddressIDFormFieldViewV10 = GetFormFieldView("AddressID");
            FormFieldViewV10 psvBillingCompanyCodeFormFieldViewV10 = GetFormFieldView("BillingCompanyCode");
            FormFieldViewV10 psvBillingCompanyIDFormFieldViewV10 = GetFormFieldView("BillingCompanyID");
            FormFieldViewV10 psvBillingAddressIDFormFieldViewV10 = GetFormFieldView("BillingAddressID");

            MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null;
            // Starts empty and is filled by IsValidCompany only when the validation setting
            // exists; an empty level never takes the Warning branch.
            string psvCompanyValidationLevel = "";

            try
            {
                psqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                bool psvIsValidCompany = IsValidCompany(psqlMobileProSqliteConnectionV10, psvCompanyCodeFormFieldViewV10.ValueString, ref psvCompanyValidationLevel);
                // Released before the dialogue is shown, so no connection stays open while the
                // user reads it.
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);

                if (!psvIsValidCompany)
                {
                    ErrorLogger.ShowErrorDialogue(psvCompanyValidationLevel.Equals("Warning", StringComparison.OrdinalIgnoreCase) ? ErrorSeverity.Warning : ErrorSeverity.Error, "Customer is on hold or inactive.");

                    if (psvCompanyValidationLevel.Equals("Error", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!pblnIsBillingCompany)
                        {
                            // Clearing fields by setting ValueString does not call
                            // FormFieldValueChanged, so the dependent fields are not recalculated.
                            psvCompanyCodeFormFieldViewV10.ValueString = "";
                            psvAddressCodeFormFieldViewV10.ValueString = "";
                            psvCompanyIDFormFieldViewV10.ValueString = "";
                            psvAddressIDFormFieldViewV10.ValueString = "";
                        }
                        else
                        {
                            psvBillingCompanyCodeFormFieldViewV10.ValueString = "";
                            psvBillingCompanyIDFormFieldViewV10.ValueString = "";
                            psvBillingAddressIDFormFieldViewV10.ValueString = "";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
                throw new MobileProException("Error occurred while validating customer.", ex, StatusMessageType.Generic);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
            }

        }

        /// <summary>
        /// Returns true, leaving the level unchanged, when the code is blank, when the
        /// Customer.CustomerValidation setting is missing, or when that setting is "None".
        /// Otherwise the setting's value is written to the ref level and the company is valid only
        /// if at least one Company row with this code is active and not on credit hold.
        /// </summary>
        private bool IsValidCompany(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrCompanyCode, ref string pstrCompanyValidationLevel)
        {
            bool blnIsValidCompany = true;
            MProApplicationSettingStoreV10 sqlMobileProApplicationSettingStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();

            if (!string.IsNullOrWhiteSpace(pstrCompanyCode) && sqlMobileProApplicationSettingStoreV10.ApplicationSettingExists(psqlMobileProSqliteConnectionV10, "Customer.CustomerValidation"))
            {
                pstrCompanyValidationLevel = sqlMobileProApplicationSettingStoreV10.FetchApplicationSettingValue(psqlMobileProSqliteConnectionV10, "Customer.CustomerValidation");

                if (!pstrCompanyValidationLevel.Equals("None", StringComparison.OrdinalIgnoreCase))
                {
                    blnIsValidCompany = psqlMobileProSqliteConnectionV10.ExecuteScalar<int>("SELECT count(*) FROM Company WHERE CompanyCode = @CompanyCode AND IsOnCreditHold = 0 AND active = 1", pstrCompanyCode) > 0;
                }
            }

            return blnIsValidCompany;
        }

        /// <summary>
        /// Loads the project behind the chosen project task and copies its company and address onto
        /// the form, firing the change handler for each. Contact and service code are filled only
        /// if still blank. If the task or its project is not found locally, nothing changes.
        /// </summary>
        private void UpdateAssociatedProjectTaskFields()
        {
            FormFieldViewV10 psvProjectTaskFormFieldViewV10 = GetFormFieldView("ProjectTaskID");
            FormFieldViewV10 psvCompanyIDFormFieldViewV10 = GetFormFieldView("CompanyID");
            FormFieldViewV10 psvAddressIDFormFieldViewV10 = GetFormFieldView("AddressID");
            FormFieldViewV10 psvContactIDFormFieldViewV10 = GetFormFieldView("ContactID");
            FormFieldViewV10 psvServiceCodeFormFieldViewV10 = GetFormFieldView("ServiceCode");

            DynamicTableRecordV10 psvDynamicTableRecordV10 = null;
            MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null;
            DynamicTableStoreV10 psvDynamicTableRecordTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();

            try
            {
                psqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                DynamicTableRecordV10 psvDynamicTableRecordForProjectTaskV10 = psvDynamicTableRecordTableStoreV10.Fetch(psqlMobileProSqliteConnectionV10, "ProjectTask", psvProjectTaskFormFieldViewV10.Value);
                if (psvDynamicTableRecordForProjectTaskV10 != null)
                {
                    psvDynamicTableRecordV10 = psvDynamicTableRecordTableStoreV10.Fetch(psqlMobileProSqliteConnectionV10, "Project", psvDynamicTableRecordForProjectTaskV10["ProjectNumber"].Value);
                }

                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);

                if (psvDynamicTableRecordV10 != null)
                {
                    // The company is set before the address: the company's cascade may put its
                    // mail-to address on the form, and setting AddressID afterwards makes the
                    // project's own address the one that stays.
                    psvCompanyIDFormFieldViewV10.Value = psvDynamicTableRecordV10["CompanyID"].Value;
                    this.FormFieldValueChanged(psvCompanyIDFormFieldViewV10, null);

                    psvAddressIDFormFieldViewV10.Value = psvDynamicTableRecordV10["AddressID"].Value;
                    this.FormFieldValueChanged(psvAddressIDFormFieldViewV10, null);

                    // An existing contact is kept. Otherwise ProjectContactID is preferred and
                    // BillingContactID is used only when the project contact is null.
                    if (string.IsNullOrWhiteSpace(psvContactIDFormFieldViewV10.ValueString))
                    {
                        if (!psvDynamicTableRecordV10["ProjectContactID"].IsValueNull())
                        {
                            psvContactIDFormFieldViewV10.Value = psvDynamicTableRecordV10["ProjectContactID"].Value;
                            this.FormFieldValueChanged(psvContactIDFormFieldViewV10, null);
                        }
                        else if (!psvDynamicTableRecordV10["BillingContactID"].IsValueNull())
                        {
                            psvContactIDFormFieldViewV10.Value = psvDynamicTableRecordV10["BillingContactID"].Value;
                            this.FormFieldValueChanged(psvContactIDFormFieldViewV10, null);
                        }
                    }

                    if (string.IsNullOrWhiteSpace(psvServiceCodeFormFieldViewV10.ValueString))
                    {
                        // Set without firing the change handler, so nothing else reacts to the
                        // service code.
                        psvServiceCodeFormFieldViewV10.Value = psvDynamicTableRecordV10["ServiceCode"].Value;
                    }
                }
            }
            catch (Exception ex)
            {
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
                throw new MobileProException("Error occurred when updating related Project Task fields.", ex, StatusMessageType.Generic);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Called with a mail-to address ID whose Address row is not in the local store; in this
        /// class the call has no effect.
        /// </summary>
        virtual protected void SyncAddressRecordFromRalrivelServer(string pstrAddressID)
        {
            // This method is intentionally empty, required as a hook point for IncidentPageV25
        }
    }
}
