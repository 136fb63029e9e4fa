/*
 * Builds the page's view tree in code: a wrapper absolute layout holds a four-row main grid
 * (header, scrolling form body with floating buttons, a one-unit separator, and a 56-unit tab
 * bar), with an overlay grid on top. The fields keep references to views made here. The overlay
 * views are registered by name so they can be looked up from the page.
 */
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Toolkit.CustomFrame;
using Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton;
using Ralrivel.MobilePro.UI.Toolkit.CustomScrollView;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.UI.Pages.SystemFormPage
{
	public partial class SystemFormPage : CenterPageV10
	{

		#region Fields

		private AbsoluteLayout xxamWrapperSystemFormAbsoluteLayout;
		private Grid xxamSystemFormMainGrid;
		private StackLayout xxamHeaderWorkflowErrorFieldsStackLayout;
		private StackLayout xxamHeaderFieldsStackLayout;
		private Grid xxamHeaderSummaryFieldsGrid;
		private StackLayout xxamIsHistoryRecordStackLayout;
		private StackLayout xxamWorkflowToolbarContentStackLayout;
		private StackLayout xxamWorkflowActionStackLayout;
		private StackLayout xxamHeaderSyncErrorMessageStackLayout;
		private Label xxamHeaderSyncErrorMessageLabel;
		private AbsoluteLayout xxamSystemFormAbsoluteLayout;
		private CustomScrollViewV10 xxamSystemFormMainScrollView;
		private StackLayout xxamFormTabsStackLayout;
		/// <summary>
		/// The save and close frames share the same bottom-right bounds, inset 16 by translation,
		/// so only one should be visible at a time; save starts hidden.
		/// </summary>
		private CustomFrameV10 xxamFloatingSaveButtonFrame;
		private Button xxamFloatingSaveButton;
		private CustomFrameV10 xxamFloatingCloseButtonFrame;
		private Button xxamFloatingCloseButton;
		private ScrollView xxamFormTabButtonsScrollView;
		private StackLayout xxamFormTabButtonsStackLayout;
		/// <summary>
		/// Added to the wrapper after the main grid, so it draws over it; its bounds and size flags
		/// make it fill the page, and nothing here hides it.
		/// </summary>
		private Grid xxamSystemFormOverlayGrid;
		private Label xxamOverlayTitleLabel;
		private CustomMobileProImageButton xxamOverlayCloseImageButton;
		private StackLayout xxamSystemFormOverlayStackLayout;

		#endregion

		private void InitializeComponent()
		{
			Title = "System Form";
			if (Device.RuntimePlatform == Device.iOS)
			{
				IconImageSource = "ic_list_alt_black_48pt.png";
			}

			// Wrapper layout
			xxamWrapperSystemFormAbsoluteLayout = new AbsoluteLayout();
			xxamWrapperSystemFormAbsoluteLayout.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["BGColorDark"];

			// Main grid
			xxamSystemFormMainGrid = new Grid();
			xxamSystemFormMainGrid.RowSpacing = 0;
			AbsoluteLayout.SetLayoutBounds(xxamSystemFormMainGrid, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(xxamSystemFormMainGrid, AbsoluteLayoutFlags.All);
			xxamSystemFormMainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			xxamSystemFormMainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			xxamSystemFormMainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
			xxamSystemFormMainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(56) });

			// Header
			xxamHeaderWorkflowErrorFieldsStackLayout = new StackLayout();
			Grid.SetRow(xxamHeaderWorkflowErrorFieldsStackLayout, 0);
			xxamHeaderWorkflowErrorFieldsStackLayout.Margin = new Thickness(0, 0, 0, 8);
			xxamHeaderWorkflowErrorFieldsStackLayout.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["BGColorLight"];

			StackLayout headerContentStackLayout = new StackLayout();
			headerContentStackLayout.Spacing = 0;

			xxamHeaderFieldsStackLayout = new StackLayout();
			xxamHeaderFieldsStackLayout.Spacing = 8;
			xxamHeaderFieldsStackLayout.Orientation = StackOrientation.Horizontal;
			xxamHeaderFieldsStackLayout.Padding = new Thickness(8);

			xxamHeaderSummaryFieldsGrid = new Grid();
			xxamHeaderSummaryFieldsGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
			xxamHeaderSummaryFieldsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			xxamHeaderSummaryFieldsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			xxamHeaderSummaryFieldsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			xxamHeaderSummaryFieldsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			xxamHeaderFieldsStackLayout.Children.Add(xxamHeaderSummaryFieldsGrid);

			// History icon
			xxamIsHistoryRecordStackLayout = new StackLayout();
			xxamIsHistoryRecordStackLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
			xxamIsHistoryRecordStackLayout.IsVisible = false;

			Image historyIcon = new Image();
			historyIcon.HeightRequest = 32;
			historyIcon.Source = "outline_history_black_48pt.png";
			TapGestureRecognizer historyIconTap = new TapGestureRecognizer();
			historyIconTap.Tapped += OnHistoryIcon_Tapped;
			historyIconTap.NumberOfTapsRequired = 1;
			historyIcon.GestureRecognizers.Add(historyIconTap);
			xxamIsHistoryRecordStackLayout.Children.Add(historyIcon);
			xxamHeaderFieldsStackLayout.Children.Add(xxamIsHistoryRecordStackLayout);
			headerContentStackLayout.Children.Add(xxamHeaderFieldsStackLayout);

			BoxView headerSeperatorLine = new BoxView();
			headerSeperatorLine.HeightRequest = 1;
			headerSeperatorLine.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["SeperatorColor"];
			headerContentStackLayout.Children.Add(headerSeperatorLine);

			// Workflow toolbar
			xxamWorkflowToolbarContentStackLayout = new StackLayout();
			ScrollView workflowActionScrollView = new ScrollView();
			workflowActionScrollView.Orientation = ScrollOrientation.Horizontal;
			xxamWorkflowActionStackLayout = new StackLayout();
			xxamWorkflowActionStackLayout.Spacing = 0;
			xxamWorkflowActionStackLayout.Padding = new Thickness(0, 0, 8, 0);
			xxamWorkflowActionStackLayout.Orientation = StackOrientation.Horizontal;
			workflowActionScrollView.Content = xxamWorkflowActionStackLayout;
			xxamWorkflowToolbarContentStackLayout.Children.Add(workflowActionScrollView);
			headerContentStackLayout.Children.Add(xxamWorkflowToolbarContentStackLayout);

			// Sync error message
			xxamHeaderSyncErrorMessageStackLayout = new StackLayout();
			xxamHeaderSyncErrorMessageStackLayout.Spacing = 0;
			Grid syncErrorGrid = new Grid();
			syncErrorGrid.Style = (Style)Xamarin.Forms.Application.Current.Resources["HeaderSyncErrorGridStyle"];
			Label syncErrorTitleLabel = new Label();
			syncErrorTitleLabel.Style = (Style)Xamarin.Forms.Application.Current.Resources["HeaderSyncErrorLabelStyle"];
			syncErrorTitleLabel.Text = "Sync Error";
			syncErrorGrid.Children.Add(syncErrorTitleLabel);
			xxamHeaderSyncErrorMessageLabel = new Label();
			xxamHeaderSyncErrorMessageLabel.Style = (Style)Xamarin.Forms.Application.Current.Resources["HeaderSyncErrorValueLabelStyle"];
			xxamHeaderSyncErrorMessageLabel.Text = "Value";
			xxamHeaderSyncErrorMessageLabel.Padding = new Thickness(4);
			syncErrorGrid.Children.Add(xxamHeaderSyncErrorMessageLabel);
			xxamHeaderSyncErrorMessageStackLayout.Children.Add(syncErrorGrid);
			headerContentStackLayout.Children.Add(xxamHeaderSyncErrorMessageStackLayout);

			xxamHeaderWorkflowErrorFieldsStackLayout.Children.Add(headerContentStackLayout);
			xxamSystemFormMainGrid.Children.Add(xxamHeaderWorkflowErrorFieldsStackLayout);

			// Form body
			xxamSystemFormAbsoluteLayout = new AbsoluteLayout();
			Grid.SetRow(xxamSystemFormAbsoluteLayout, 1);

			xxamSystemFormMainScrollView = new CustomScrollViewV10();
			AbsoluteLayout.SetLayoutBounds(xxamSystemFormMainScrollView, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(xxamSystemFormMainScrollView, AbsoluteLayoutFlags.All);
			xxamSystemFormMainScrollView.Scrolled += OnXxamSystemFormMainScrollViewScrolled;
			xxamSystemFormMainScrollView.SwipeLeft += OnXxamSystemFormMainScrollView_SwipeLeft;
			xxamSystemFormMainScrollView.SwipeRight += OnXxamSystemFormMainScrollView_SwipeRight;
			if (Device.RuntimePlatform == Device.iOS)
			{
				SwipeGestureRecognizer swipeLeftGesture = new SwipeGestureRecognizer();
				swipeLeftGesture.Swiped += OnXxamSystemFormMainScrollView_SwipeLeft;
				swipeLeftGesture.Direction = SwipeDirection.Left;
				xxamSystemFormMainScrollView.GestureRecognizers.Add(swipeLeftGesture);

				SwipeGestureRecognizer swipeRightGesture = new SwipeGestureRecognizer();
				swipeRightGesture.Swiped += OnXxamSystemFormMainScrollView_SwipeRight;
				swipeRightGesture.Direction = SwipeDirection.Right;
				xxamSystemFormMainScrollView.GestureRecognizers.Add(swipeRightGesture);
			}
			xxamFormTabsStackLayout = new StackLayout();
			xxamFormTabsStackLayout.Orientation = StackOrientation.Vertical;
			xxamSystemFormMainScrollView.Content = xxamFormTabsStackLayout;
			xxamSystemFormAbsoluteLayout.Children.Add(xxamSystemFormMainScrollView);

			// Floating save button
			xxamFloatingSaveButtonFrame = new CustomFrameV10();
			xxamFloatingSaveButtonFrame.IsVisible = false;
			xxamFloatingSaveButtonFrame.TranslationX = -16;
			xxamFloatingSaveButtonFrame.TranslationY = -16;
			AbsoluteLayout.SetLayoutBounds(xxamFloatingSaveButtonFrame, new Rectangle(1, 1, 60, 60));
			AbsoluteLayout.SetLayoutFlags(xxamFloatingSaveButtonFrame, AbsoluteLayoutFlags.PositionProportional);
			xxamFloatingSaveButtonFrame.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["AccentColor"];
			xxamFloatingSaveButtonFrame.CornerRadius = 30;
			xxamFloatingSaveButtonFrame.Padding = new Thickness(0);
			xxamFloatingSaveButton = new Button();
			xxamFloatingSaveButton.Clicked += OnXxamFloatingSaveButton_Clicked;
			xxamFloatingSaveButton.ImageSource = "ic_save_white_36pt.png";
			xxamFloatingSaveButton.BackgroundColor = Color.Transparent;
			xxamFloatingSaveButtonFrame.Content = xxamFloatingSaveButton;
			xxamSystemFormAbsoluteLayout.Children.Add(xxamFloatingSaveButtonFrame);

			// Floating close button
			xxamFloatingCloseButtonFrame = new CustomFrameV10();
			xxamFloatingCloseButtonFrame.IsVisible = true;
			xxamFloatingCloseButtonFrame.TranslationX = -16;
			xxamFloatingCloseButtonFrame.TranslationY = -16;
			AbsoluteLayout.SetLayoutBounds(xxamFloatingCloseButtonFrame, new Rectangle(1, 1, 60, 60));
			AbsoluteLayout.SetLayoutFlags(xxamFloatingCloseButtonFrame, AbsoluteLayoutFlags.PositionProportional);
			xxamFloatingCloseButtonFrame.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["AccentColor"];
			xxamFloatingCloseButtonFrame.CornerRadius = 30;
			xxamFloatingCloseButtonFrame.Padding = new Thickness(0);
			xxamFloatingCloseButton = new Button();
			xxamFloatingCloseButton.Clicked += OnXxamFloatingCloseButton_Clicked;
			xxamFloatingCloseButton.ImageSource = "ic_close_white_36pt.png";
			xxamFloatingCloseButton.BackgroundColor = Color.Transparent;
			xxamFloatingCloseButtonFrame.Content = xxamFloatingCloseButton;
			xxamSystemFormAbsoluteLayout.Children.Add(xxamFloatingCloseButtonFrame);

			xxamSystemFormMainGrid.Children.Add(xxamSystemFormAbsoluteLayout);

			// Tab separator
			BoxView tabSeperatorLine = new BoxView();
			Grid.SetRow(tabSeperatorLine, 2);
			tabSeperatorLine.HeightRequest = 1;
			tabSeperatorLine.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["SeperatorColor"];
			xxamSystemFormMainGrid.Children.Add(tabSeperatorLine);

			// Form tab buttons
			xxamFormTabButtonsScrollView = new ScrollView();
			Grid.SetRow(xxamFormTabButtonsScrollView, 3);
			xxamFormTabButtonsScrollView.Orientation = ScrollOrientation.Horizontal;
			xxamFormTabButtonsScrollView.Padding = new Thickness(8);
			xxamFormTabButtonsScrollView.BackgroundColor = Color.White;
			xxamFormTabButtonsStackLayout = new StackLayout();
			xxamFormTabButtonsStackLayout.Orientation = StackOrientation.Horizontal;
			xxamFormTabButtonsStackLayout.Spacing = 8;
			Button appointmentTabButton = new Button();
			appointmentTabButton.Style = (Style)Xamarin.Forms.Application.Current.Resources["FormTabButtonStyle"];
			appointmentTabButton.Text = "Appointment";
			xxamFormTabButtonsStackLayout.Children.Add(appointmentTabButton);
			Button workOrderTabButton = new Button();
			workOrderTabButton.Style = (Style)Xamarin.Forms.Application.Current.Resources["FormTabButtonStyle"];
			workOrderTabButton.Text = "Work Order";
			xxamFormTabButtonsStackLayout.Children.Add(workOrderTabButton);
			xxamFormTabButtonsScrollView.Content = xxamFormTabButtonsStackLayout;
			xxamSystemFormMainGrid.Children.Add(xxamFormTabButtonsScrollView);

			xxamWrapperSystemFormAbsoluteLayout.Children.Add(xxamSystemFormMainGrid);

			// Overlay
			xxamSystemFormOverlayGrid = new Grid();
			xxamSystemFormOverlayGrid.RowSpacing = 0;
			AbsoluteLayout.SetLayoutBounds(xxamSystemFormOverlayGrid, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(xxamSystemFormOverlayGrid, AbsoluteLayoutFlags.SizeProportional);
			xxamSystemFormOverlayGrid.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["BGColorDark"];
			xxamSystemFormOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
			xxamSystemFormOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(48) });
			xxamSystemFormOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
			xxamSystemFormOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			BoxView overlayTopSeperatorLine = new BoxView();
			Grid.SetRow(overlayTopSeperatorLine, 0);
			overlayTopSeperatorLine.HeightRequest = 1;
			overlayTopSeperatorLine.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["SeperatorColor"];
			xxamSystemFormOverlayGrid.Children.Add(overlayTopSeperatorLine);

			StackLayout overlayTitleStackLayout = new StackLayout();
			Grid.SetRow(overlayTitleStackLayout, 1);
			overlayTitleStackLayout.Orientation = StackOrientation.Horizontal;
			overlayTitleStackLayout.Spacing = 16;
			overlayTitleStackLayout.Padding = new Thickness(16, 0);
			overlayTitleStackLayout.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
			xxamOverlayTitleLabel = new Label();
			xxamOverlayTitleLabel.Text = "Lookup Table";
			xxamOverlayTitleLabel.TextColor = Color.White;
			xxamOverlayTitleLabel.VerticalOptions = LayoutOptions.Center;
			overlayTitleStackLayout.Children.Add(xxamOverlayTitleLabel);
			xxamOverlayCloseImageButton = new CustomMobileProImageButton();
			xxamOverlayCloseImageButton.Clicked += OnXxamOverlayCloseImageButton_Clicked;
			xxamOverlayCloseImageButton.SetValue(Image.SourceProperty, ImageSource.FromFile("ic_close_white_36pt.png"));
			xxamOverlayCloseImageButton.BackgroundColor = Color.Transparent;
			xxamOverlayCloseImageButton.VerticalOptions = LayoutOptions.Center;
			xxamOverlayCloseImageButton.HeightRequest = 28;
			xxamOverlayCloseImageButton.WidthRequest = 28;
			xxamOverlayCloseImageButton.HorizontalOptions = LayoutOptions.EndAndExpand;
			overlayTitleStackLayout.Children.Add(xxamOverlayCloseImageButton);
			xxamSystemFormOverlayGrid.Children.Add(overlayTitleStackLayout);

			BoxView overlayBottomSeperatorLine = new BoxView();
			Grid.SetRow(overlayBottomSeperatorLine, 2);
			overlayBottomSeperatorLine.HeightRequest = 1;
			overlayBottomSeperatorLine.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["SeperatorColor"];
			xxamSystemFormOverlayGrid.Children.Add(overlayBottomSeperatorLine);

			xxamSystemFormOverlayStackLayout = new StackLayout();
			Grid.SetRow(xxamSystemFormOverlayStackLayout, 3);
			xxamSystemFormOverlayStackLayout.Spacing = 0;
			xxamSystemFormOverlayStackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
			xxamSystemFormOverlayGrid.Children.Add(xxamSystemFormOverlayStackLayout);

			xxamWrapperSystemFormAbsoluteLayout.Children.Add(xxamSystemFormOverlayGrid);

			// Form field views find the overlay by name, as on a page built from XAML.
			Xamarin.Forms.Internals.NameScope xamNameScope = new Xamarin.Forms.Internals.NameScope();
			Xamarin.Forms.Internals.NameScope.SetNameScope(this, xamNameScope);
			((Xamarin.Forms.Internals.INameScope)xamNameScope).RegisterName("xxamSystemFormOverlayStackLayout", xxamSystemFormOverlayStackLayout);
			((Xamarin.Forms.Internals.INameScope)xamNameScope).RegisterName("xxamOverlayTitleLabel", xxamOverlayTitleLabel);
			((Xamarin.Forms.Internals.INameScope)xamNameScope).RegisterName("xxamOverlayCloseImageButton", xxamOverlayCloseImageButton);

			Content = xxamWrapperSystemFormAbsoluteLayout;
		}
	}
}
