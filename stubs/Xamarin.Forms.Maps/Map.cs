// Stand-in for Xamarin.Forms.Maps.Map and MapClickedEventArgs (package Xamarin.Forms.Maps, not served
// here): a view holding pins and showing a region. Its pins are made from ItemTemplate, one per item
// of ItemsSource with the item as BindingContext, in the same order, and follow the collection's
// changes. MoveToRegion moves the region shown; the device taps the map or a pin (SendMapClicked,
// Pin.SendMarkerClick).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms.Maps
{
    public class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position pmapPosition) { Position = pmapPosition; }

        public Position Position { get; }
    }

    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty HasScrollEnabledProperty =
            BindableProperty.Create(nameof(HasScrollEnabled), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty HasZoomEnabledProperty =
            BindableProperty.Create(nameof(HasZoomEnabled), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty MoveToLastRegionOnLayoutChangeProperty =
            BindableProperty.Create(nameof(MoveToLastRegionOnLayoutChange), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Map), null,
                                    propertyChanged: (pobjMap, pobjOld, pobjNew) => ((Map)pobjMap).OnItemsSourceChanged((IEnumerable)pobjOld, (IEnumerable)pobjNew));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(Map), null,
                                    propertyChanged: (pobjMap, pobjOld, pobjNew) => ((Map)pobjMap).CreatePins());

        /// <summary>
        /// Pins without a Label are accepted here, unlike Xamarin.Forms.Maps, which throws
        /// ArgumentException when one is added.
        /// </summary>
        readonly ObservableCollection<Pin> mcolPins = new ObservableCollection<Pin>();

        public Map(MapSpan pmapRegion)
        {
            VisibleRegion = pmapRegion;
        }

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public bool HasScrollEnabled
        {
            get => (bool)GetValue(HasScrollEnabledProperty);
            set => SetValue(HasScrollEnabledProperty, value);
        }

        public bool HasZoomEnabled
        {
            get => (bool)GetValue(HasZoomEnabledProperty);
            set => SetValue(HasZoomEnabledProperty, value);
        }

        public bool MoveToLastRegionOnLayoutChange
        {
            get => (bool)GetValue(MoveToLastRegionOnLayoutChangeProperty);
            set => SetValue(MoveToLastRegionOnLayoutChangeProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>The pins on the map.</summary>
        public IList<Pin> Pins => mcolPins;

        /// <summary>The region the map shows now.</summary>
        public MapSpan VisibleRegion { get; private set; }

        public event EventHandler<MapClickedEventArgs> MapClicked;

        public void MoveToRegion(MapSpan pmapRegion)
        {
            // VisibleRegion changes at once in this stub. In Xamarin.Forms.Maps, MoveToRegion only
            // asks the renderer to move, and VisibleRegion follows when the map reports its new
            // region.
            VisibleRegion = pmapRegion ?? throw new ArgumentNullException(nameof(pmapRegion));
            OnPropertyChanged(nameof(VisibleRegion));
        }

        /// <summary>The device's tap on the map at a position.</summary>
        public void SendMapClicked(Position pmapPosition)
        {
            MapClicked?.Invoke(this, new MapClickedEventArgs(pmapPosition));
        }

        void OnItemsSourceChanged(IEnumerable penmOld, IEnumerable penmNew)
        {
            if (penmOld is INotifyCollectionChanged lobjOld) lobjOld.CollectionChanged -= OnItemsSourceCollectionChanged;
            if (penmNew is INotifyCollectionChanged lobjNew) lobjNew.CollectionChanged += OnItemsSourceCollectionChanged;
            CreatePins();
        }

        /// <summary>Makes the pins anew, one per item.</summary>
        void CreatePins()
        {
            mcolPins.Clear();
            // Only ItemTemplate makes pins in this stub, whereas Xamarin.Forms.Maps also takes an
            // ItemTemplateSelector.
            if (ItemsSource == null || ItemTemplate == null) return;
            foreach (object lobjItem in ItemsSource)
            {
                mcolPins.Add(CreatePin(lobjItem));
            }
        }

        Pin CreatePin(object pobjItem)
        {
            var lmapPin = (Pin)ItemTemplate.CreateContent();
            lmapPin.BindingContext = pobjItem;
            return lmapPin;
        }

        void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (ItemTemplate == null) return;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    int lintIndex = e.NewStartingIndex < 0 ? mcolPins.Count : e.NewStartingIndex;
                    foreach (object lobjItem in e.NewItems)
                    {
                        mcolPins.Insert(lintIndex++, CreatePin(lobjItem));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object lobjItem in e.OldItems)
                    {
                        RemovePinAt(e.OldStartingIndex < 0 ? IndexOfPin(lobjItem) : e.OldStartingIndex);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    int lintReplaceIndex = e.OldStartingIndex < 0 ? IndexOfPin(e.OldItems[0]) : e.OldStartingIndex;
                    foreach (object lobjItem in e.NewItems)
                    {
                        RemovePinAt(lintReplaceIndex);
                        mcolPins.Insert(lintReplaceIndex++, CreatePin(lobjItem));
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    if (e.OldStartingIndex >= 0 && e.NewStartingIndex >= 0 && e.OldStartingIndex < mcolPins.Count && e.NewStartingIndex < mcolPins.Count)
                    {
                        mcolPins.Move(e.OldStartingIndex, e.NewStartingIndex);
                    }
                    else
                    {
                        CreatePins();
                    }
                    break;
                default:
                    CreatePins();
                    break;
            }
        }

        int IndexOfPin(object pobjItem) => mcolPins.ToList().FindIndex(fmapPin => Equals(fmapPin.BindingContext, pobjItem));

        void RemovePinAt(int pintIndex)
        {
            if (pintIndex >= 0 && pintIndex < mcolPins.Count) mcolPins.RemoveAt(pintIndex);
        }
    }
}
