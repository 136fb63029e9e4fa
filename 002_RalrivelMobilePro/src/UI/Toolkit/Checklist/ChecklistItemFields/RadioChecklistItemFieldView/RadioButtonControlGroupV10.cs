/*
 * Shows one radio button per string in ItemsSource inside a FlexLayout and keeps their selection
 * in step with the two-way bindable SelectedValue. Assigning ItemsSource rebuilds the children and
 * subscribes to the collection's change notifications. Later notifications patch the children by
 * index, which assumes child order matches source order. A button click or a SelectedValue change
 * goes through OnSelectedValue_Changed. That method marks the button whose Text equals the value,
 * clears the rest, stores the value and raises SelectedValue_Changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.RadioChecklistItemFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class RadioButtonControlGroupV10 : FlexLayout
    {
        #region Constructors
        public RadioButtonControlGroupV10()
        {

        }
        #endregion

        #region Events
        /// <summary>
        /// Raised at the end of OnSelectedValue_Changed with null event arguments, so handlers read
        /// SelectedValue to learn the new choice.
        /// </summary>
        public event EventHandler<EventArgs> SelectedValue_Changed;
        #endregion
        #region Properties.
        //Item Source
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable<string>), typeof(RadioButtonControlGroupV10), defaultValue: default(IEnumerable<string>), BindingMode.OneWay, propertyChanged: OnItemsSource_Changed);

        public IEnumerable<string> ItemsSource
        {
            get { return (IEnumerable<string>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        //Selected Value
        public static readonly BindableProperty SelectedValueProperty = BindableProperty.Create("SelectedValue", typeof(string), typeof(RadioButtonControlGroupV10), defaultValue: default(string), BindingMode.TwoWay, propertyChanged: OnSelectedValuePropertyChanged);

        public string SelectedValue
        {
            get { return (string)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        private static void OnSelectedValuePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var instance = bindable as RadioButtonControlGroupV10;
            // The comparison is on the boxed objects, so it checks reference identity rather than
            // string content.
            if (instance != null && oldValue != newValue)
            {
                instance.OnSelectedValue_Changed(bindable, (string)newValue);
            }
        }

        /// <summary>
        /// Serves both as the property-changed path and as the RadioButton_Clicked handler of each
        /// child, so a click and a programmatic set end in the same selection update.
        /// </summary>
        private void OnSelectedValue_Changed(object sender, string pstrNewValue)
        {
            foreach (var child in this.Children)
            {
                if (child is RadioButtonV10 rdo)
                {
                    rdo.RadioButton_Clicked -= OnSelectedValue_Changed;
                    if (rdo.Text.Equals(pstrNewValue))
                    {
                        rdo.IsSelected = true;
                    }
                    else
                    {
                        rdo.IsSelected = false;
                    }
                    rdo.RadioButton_Clicked += OnSelectedValue_Changed;
                }
            }
            // When reached from a click, this setter fires OnSelectedValuePropertyChanged, which
            // runs this method again with the same value; that second pass sets an equal value,
            // and the bindable property does not report a change for an equal value, so the
            // recursion stops there.
            SelectedValue = pstrNewValue;
            SelectedValue_Changed?.Invoke(this, null);
        }

        /// <summary>
        /// Radio buttons are created only when the new source implements INotifyCollectionChanged;
        /// any other enumerable leaves the layout empty after the Clear above.
        /// </summary>
        private static void OnItemsSource_Changed(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as FlexLayout).Children.Clear();

            if (oldValue is INotifyCollectionChanged obOld)
            {
                // Detaching from the old collection keeps its later changes from editing this
                // layout.
                obOld.CollectionChanged -= (bindable as RadioButtonControlGroupV10).ItemsSource_CollectionChanged;
            }

            if (newValue is INotifyCollectionChanged obj)
            {
                obj.CollectionChanged += (bindable as RadioButtonControlGroupV10).ItemsSource_CollectionChanged;

                foreach (string s in (IEnumerable<string>)newValue)
                {
                    // add a new RadioButton instance for each item
                    RadioButtonV10 rdo = new RadioButtonV10()
                    {
                        Text = s,
                        IsSelected = (bindable as RadioButtonControlGroupV10).SelectedValue == s
                    };
                    rdo.RadioButton_Clicked += (bindable as RadioButtonControlGroupV10).OnSelectedValue_Changed;
                    (bindable as FlexLayout).Children.Add(rdo);
                }
            }
        }

        /// <summary>
        /// Mirrors each collection change onto Children by position, relying on child i showing
        /// source item i.
        /// </summary>
        private void ItemsSource_CollectionChanged(
            object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case (NotifyCollectionChangedAction.Add):
                    {
                        // New items are inserted one after another from the starting index. For
                        // example, two items added at index 2 become children 2 and 3, in their
                        // original order.
                        int new_start_index = e.NewStartingIndex;
                        foreach (string s in e.NewItems)
                        {
                            // add a new RadioButton instance for each item
                            RadioButtonV10 rdo = new RadioButtonV10()
                            {
                                Text = s,
                                IsSelected = this.SelectedValue == s,
                            };
                            rdo.RadioButton_Clicked += OnSelectedValue_Changed;
                            this.Children.Insert(new_start_index++, rdo);
                        }
                        break;
                    }

                // Only the single child at OldStartingIndex is removed, whatever the number of
                // OldItems.
                case (NotifyCollectionChangedAction.Remove):
                    // Remove the RadioButton instance.
                    this.Children.RemoveAt(e.OldStartingIndex);
                    break;

                // The replacement text is read from the current ItemsSource at NewStartingIndex
                // rather than from e.NewItems, and the new button is created without an IsSelected
                // value.
                case (NotifyCollectionChangedAction.Replace):
                    {
                        this.Children.RemoveAt(e.OldStartingIndex);
                        RadioButtonV10 rdo = new RadioButtonV10()
                        {
                            Text = this.ItemsSource.ToList()[e.NewStartingIndex],
                        };
                        rdo.RadioButton_Clicked += OnSelectedValue_Changed;
                        this.Children.Insert(e.NewStartingIndex, rdo);
                        break;
                    }

                // Rebuilds every button from the current ItemsSource, restoring selection from
                // SelectedValue, as the initial build does.
                case (NotifyCollectionChangedAction.Reset):

                    // Clear FlexLayout children.
                    this.Children.Clear();

                    // add a new RadioButton instance for each item
                    foreach (string rb in this.ItemsSource)
                    {
                        RadioButtonV10 rdo = new RadioButtonV10()
                        {
                            Text = rb,
                            IsSelected = this.SelectedValue == rb
                        };

                        rdo.RadioButton_Clicked += OnSelectedValue_Changed;
                        this.Children.Add(rdo);
                    }
                    break;
                // By the time this runs the collection has already moved the item, so the text is
                // read at its new index. The old child is then dropped and a fresh unselected
                // button is inserted at NewStartingIndex.
                case (NotifyCollectionChangedAction.Move):
                    {
                        var item = this.ItemsSource.ToList()[e.NewStartingIndex];
                        this.Children.RemoveAt(e.OldStartingIndex);

                        RadioButtonV10 rdo = new RadioButtonV10()
                        {
                            Text = item,
                        };
                        rdo.RadioButton_Clicked += OnSelectedValue_Changed;
                        this.Children.Insert(e.NewStartingIndex, rdo);
                        break;
                    }
            }
        }
        #endregion
    }
}
