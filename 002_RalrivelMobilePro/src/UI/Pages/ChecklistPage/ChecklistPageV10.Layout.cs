/*
 * Builds the checklist page's view tree in code and keeps references to the parts that change
 * later. A main grid stacks the header and search bar, the scrolling form pages with floating save
 * and close buttons, a four-column navigation row and a tab row. An overlay grid with a title and
 * a content stack sits over the main grid. Both fill a wrapper absolute layout that becomes the
 * page content.
 */
using System.Linq;


using Ralrivel.MobilePro.Services;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Pages.ChecklistPage;
using Ralrivel.MobilePro.UI.Toolkit;
using Ralrivel.MobilePro.UI.Toolkit.CustomFrame;
using Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton;
using Ralrivel.MobilePro.UI.Toolkit.CustomScrollView;

using Xamarin.Forms;

using ImageSource = Xamarin.Forms.ImageSource;

namespace Ralrivel.MobilePro.UI.Pages.ChecklistPage
{
    public partial class ChecklistPageV10 : CenterPageV10
    {
        private AbsoluteLayout xxamWrapperSystemFormAbsoluteLayout;
        private Grid xxamChecklistMainGrid;
        private StackLayout xxamHeaderFieldsStackLayout;
        private Grid xxamHeaderSummaryFieldsGrid;
        private StackLayout xxamHeaderSyncErrorMessageStackLayout;
        private Label xxamHeaderSyncErrorMessageLabel;
        private StackLayout xxamChecklistFilterStackLayout;
        private Entry xxamChecklistSearchEntry;
        private CustomMobileProImageButton xxamChecklistSearchButton;
        private CustomMobileProImageButton xxamChecklistSearchClearButton;
        private AbsoluteLayout xxamSystemFormAbsoluteLayout;
        private StackLayout xxamChecklistPagesStackLayout;
        /// <summary>
        /// The save and close frames share one 60x60 spot near the bottom right; save starts hidden
        /// and close starts visible.
        /// </summary>
        private CustomFrameV10 xxamFloatingSaveButtonFrame;
        private Button xxamFloatingSaveButton;
        private CustomFrameV10 xxamFloatingCloseButtonFrame;
        private Button xxamFloatingCloseButton;
        private Label xxamPreviousRequiredCountLabel;
        private Label xxamPreviousCountLabel;
        private Label xxamSubsequentCountLabel;
        private Label xxamSubsequentRequiredCountLabel;
        private ScrollView xxamChecklistPageButtonScrollView;
        private StackLayout xxamChecklistPageButtonsStackLayout;
        private Grid xxamChecklistOverlayGrid;
        private Label xxamOverlayTitleLabel;
        private StackLayout xxamChecklistOverlayStackLayout;

        /// <summary>
        /// Main grid rows are auto header, star pages, 1px separator, 56 navigation, 1px separator
        /// and 56 tabs. On iOS, swipe recognizers are added alongside the scroll view's own swipe
        /// events.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Title = "Checklist";
            if (Device.RuntimePlatform == Device.iOS)
            {
                Icon = "ic_list_alt_black_48pt.png";
            }

            // Header: summary fields, separator and sync error message
            xxamHeaderSummaryFieldsGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            xxamHeaderSummaryFieldsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            xxamHeaderSummaryFieldsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            xxamHeaderSummaryFieldsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            xxamHeaderSummaryFieldsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            xxamHeaderFieldsStackLayout = new StackLayout
            {
                Spacing = 8,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(8)
            };
            xxamHeaderFieldsStackLayout.Children.Add(xxamHeaderSummaryFieldsGrid);

            var headerSeparator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = (Color)Application.Current.Resources["SeperatorColor"]
            };

            var syncErrorGrid = new Grid { Style = (Style)Application.Current.Resources["HeaderSyncErrorGridStyle"] };
            syncErrorGrid.Children.Add(new Label
            {
                Style = (Style)Application.Current.Resources["HeaderSyncErrorLabelStyle"],
                Text = "Sync Error"
            });
            xxamHeaderSyncErrorMessageLabel = new Label
            {
                Style = (Style)Application.Current.Resources["HeaderSyncErrorValueLabelStyle"],
                Text = "Value"
            };
            syncErrorGrid.Children.Add(xxamHeaderSyncErrorMessageLabel);

            xxamHeaderSyncErrorMessageStackLayout = new StackLayout { Spacing = 0, IsVisible = false };
            xxamHeaderSyncErrorMessageStackLayout.Children.Add(syncErrorGrid);

            var headerStackLayout = new StackLayout { Spacing = 0 };
            headerStackLayout.Children.Add(xxamHeaderFieldsStackLayout);
            headerStackLayout.Children.Add(headerSeparator);
            headerStackLayout.Children.Add(xxamHeaderSyncErrorMessageStackLayout);

            // Search filter
            xxamChecklistSearchEntry = new Entry
            {
                Placeholder = "Search...",
                PlaceholderColor = new Color(0.4, 0.4, 0.4),
                FontSize = 13,
                TextColor = (Color)Application.Current.Resources["AccentColor"],
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            xxamChecklistSearchEntry.TextChanged += OnXxamChecklistSearchEntry_TextChanged;
            xxamChecklistSearchEntry.Completed += OnXxamChecklistSearchEntry_Completed;

            xxamChecklistSearchButton = new CustomMobileProImageButton
            {
                Style = (Style)Application.Current.Resources["FormFieldImageButtonStyle"],
                Source = "ic_search_48pt.png"
            };
            xxamChecklistSearchButton.Clicked += OnXxamChecklistSearchButton_Clicked;

            xxamChecklistSearchClearButton = new CustomMobileProImageButton
            {
                IsVisible = false,
                Style = (Style)Application.Current.Resources["FormFieldImageButtonStyle"],
                Source = "ic_close_48pt.png"
            };
            xxamChecklistSearchClearButton.Clicked += OnXxamChecklistSearchClearButton_Clicked;

            var searchStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 12 };
            searchStackLayout.Children.Add(xxamChecklistSearchEntry);
            searchStackLayout.Children.Add(xxamChecklistSearchButton);
            searchStackLayout.Children.Add(xxamChecklistSearchClearButton);

            var searchFrame = new CustomFrameV10
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = Device.RuntimePlatform == Device.Android ? new Thickness(4, 0) : new Thickness(0),
                Content = searchStackLayout
            };
            Grid.SetColumn(searchFrame, 0);

            xxamChecklistFilterStackLayout = new StackLayout
            {
                Padding = new Thickness(6),
                BackgroundColor = (Color)Application.Current.Resources["BGColorDark"]
            };
            Grid.SetRow(xxamChecklistFilterStackLayout, 1);
            xxamChecklistFilterStackLayout.Children.Add(searchFrame);

            var topStackLayout = new StackLayout { BackgroundColor = (Color)Application.Current.Resources["BGColorLight"] };
            Grid.SetRow(topStackLayout, 0);
            topStackLayout.Children.Add(headerStackLayout);
            topStackLayout.Children.Add(xxamChecklistFilterStackLayout);

            // Form pages with floating buttons
            xxamChecklistPagesStackLayout = new StackLayout();

            var pagesScrollView = new CustomScrollViewV10 { Orientation = ScrollOrientation.Both };
            AbsoluteLayout.SetLayoutBounds(pagesScrollView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(pagesScrollView, AbsoluteLayoutFlags.All);
            pagesScrollView.SwipeLeft += OnXxamChecklistPage_SwipedLeft;
            pagesScrollView.SwipeRight += OnXxamChecklistPage_SwipedRight;
            if (Device.RuntimePlatform == Device.iOS)
            {
                var swipeLeftRecognizer = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
                swipeLeftRecognizer.Swiped += OnXxamChecklistPage_SwipedLeft;
                pagesScrollView.GestureRecognizers.Add(swipeLeftRecognizer);

                var swipeRightRecognizer = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
                swipeRightRecognizer.Swiped += OnXxamChecklistPage_SwipedRight;
                pagesScrollView.GestureRecognizers.Add(swipeRightRecognizer);
            }
            pagesScrollView.Content = xxamChecklistPagesStackLayout;

            xxamFloatingSaveButton = new Button
            {
                Image = "ic_save_white_36pt.png",
                BackgroundColor = Color.Transparent
            };
            xxamFloatingSaveButton.Clicked += OnXxamFloatingSaveButton_Clicked;

            xxamFloatingSaveButtonFrame = new CustomFrameV10
            {
                IsVisible = false,
                BackgroundColor = (Color)Application.Current.Resources["AccentColor"],
                CornerRadius = 30,
                Padding = new Thickness(0),
                Content = xxamFloatingSaveButton
            };
            AbsoluteLayout.SetLayoutBounds(xxamFloatingSaveButtonFrame, new Rectangle(0.82, 0.95, 60, 60));
            AbsoluteLayout.SetLayoutFlags(xxamFloatingSaveButtonFrame, AbsoluteLayoutFlags.PositionProportional);

            xxamFloatingCloseButton = new Button
            {
                Image = "ic_close_white_36pt.png",
                BackgroundColor = Color.Transparent
            };
            xxamFloatingCloseButton.Clicked += OnXxamFloatingCloseButton_Clicked;

            xxamFloatingCloseButtonFrame = new CustomFrameV10
            {
                IsVisible = true,
                BackgroundColor = (Color)Application.Current.Resources["AccentColor"],
                CornerRadius = 30,
                Padding = new Thickness(0),
                Content = xxamFloatingCloseButton
            };
            AbsoluteLayout.SetLayoutBounds(xxamFloatingCloseButtonFrame, new Rectangle(0.82, 0.95, 60, 60));
            AbsoluteLayout.SetLayoutFlags(xxamFloatingCloseButtonFrame, AbsoluteLayoutFlags.PositionProportional);

            xxamSystemFormAbsoluteLayout = new AbsoluteLayout();
            Grid.SetRow(xxamSystemFormAbsoluteLayout, 1);
            xxamSystemFormAbsoluteLayout.Children.Add(pagesScrollView);
            xxamSystemFormAbsoluteLayout.Children.Add(xxamFloatingSaveButtonFrame);
            xxamSystemFormAbsoluteLayout.Children.Add(xxamFloatingCloseButtonFrame);

            var navigationTopSeparator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = (Color)Application.Current.Resources["SeperatorColor"]
            };
            Grid.SetRow(navigationTopSeparator, 2);

            // Navigation between uncompleted fields
            var navigationGrid = new Grid
            {
                ColumnSpacing = 0,
                BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"]
            };
            Grid.SetRow(navigationGrid, 3);
            for (int i = 0; i < 4; i++)
            {
                navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            var previousRequiredLayout = new AbsoluteLayout();
            Grid.SetColumn(previousRequiredLayout, 0);
            var previousRequiredTap = new TapGestureRecognizer();
            previousRequiredTap.Tapped += OnXxamPreviousRequiredUncompletedImageButton_Clicked;
            previousRequiredLayout.GestureRecognizers.Add(previousRequiredTap);
            var previousRequiredImageButton = new CustomMobileProImageButton
            {
                Source = "ic_chevron_right_red_48pt.png",
                Rotation = -180,
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true
            };
            AbsoluteLayout.SetLayoutFlags(previousRequiredImageButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(previousRequiredImageButton, new Rectangle(0, 0.5, 44, 44));
            previousRequiredLayout.Children.Add(previousRequiredImageButton);
            xxamPreviousRequiredCountLabel = new Label
            {
                Text = "0",
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 32,
                Margin = new Thickness(10, 0, 0, 0)
            };
            AbsoluteLayout.SetLayoutFlags(xxamPreviousRequiredCountLabel, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(xxamPreviousRequiredCountLabel, new Rectangle(0, 0.5, 80, 44));
            previousRequiredLayout.Children.Add(xxamPreviousRequiredCountLabel);
            navigationGrid.Children.Add(previousRequiredLayout);

            var previousLayout = new AbsoluteLayout();
            Grid.SetColumn(previousLayout, 1);
            var previousTap = new TapGestureRecognizer();
            previousTap.Tapped += OnXxamPreviousUncompletedImageButton_Clicked;
            previousLayout.GestureRecognizers.Add(previousTap);
            var previousImageButton = new CustomMobileProImageButton
            {
                Source = "ic_chevron_left_white_48pt.png",
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true
            };
            AbsoluteLayout.SetLayoutFlags(previousImageButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(previousImageButton, new Rectangle(0, 0.5, 44, 44));
            previousLayout.Children.Add(previousImageButton);
            xxamPreviousCountLabel = new Label
            {
                Text = "0",
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 32,
                Margin = new Thickness(10, 0, 0, 0)
            };
            AbsoluteLayout.SetLayoutFlags(xxamPreviousCountLabel, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(xxamPreviousCountLabel, new Rectangle(0, 0.5, 80, 44));
            previousLayout.Children.Add(xxamPreviousCountLabel);
            navigationGrid.Children.Add(previousLayout);

            var subsequentLayout = new AbsoluteLayout();
            Grid.SetColumn(subsequentLayout, 2);
            var subsequentTap = new TapGestureRecognizer();
            subsequentTap.Tapped += OnXxamSubsequentUncompletedImageButton_Clicked;
            subsequentLayout.GestureRecognizers.Add(subsequentTap);
            var subsequentImageButton = new CustomMobileProImageButton
            {
                Source = "ic_chevron_right_white_48pt.png",
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true
            };
            AbsoluteLayout.SetLayoutFlags(subsequentImageButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(subsequentImageButton, new Rectangle(1, 0.5, 44, 44));
            subsequentLayout.Children.Add(subsequentImageButton);
            xxamSubsequentCountLabel = new Label
            {
                Text = "0",
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                WidthRequest = 32,
                Margin = new Thickness(0, 0, 16, 0)
            };
            AbsoluteLayout.SetLayoutFlags(xxamSubsequentCountLabel, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(xxamSubsequentCountLabel, new Rectangle(1, 0.5, 80, 44));
            subsequentLayout.Children.Add(xxamSubsequentCountLabel);
            navigationGrid.Children.Add(subsequentLayout);

            var subsequentRequiredLayout = new AbsoluteLayout();
            Grid.SetColumn(subsequentRequiredLayout, 3);
            var subsequentRequiredTap = new TapGestureRecognizer();
            subsequentRequiredTap.Tapped += OnXxamSubsequentRequiredUncompletedImageButton_Clicked;
            subsequentRequiredLayout.GestureRecognizers.Add(subsequentRequiredTap);
            var subsequentRequiredImageButton = new CustomMobileProImageButton
            {
                Source = "ic_chevron_right_red_48pt.png",
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true
            };
            AbsoluteLayout.SetLayoutFlags(subsequentRequiredImageButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(subsequentRequiredImageButton, new Rectangle(1, 0.5, 44, 44));
            subsequentRequiredLayout.Children.Add(subsequentRequiredImageButton);
            xxamSubsequentRequiredCountLabel = new Label
            {
                Text = "0",
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                WidthRequest = 32,
                Margin = new Thickness(0, 0, 16, 0)
            };
            AbsoluteLayout.SetLayoutFlags(xxamSubsequentRequiredCountLabel, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(xxamSubsequentRequiredCountLabel, new Rectangle(1, 0.5, 80, 44));
            subsequentRequiredLayout.Children.Add(xxamSubsequentRequiredCountLabel);
            navigationGrid.Children.Add(subsequentRequiredLayout);

            var navigationBottomSeparator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = (Color)Application.Current.Resources["SeperatorColor"]
            };
            Grid.SetRow(navigationBottomSeparator, 4);

            // Page tab buttons
            xxamChecklistPageButtonsStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 8 };
            xxamChecklistPageButtonsStackLayout.Children.Add(new Button
            {
                Style = (Style)Application.Current.Resources["FormTabButtonStyle"],
                BackgroundColor = (Color)Application.Current.Resources["AccentColor"],
                Text = "Page 1"
            });
            xxamChecklistPageButtonsStackLayout.Children.Add(new Button
            {
                Style = (Style)Application.Current.Resources["FormTabButtonStyle"],
                Text = "Page 2"
            });

            xxamChecklistPageButtonScrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                Padding = new Thickness(8),
                Content = xxamChecklistPageButtonsStackLayout
            };
            Grid.SetRow(xxamChecklistPageButtonScrollView, 5);

            xxamChecklistMainGrid = new Grid { RowSpacing = 0 };
            AbsoluteLayout.SetLayoutBounds(xxamChecklistMainGrid, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(xxamChecklistMainGrid, AbsoluteLayoutFlags.All);
            xxamChecklistMainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            xxamChecklistMainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            xxamChecklistMainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            xxamChecklistMainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(56) });
            xxamChecklistMainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            xxamChecklistMainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(56) });
            xxamChecklistMainGrid.Children.Add(topStackLayout);
            xxamChecklistMainGrid.Children.Add(xxamSystemFormAbsoluteLayout);
            xxamChecklistMainGrid.Children.Add(navigationTopSeparator);
            xxamChecklistMainGrid.Children.Add(navigationGrid);
            xxamChecklistMainGrid.Children.Add(navigationBottomSeparator);
            xxamChecklistMainGrid.Children.Add(xxamChecklistPageButtonScrollView);

            // Overlay
            xxamChecklistOverlayGrid = new Grid
            {
                RowSpacing = 0,
                BackgroundColor = (Color)Application.Current.Resources["BGColorDark"]
            };
            AbsoluteLayout.SetLayoutBounds(xxamChecklistOverlayGrid, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(xxamChecklistOverlayGrid, AbsoluteLayoutFlags.SizeProportional);
            xxamChecklistOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            xxamChecklistOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(48) });
            xxamChecklistOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            xxamChecklistOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var overlayTopSeparator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = (Color)Application.Current.Resources["SeperatorColor"]
            };
            Grid.SetRow(overlayTopSeparator, 0);
            xxamChecklistOverlayGrid.Children.Add(overlayTopSeparator);

            var overlayTitleStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 16,
                Padding = new Thickness(16, 0),
                BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"]
            };
            Grid.SetRow(overlayTitleStackLayout, 1);
            xxamOverlayTitleLabel = new Label
            {
                Text = "Notes",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            overlayTitleStackLayout.Children.Add(xxamOverlayTitleLabel);
            xxamChecklistOverlayGrid.Children.Add(overlayTitleStackLayout);

            var overlayBottomSeparator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = (Color)Application.Current.Resources["SeperatorColor"]
            };
            Grid.SetRow(overlayBottomSeparator, 2);
            xxamChecklistOverlayGrid.Children.Add(overlayBottomSeparator);

            var overlayContentStackLayout = new StackLayout();
            Grid.SetRow(overlayContentStackLayout, 3);
            xxamChecklistOverlayStackLayout = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            overlayContentStackLayout.Children.Add(xxamChecklistOverlayStackLayout);
            xxamChecklistOverlayGrid.Children.Add(overlayContentStackLayout);

            xxamWrapperSystemFormAbsoluteLayout = new AbsoluteLayout();
            xxamWrapperSystemFormAbsoluteLayout.Children.Add(xxamChecklistMainGrid);
            xxamWrapperSystemFormAbsoluteLayout.Children.Add(xxamChecklistOverlayGrid);

            Content = xxamWrapperSystemFormAbsoluteLayout;
        }
    }
}
