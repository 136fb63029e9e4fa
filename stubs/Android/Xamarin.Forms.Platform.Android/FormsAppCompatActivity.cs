// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: LoadApplication, the application's
// lifecycle (start, sleep, resume) from the activity's, the back key, and the page it shows: the page on top of
// the application's modal stack or main page, told when it appears and disappears, whose views get their
// renderers (Platform) as they are shown and lose them as they leave; a scroll view on its pages scrolls when
// asked and says it is done, as the scroll view renderer does.
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        enum LifecycleState { None, OnCreate, OnStart, OnResume, OnPause, OnStop }

        LifecycleState menmPreviousState, menmCurrentState;
        List<Page> mlstShownPages = new List<Page>();

        /// <summary>The Xamarin.Forms application this activity shows.</summary>
        public Application FormsApplication { get; private set; }

        /// <summary>The page the screen shows: the innermost current page of the top modal page or the main page.</summary>
        public Page ShownPage => mlstShownPages.LastOrDefault();

        protected void LoadApplication(Application pxamApplication)
        {
            FormsApplication = pxamApplication;
            Application.SetCurrentApplication(pxamApplication);
            pxamApplication.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) UpdateShownPage(); };
            pxamApplication.DescendantAdded += (s, e) =>
            {
                if (!(e.Element is ScrollView xamScrollView)) return;
                xamScrollView.ScrollToRequested -= OnScrollToRequested;
                xamScrollView.ScrollToRequested += OnScrollToRequested;
            };
            pxamApplication.DescendantRemoved += (s, e) => { if (e.Element is VisualElement xamElement) Platform.RemoveRenderer(xamElement); };
            UpdateShownPage();
        }

        /// <summary>Scrolls to the place asked for (a point, or an element at the start, centre or end of the view) and ends the ScrollToAsync that asked.</summary>
        static void OnScrollToRequested(object psysSender, ScrollToRequestedEventArgs pxamArgs)
        {
            IScrollViewController xamController = (ScrollView)psysSender;
            Point xamPoint = pxamArgs.Mode == ScrollToMode.Element
                ? xamController.GetScrollPositionForElement((VisualElement)pxamArgs.Element, pxamArgs.Position)
                : new Point(pxamArgs.ScrollX, pxamArgs.ScrollY);
            xamController.SetScrolledPosition(xamPoint.X, xamPoint.Y);
            xamController.SendScrollFinished();
        }

        protected override void OnCreate(Bundle savedInstanceState) => SetState(LifecycleState.OnCreate);
        protected override void OnStart() => SetState(LifecycleState.OnStart);
        protected override void OnResume() => SetState(LifecycleState.OnResume);
        protected override void OnPause() => SetState(LifecycleState.OnPause);
        protected override void OnStop() => SetState(LifecycleState.OnStop);

        void SetState(LifecycleState penmState)
        {
            menmPreviousState = menmCurrentState;
            menmCurrentState = penmState;
            if (FormsApplication == null) return;
            if (menmPreviousState == LifecycleState.OnCreate && menmCurrentState == LifecycleState.OnStart) FormsApplication.SendStart();
            else if (menmPreviousState == LifecycleState.OnStop && menmCurrentState == LifecycleState.OnStart) FormsApplication.SendResume();
            else if (menmPreviousState == LifecycleState.OnPause && menmCurrentState == LifecycleState.OnStop) FormsApplication.SendSleep();
        }

        /// <summary>The back key goes to the page on top; a modal page that does not take it is closed; else the activity finishes.</summary>
        public override void OnBackPressed()
        {
            var lstModals = FormsApplication?.MainPage?.Navigation.ModalStack;
            Page xamTop = lstModals?.LastOrDefault() ?? FormsApplication?.MainPage;
            if (xamTop != null && xamTop.SendBackButtonPressed()) return;
            if (lstModals != null && lstModals.Count > 0)
            {
                FormsApplication.MainPage.Navigation.PopModalAsync();
                return;
            }
            base.OnBackPressed();
        }

        /// <summary>Works out the page shown now, gives the shown pages and the views of the one on top their renderers, and sends Disappearing to the pages no longer shown and Appearing to the new ones, which now have a renderer (IsPlatformEnabled), as the renderers do when a page is put on or taken off the screen.</summary>
        public void UpdateShownPage()
        {
            var lstNow = new List<Page>();
            Page xamPage = FormsApplication?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? FormsApplication?.MainPage;
            while (xamPage != null)
            {
                lstNow.Add(xamPage);
                xamPage = InnerPage(xamPage);
            }
            foreach (var xamGone in mlstShownPages.Except(lstNow).Reverse().ToList()) xamGone.SendDisappearing();
            var lstNew = lstNow.Except(mlstShownPages).ToList();
            mlstShownPages = lstNow;
            foreach (var xamElement in lstNow.Concat(ShownPage?.Descendants() ?? Enumerable.Empty<Element>()).OfType<VisualElement>()) Platform.CreateRenderer(xamElement, this);
            foreach (var xamCome in lstNew)
            {
                xamCome.IsPlatformEnabled = true;
                if (xamCome is FlyoutPage xamFlyoutPage && xamFlyoutPage.Flyout != null) xamFlyoutPage.Flyout.IsPlatformEnabled = true;
                xamCome.SendAppearing();
            }
        }

        static Page InnerPage(Page pxamPage)
        {
            switch (pxamPage)
            {
                case IPageContainer<Page> xamContainer: return xamContainer.CurrentPage;
                case FlyoutPage xamFlyout: return xamFlyout.IsPresented ? xamFlyout.Flyout : xamFlyout.Detail;
                default: return null;
            }
        }
    }
}
