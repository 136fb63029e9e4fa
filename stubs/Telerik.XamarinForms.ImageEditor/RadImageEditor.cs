// Stand-in for Telerik UI for Xamarin's Telerik.XamarinForms.ImageEditor.RadImageEditor,
// RadImageEditorToolbar and TransformsToolbarItem (package not served here): the editor holds and shows
// the image it was given; the toolbar holds its editor and its items.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Telerik.XamarinForms.ImageEditor
{
    public class RadImageEditor : ContentView
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(RadImageEditor), null, propertyChanged: (b, o, n) => ((RadImageEditor)b).mxamImage.Source = (ImageSource)n);

        /// <summary>The image edited.</summary>
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        readonly Image mxamImage;

        public RadImageEditor()
        {
            mxamImage = new Image { Aspect = Aspect.AspectFit };
            Content = mxamImage;
        }
    }

    public class RadImageEditorToolbar : ContentView
    {
        public static readonly BindableProperty ImageEditorProperty =
            BindableProperty.Create(nameof(ImageEditor), typeof(RadImageEditor), typeof(RadImageEditorToolbar), null);
        public static readonly BindableProperty AutoGenerateItemsProperty =
            BindableProperty.Create(nameof(AutoGenerateItems), typeof(bool), typeof(RadImageEditorToolbar), true);

        /// <summary>The editor whose image the toolbar's items change.</summary>
        public RadImageEditor ImageEditor { get => (RadImageEditor)GetValue(ImageEditorProperty); set => SetValue(ImageEditorProperty, value); }
        /// <summary>False: the toolbar holds only the items added to Items.</summary>
        public bool AutoGenerateItems { get => (bool)GetValue(AutoGenerateItemsProperty); set => SetValue(AutoGenerateItemsProperty, value); }
        public IList<TransformsToolbarItem> Items { get; } = new ObservableCollection<TransformsToolbarItem>();
    }

    /// <summary>The toolbar item holding the image transforms (rotate, flip ...).</summary>
    public class TransformsToolbarItem : BindableObject
    {
        public static readonly BindableProperty AutoGenerateItemsProperty =
            BindableProperty.Create(nameof(AutoGenerateItems), typeof(bool), typeof(TransformsToolbarItem), true);

        public bool AutoGenerateItems { get => (bool)GetValue(AutoGenerateItemsProperty); set => SetValue(AutoGenerateItemsProperty, value); }
    }
}
