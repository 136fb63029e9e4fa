/*
 * Shows one table field's column heading as a tappable item that passes taps to the owning table
 * view's sort handler, and can hide its sort-direction image.
 */
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableSortFieldItemView
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TableSortFieldItemViewV10 : ContentView
	{
		/// <summary>
		/// Holds the field given to Initialize and stays null until that call.
		/// </summary>
		public Data.System.TableField.TableFieldModelV10 msqlTableFieldModelV10;

		public TableSortFieldItemViewV10 ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// Each call adds one more tap recognizer and handler subscription, so a view initialized
		/// twice raises the sort handler twice per tap.
		/// </summary>
		public void Initialize(Data.System.TableField.TableFieldModelV10 psqlTableFieldModelV10, MProTableView pxamTableView)
		{
			TapGestureRecognizer xamTableSortFieldItemTapGestureRecognizer = new TapGestureRecognizer();

			msqlTableFieldModelV10 = psqlTableFieldModelV10;
			xxamTableSortFieldItemLabel.Text = psqlTableFieldModelV10.mstrColumnHeading;
			xamTableSortFieldItemTapGestureRecognizer.Tapped += new EventHandler(pxamTableView.OnTableSortFieldItem_Tapped);
			GestureRecognizers.Add(xamTableSortFieldItemTapGestureRecognizer);
		}

		/// <summary>
		/// Only hides the direction image; the heading text and stored field stay unchanged.
		/// </summary>
		public void ResetSortOrderDirection()
		{
			xxamTableSortFieldItemDirectionImage.IsVisible = false;
		}
	}
}
