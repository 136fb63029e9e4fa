/*
 * Builds the UI for one form section. It shows or hides the section title, selects the fields that
 * belong to the section, and orders them by row and then column. For each field it creates a
 * versioned field view that matches the field's control type. Each view is registered in a
 * caller-owned dictionary keyed by field name, added to the section's container, and then
 * initialized with the page and its model. A derived class changes only which view is used for
 * advanced notes, by overriding one virtual factory method.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.System.Field;
using Ralrivel.MobilePro.Data.System.FormField;
using Ralrivel.MobilePro.Data.System.FormSection;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormSectionView
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class FormSectionViewV10 : ContentView
    {
        public FormSectionViewV10()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills this section from the full field list and returns true only if at least one field
        /// matched the section's ID. An empty match leaves the container empty and returns false.
        /// The dictionary can be shared across sections, so entries written here can replace
        /// entries written earlier.
        /// </summary>
        public bool LoadFormSectionView(SystemFormPage pxamSystemFormPage, FormSectionModelV10 psqlFormSectionModelV10s, List<FormFieldModelV10> plstFormFieldModelV10s, Dictionary<string, FormFieldViewV10> pdicFormFieldViews)
        {
            // The sort key is row times 1000 plus column. For example, row 2, column 3 gives 2003,
            // which sorts before row 3, column 0 at 3000. Rows keep their order only while column
            // values stay below 1000.
            List<FormFieldModelV10> lstCurrentFormFieldModelV10s = plstFormFieldModelV10s.FindAll(lsqlFormFieldModelV10 => lsqlFormFieldModelV10.mguidRelativeFormSectionID == psqlFormSectionModelV10s.mguidID).OrderBy(lsqlFormFieldModelV10 => lsqlFormFieldModelV10.mintRelativeRow * 1000 + (int)lsqlFormFieldModelV10.mintRelativeColumn).ToList();

            FormFieldViewV10 lxamFormFieldView;

            // Becomes true once any field view is added, so it acts as an "any field" flag.
            bool lblnIsVisible = false;

            // When the title is hidden, the whole title layout is collapsed rather than the label
            // being left blank.
            if (psqlFormSectionModelV10s.mblnShowTitle)
            {
                xxamFormSectionTitleLabel.Text = psqlFormSectionModelV10s.mstrTitle;
            }
            else
            {
                xxamFormSectionTitleStackLayout.IsVisible = false;
            }

            foreach (FormFieldModelV10 lsqlFormFieldModelV10 in lstCurrentFormFieldModelV10s)
            {
                switch (lsqlFormFieldModelV10.menmControlType)
                {
                    case FieldControlType.Table:
                        {
                            lxamFormFieldView = MobileProVersionFactory.CreateVersionedObject<FormFields.TableFormFieldView.TableFormFieldViewV10>();

                            // A table field sets the container padding to zero, and nothing
                            // restores it, so later fields in this section also get no padding.
                            // The table view also receives a reference back to this section.
                            xxamFormSectionFieldsContainerStackLayout.Padding = 0;
                            ((FormFields.TableFormFieldView.TableFormFieldViewV10)lxamFormFieldView).mxamFormSectionViewV10 = this;
                            break;
                        }
                    case FieldControlType.Date:
                        {
                            lxamFormFieldView = MobileProVersionFactory.CreateVersionedObject<FormFields.DateFormFieldView.DateFormFieldViewV10>();
                            break;
                        }
                    case FieldControlType.DateTime:
                        {
                            lxamFormFieldView = MobileProVersionFactory.CreateVersionedObject<FormFields.DateTimeFormFieldView.DateTimeFormFieldViewV10>();
                            break;
                        }
                    case FieldControlType.Text:
                        {
                            // The Text control type maps to the notes view. The single-line text
                            // view is used for Field and for any unlisted type (see default).
                            lxamFormFieldView = MobileProVersionFactory.CreateVersionedObject<FormFields.NotesFormFieldView.NotesFormFieldViewV10>();
                            break;
                        }
                    case FieldControlType.CheckBox:
                        {
                            lxamFormFieldView = MobileProVersionFactory.CreateVersionedObject<FormFields.CheckBoxFormFieldView.CheckBoxFormFieldViewV10>();
                            break;
                        }
                    case FieldControlType.Label:
                        {
                            lxamFormFieldView = MobileProVersionFactory.CreateVersionedObject<FormFields.LabelFormFieldView.LabelFormFieldViewV10>();
                            break;
                        }
                    case FieldControlType.Button:
                        {
                            lxamFormFieldView = MobileProVersionFactory.CreateVersionedObject<FormFields.ButtonFormFieldView.ButtonFormFieldViewV10>();
                            break;
                        }
                    case FieldControlType.FileUpload:
                        {
                            lxamFormFieldView = MobileProVersionFactory.CreateVersionedObject<FormFields.FileUploadFormFieldView.FileUploadFormFieldViewV10>();
                            break;
                        }
                    case FieldControlType.Select:
                        {
                            lxamFormFieldView = MobileProVersionFactory.CreateVersionedObject<FormFields.SelectFormFieldView.SelectFormFieldViewV10>();
                            break;
                        }
                    case FieldControlType.Signature:
                        {
                            lxamFormFieldView = MobileProVersionFactory.CreateVersionedObject<FormFields.SignatureFormFieldView.SignatureFormFieldViewV10>();
                            break;
                        }
                    case FieldControlType.Barcode:
                        {
                            lxamFormFieldView = MobileProVersionFactory.CreateVersionedObject<FormFields.BarcodeFormFieldView.BarcodeFormFieldViewV10>();
                            break;

                        }
                    case FieldControlType.Field:
                        {
                            lxamFormFieldView = MobileProVersionFactory.CreateVersionedObject<FormFields.TextFormFieldView.TextFormFieldViewV10>();
                            break;
                        }
                    case FieldControlType.Email:
                        {
                            lxamFormFieldView = MobileProVersionFactory.CreateVersionedObject<FormFields.EmailFormFieldView.EmailFormFieldViewV10>();
                            break;
                        }
                    case FieldControlType.Map:
                        {
                            lxamFormFieldView = MobileProVersionFactory.CreateVersionedObject<FormFields.MapFormFieldView.MapFormFieldViewV10>();

                            break;
                        }
                    case FieldControlType.AdvancedNotes:
                        {
                            // Uses a virtual method so that derived section views can supply a
                            // different advanced notes view without changing this switch.
                            lxamFormFieldView = CreateAdvancedNoteFormFieldView();
                            break;
                        }
                    default:
                        {
                            // Unknown control types fall back to the text view, so every field
                            // still gets a view and the dictionary and layout steps below always
                            // run.
                            lxamFormFieldView = MobileProVersionFactory.CreateVersionedObject<FormFields.TextFormFieldView.TextFormFieldViewV10>();

                            break;
                        }
                }

                // Removing before adding means a duplicate field name replaces the older view
                // instead of making Dictionary.Add throw. Remove on a missing key just returns
                // false.
                pdicFormFieldViews.Remove(lsqlFormFieldModelV10.mstrFieldName);
                pdicFormFieldViews.Add(lsqlFormFieldModelV10.mstrFieldName, lxamFormFieldView);

                // The view is placed in the layout before Initialize runs, so initialization
                // operates on a view that is already attached to this section.
                xxamFormSectionFieldsContainerStackLayout.Children.Add(lxamFormFieldView);

                lxamFormFieldView.Initialize(pxamSystemFormPage, lsqlFormFieldModelV10);

                lblnIsVisible = true;

            }

            return lblnIsVisible;

        }

        /// <summary>
        /// By default, advanced notes get the same notes view as the Text control type.
        /// </summary>
        protected virtual FormFieldViewV10 CreateAdvancedNoteFormFieldView()
        {
            return MobileProVersionFactory.CreateVersionedObject<FormFields.NotesFormFieldView.NotesFormFieldViewV10>();
        }
    }

    /// <summary>
    /// Inherits all section loading unchanged and overrides only the advanced notes factory, so
    /// AdvancedNotes fields get their dedicated view while every other type maps as in the base
    /// class.
    /// </summary>
    internal class FormSectionViewV21 : FormSectionViewV10
    {
        protected override FormFieldViewV10 CreateAdvancedNoteFormFieldView()
        {
            return MobileProVersionFactory.CreateVersionedObject<FormFields.AdvancedNotesFormFieldView.AdvancedNotesFormFieldViewV10>();

        }
    }
}
