/*
 * Builds the audit log page's view tree in code. It sets up a title bar with a context-menu button
 * and a six-row grid. The grid holds three one-pixel separators, a filter bar (search entry,
 * severity picker, date-range button), a scrolling record list and a pagination bar. Controls that
 * are used later are kept in fields, and each button is wired to an On... handler of this partial
 * class.
 */
using System;
using System.Collections.Generic;

using Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage;
using Ralrivel.MobilePro.UI.Toolkit.CustomFrame;
using Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton;

using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.AuditLogPage
{
    public partial class AuditLogPageV10 : MobileProBasePageV10
    {
        private CustomMobileProImageButton xxamErrorLogContextMenuImageButton;
        private Grid xxamMainGrid;
        private StackLayout xxamFilterStackLayout;
        private Entry xxamSearchEntry;
        private CustomMobileProImageButton xxamSearchButton;
        private CustomMobileProImageButton xxamSearchClearButton;
        private Picker xxamErrorSeverityPicker;
        private CustomFrameV10 xxamDateRangeButtonFrame;
        private CustomMobileProImageButton xxamDateRangeButton;
        /// <summary>
        /// Not placed in the grid. It is attached to xxamDateRangeButton through
        /// RadPopup.PopupProperty and shows below that button.
        /// </summary>
        private RadPopup xxamDateRangePopup;
        private StackLayout TableDateRangerFieldsStackLayout;
        private RadDateTimePicker xxamFromRadDateTimePicker;
        private RadDateTimePicker xxamToRadDateTimePicker;
        private Button xxamDateRangeClearButton;
        private Button xxamDateRangeOKButton;
        private ScrollView xxamErrorListScrollView;
        private StackLayout xxamErrorListRecordsStackLayout;
        private CustomMobileProImageButton xxamFirstPageButton;
        private CustomMobileProImageButton xxamPrevPageButton;
        private Label xxamCurrentPageLabel;
        private Label xxamTotalRowsLabel;
        private CustomMobileProImageButton xxamNextPageButton;
        private CustomMobileProImageButton xxamLastPageButton;

        /// <summary>
        /// The two picker styles are added to the page Resources before the pickers read them with
        /// Resources[...]. Reordering those steps would make the lookup throw.
        /// </summary>
        private void InitializeComponent()
        {
            this.Title = "Audit Log";
            this.BackgroundColor = (Color)Application.Current.Resources["BGColorDark"];
            StackLayout titleContainer = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0.0, 0.0, 16, 0.0),
                Spacing = 24
            };

            Label titleLabel = new Label()
            {
                Text = this.Title,
                Style = (Style)Application.Current.Resources["TitleViewTitleLabelStyle"]
            };

            titleContainer.Children.Add(titleLabel);

            xxamErrorLogContextMenuImageButton = new CustomMobileProImageButton()
            {
                Style = (Style)Application.Current.Resources["TitleViewImageButtonStyle"],
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("ic_more_vert_white_36pt.png"),
            };

            xxamErrorLogContextMenuImageButton.Clicked += OnXxamErrorLogContextMenuImageButton_Clicked;

            titleContainer.Children.Add(xxamErrorLogContextMenuImageButton);

            NavigationPage.SetTitleView(this, titleContainer);

            Resources.Add("RadDateTimePickerPlaceholderLabelStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Label.TextColorProperty,
                        Value = (Color)Application.Current.Resources["DefaultTextColor"]
                    }
                }
            });

            Resources.Add("RadDateTimePickerCancelButtonStyle", new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = WidthRequestProperty,
                        Value = 100d
                    }
                }
            });

            xxamMainGrid = new Grid()
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1")},
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("50")},
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1")},
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")},
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1")},
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("56")}
                }
            };

            BoxView seperator = new BoxView()
            {
                HeightRequest = 1.0,
                BackgroundColor = (Color)Application.Current.Resources["SeperatorColor"]
            };
            Grid.SetRow(seperator, 0);

            xxamMainGrid.Children.Add(seperator);

            //xxamFilterStackLayout
            xxamFilterStackLayout = new StackLayout()
            {
                Padding = new Thickness(6.0),
                BackgroundColor = (Color)Application.Current.Resources["BGColorDark"]
            };
            Grid.SetRow(xxamFilterStackLayout, 1);

            Grid filterGrid = new Grid()
            {
                ColumnSpacing = 6.0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")},
                    new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")},
                    new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")}
                }
            };

            //search entry frame
            CustomFrameV10 searchFrame = new CustomFrameV10()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new OnPlatform<Thickness>
                {
                    Platforms =
                    {
                        new On { Platform = new List<string> { "iOS" }, Value = new Thickness(0.0) },
                        new On { Platform = new List<string> { "Android" }, Value = new Thickness(4.0, 0.0) }
                    }
                }
            };
            Grid.SetColumn(searchFrame, 0);

            StackLayout searchContainer = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 12.0
            };

            //search entry
            xxamSearchEntry = new Entry()
            {
                Placeholder = "Search...",
                PlaceholderColor = new Color(0.4, 0.4, 0.4),
                FontSize = 13,
                TextColor = (Color)Application.Current.Resources["AccentColor"],
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            xxamSearchEntry.TextChanged += OnXxamSearchEntry_TextChanged;
            xxamSearchEntry.Completed += OnXxamSearchEntry_Clicked;

            searchContainer.Children.Add(xxamSearchEntry);

            //search button
            xxamSearchButton = new CustomMobileProImageButton()
            {
                Style = (Style)Application.Current.Resources["FormFieldImageButtonStyle"],
                Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("ic_search_48pt.png")
            };

            xxamSearchButton.Clicked += OnXxamSearchEntry_Clicked;

            searchContainer.Children.Add(xxamSearchButton);

            //search clear button
            xxamSearchClearButton = new CustomMobileProImageButton()
            {
                Style = (Style)Application.Current.Resources["FormFieldImageButtonStyle"],
                IsVisible = (bool)new VisualElement.VisibilityConverter().ConvertFromInvariantString("False"),
                Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("ic_close_48pt.png")
            };

            xxamSearchClearButton.Clicked += OnXxamSearchClearButton_Clicked;

            searchContainer.Children.Add(xxamSearchClearButton);

            searchFrame.Content = searchContainer;

            filterGrid.Children.Add(searchFrame);

            var errorSeverityFrame = new CustomFrameV10()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new OnPlatform<Thickness>
                {
                    Platforms =
                    {
                        new On { Platform = new List<string> { "iOS" }, Value = new Thickness(0.0) },
                        new On { Platform = new List<string> { "Android" }, Value = new Thickness(4.0, 0.0) }
                    }
                }
            };
            Grid.SetColumn(errorSeverityFrame, 1);

            StackLayout errorSeverityContainer = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0.0
            };

            xxamErrorSeverityPicker = new Picker()
            {
                TitleColor = new Color(0.4, 0.4, 0.4),
                FontSize = 13,
                TextColor = (Color)Application.Current.Resources["AccentColor"],
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            errorSeverityContainer.Children.Add(xxamErrorSeverityPicker);

            errorSeverityFrame.Content = errorSeverityContainer;

            filterGrid.Children.Add(errorSeverityFrame);

            //date range
            xxamDateRangeButtonFrame = new CustomFrameV10()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(4.0, 0.0),
                BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"]
            };
            Grid.SetColumn(xxamDateRangeButtonFrame, 2);

            //date range button
            xxamDateRangeButton = new CustomMobileProImageButton()
            {
                Style = (Style)Application.Current.Resources["FormFieldImageButtonStyle"],
                IsVisible = (bool)new VisualElement.VisibilityConverter().ConvertFromInvariantString("True"),
                Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("ic_date_range_white_48pt.png")
            };

            xxamDateRangeButton.Clicked += OnXxamDateRangeButton_Clicked;

            //date range popup
            xxamDateRangePopup = new RadPopup()
            {
                IsModal = false,
                AnimationType = PopupAnimationType.None,
                Placement = PlacementMode.Bottom,
                HorizontalOffset = 34.0,
                VerticalOffset = 36.0,
                OutsideBackgroundColor = new Color(0.0, 0.0, 0.0, 0.43529412150382996)
            };

            //popup content
            var popupFrame = new CustomFrameV10()
            {
                CornerRadius = 4.0f,
                BorderColor = (Color)Application.Current.Resources["PrimaryColor"],
                Padding = new Thickness(0.0)
            };

            TableDateRangerFieldsStackLayout = new StackLayout()
            {
                WidthRequest = 280,
                Spacing = 8.0
            };

            //dateRange label
            var popupTitleContainer = new StackLayout()
            {
                BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"],
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var dateRangeLabel = new Label()
            {
                Text = "Date Range",
                TextColor = Color.White,
                Padding = new Thickness(8.0),
                Style = (Style)Application.Current.Resources["TitleLabelStyle"]
            };

            popupTitleContainer.Children.Add(dateRangeLabel);

            TableDateRangerFieldsStackLayout.Children.Add(popupTitleContainer);

            //date fields
            var dateFieldsContainer = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(8.0, 0.0),
                Spacing = 0.0
            };

            //from date label
            var fromDateLabel = new Label()
            {
                FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold"),
                Text = "From Date"
            };

            dateFieldsContainer.Children.Add(fromDateLabel);

            //from date widget
            xxamFromRadDateTimePicker = new RadDateTimePicker()
            {
                HeightRequest = 40,
                PlaceholderLabelStyle = (Style)Resources["RadDateTimePickerPlaceholderLabelStyle"],
                BorderColor = new Color(0.4, 0.4, 0.4),
                BorderThickness = new Thickness(0, 0, 0, 1),
                SelectorSettings = new PickerPopupSelectorSettings
                {
                    CancelButtonStyle = (Style)Resources["RadDateTimePickerCancelButtonStyle"]
                }
            };

            dateFieldsContainer.Children.Add(xxamFromRadDateTimePicker);

            //to date label
            var toDateLabel = new Label()
            {
                FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold"),
                Text = "To Date",
                Margin = new Thickness(0.0, 28.0, 0.0, 0.0)
            };

            dateFieldsContainer.Children.Add(toDateLabel);

            //to date widget
            xxamToRadDateTimePicker = new RadDateTimePicker()
            {
                HeightRequest = 40,
                PlaceholderLabelStyle = (Style)Resources["RadDateTimePickerPlaceholderLabelStyle"],
                BorderColor = new Color(0.4, 0.4, 0.4),
                BorderThickness = new Thickness(0, 0, 0, 1),
                SelectorSettings = new PickerPopupSelectorSettings
                {
                    CancelButtonStyle = (Style)Resources["RadDateTimePickerCancelButtonStyle"]
                }
            };

            dateFieldsContainer.Children.Add(xxamToRadDateTimePicker);

            TableDateRangerFieldsStackLayout.Children.Add(dateFieldsContainer);

            // buttons
            var tableViewDateRangerButtonsContainer = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0.0, 8.0)
            };

            xxamDateRangeClearButton = new Button()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            xxamDateRangeClearButton.Style = (Style)Application.Current.Resources["DialogButtonStyle"];
            xxamDateRangeClearButton.Clicked += OnXxamDateRangeClearButton_Clicked;
            xxamDateRangeClearButton.Text = "Clear";

            tableViewDateRangerButtonsContainer.Children.Add(xxamDateRangeClearButton);

            xxamDateRangeOKButton = new Button();
            xxamDateRangeOKButton.Style = (Style)Application.Current.Resources["DialogButtonStyle"];
            xxamDateRangeOKButton.Clicked += OnXxamDateRangeOKButton_Clicked;
            xxamDateRangeOKButton.Text = "OK";

            tableViewDateRangerButtonsContainer.Children.Add(xxamDateRangeOKButton);

            TableDateRangerFieldsStackLayout.Children.Add(tableViewDateRangerButtonsContainer);

            popupFrame.Content = TableDateRangerFieldsStackLayout;

            xxamDateRangePopup.Content = popupFrame;

            xxamDateRangeButton.SetValue(RadPopup.PopupProperty, xxamDateRangePopup);

            xxamDateRangeButtonFrame.Content = xxamDateRangeButton;

            filterGrid.Children.Add(xxamDateRangeButtonFrame);

            xxamFilterStackLayout.Children.Add(filterGrid);

            xxamMainGrid.Children.Add(xxamFilterStackLayout);

            BoxView seperator2 = new BoxView()
            {
                HeightRequest = 1.0,
                BackgroundColor = (Color)Application.Current.Resources["SeperatorColor"]
            };
            Grid.SetRow(seperator2, 2);

            xxamMainGrid.Children.Add(seperator2);

            xxamErrorListScrollView = new ScrollView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = ScrollOrientation.Vertical
            };
            Grid.SetRow(xxamErrorListScrollView, 3);

            xxamErrorListRecordsStackLayout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0.0
            };

            xxamErrorListScrollView.Content = xxamErrorListRecordsStackLayout;

            xxamMainGrid.Children.Add(xxamErrorListScrollView);

            BoxView seperator3 = new BoxView()
            {
                HeightRequest = 1.0,
                BackgroundColor = (Color)Application.Current.Resources["SeperatorColor"]
            };
            Grid.SetRow(seperator3, 4);

            xxamMainGrid.Children.Add(seperator3);

            var paginateFlexLayout = new FlexLayout()
            {
                Style = (Style)Application.Current.Resources["PaginationWrapperFlexLayoutStyle"]
            };
            Grid.SetRow(paginateFlexLayout, 5);

            //First
            xxamFirstPageButton = new CustomMobileProImageButton()
            {
                Style = (Style)Application.Current.Resources["PaginationImageButtonStyle"],
                Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("ic_first_page_white_48pt.png"),
                HeightRequest = 46,
                WidthRequest = 56
            };

            xxamFirstPageButton.Clicked += OnXxamFirstPageButton_Clicked;

            paginateFlexLayout.Children.Add(xxamFirstPageButton);

            //previous
            xxamPrevPageButton = new CustomMobileProImageButton()
            {
                Style = (Style)Application.Current.Resources["PaginationImageButtonStyle"],
                Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("ic_chevron_left_white_48pt.png")
            };

            xxamPrevPageButton.Clicked += OnXxamPrevPageButton_Clicked;

            paginateFlexLayout.Children.Add(xxamPrevPageButton);

            //page info
            StackLayout paginationPageInfoContainer = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["PaginationPageInfoStackLayoutStyle"]
            };

            xxamCurrentPageLabel = new Label()
            {
                Style = (Style)Application.Current.Resources["PaginationPageInfoLabelStyle"],
                Text = "Page 1 of 3"
            };

            paginationPageInfoContainer.Children.Add(xxamCurrentPageLabel);

            xxamTotalRowsLabel = new Label()
            {
                Style = (Style)Application.Current.Resources["PaginationPageInfoLabelStyle"],
                Text = "Total 26 Rows"
            };

            paginationPageInfoContainer.Children.Add(xxamTotalRowsLabel);

            paginateFlexLayout.Children.Add(paginationPageInfoContainer);

            //next
            xxamNextPageButton = new CustomMobileProImageButton()
            {
                Style = (Style)Application.Current.Resources["PaginationImageButtonStyle"],
                Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("ic_chevron_right_white_48pt.png")
            };

            xxamNextPageButton.Clicked += OnXxamNextPageButton_Clicked;

            paginateFlexLayout.Children.Add(xxamNextPageButton);

            //last
            xxamLastPageButton = new CustomMobileProImageButton()
            {
                Style = (Style)Application.Current.Resources["PaginationImageButtonStyle"],
                Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("ic_last_page_white_48pt.png")
            };

            xxamLastPageButton.Clicked += OnXxamLastPageButton_Clicked;

            paginateFlexLayout.Children.Add(xxamLastPageButton);

            xxamMainGrid.Children.Add(paginateFlexLayout);

            Content = xxamMainGrid;
        }
    }
}
