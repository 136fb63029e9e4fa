/*
 * Shows a lookup table as the body of a system form field. Initialize picks the table view class
 * registered for the field's lookup table, or the standard table view, links it to the page and to
 * this field, loads the table for single-row selection, makes it the content, and then runs the
 * base field setup.
 */
namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.TableFormFieldView
{
    using Ralrivel.MobilePro.Core;
    using Ralrivel.MobilePro.Data.System.FormField;
    using Ralrivel.MobilePro.Data.System.TableDef;
    using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
    using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
    using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormSectionView;
    using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TableFormFieldViewV10 : FormFieldViewV10
    {

        #region - XAML Controls -

        public FormSectionViewV10 mxamFormSectionViewV10;

        #endregion


        #region - Constructors -

        public TableFormFieldViewV10():base()
        {
            InitializeComponent();
        }

        #endregion


        #region - Methods -

        public override void Initialize(SystemFormPage pxamSystemFormPage, FormFieldModelV10 psqlFormFieldModelV10)
        {
            string lstrCodeBehindAssembly = MobileProVersionFactory.CreateVersionedObject<TableDefStoreV10>().GetCodeBehindAssembly(psqlFormFieldModelV10.mstrLookUpTable);
            // A blank assembly name selects the plain MProTableView; otherwise the factory's
            // object is cast, which throws if it is not an MProTableView.
            this.mxamMProTableView = (!string.IsNullOrWhiteSpace(lstrCodeBehindAssembly)) ? (MProTableView)MobileProVersionFactory.CreateVersionedObject(lstrCodeBehindAssembly) : new MProTableView();
            this.mxamMProTableView.mxamParentCenterPageV10 = pxamSystemFormPage;
            this.mxamMProTableView.mxamParentFormTableFieldViewV10 = this;
            // Wait blocks until loading finishes, so the table is filled before it becomes content
            // and before base setup runs.
            this.mxamMProTableView.LoadTable(this, psqlFormFieldModelV10.mstrLookUpTable, false, TABLEMODE.TABLEFORMFIELD, ROWSELECTIONMODE.SINGLE).Wait();
            this.Content = this.mxamMProTableView;

            base.Initialize(pxamSystemFormPage, psqlFormFieldModelV10);
        }

        #endregion
    }
}
