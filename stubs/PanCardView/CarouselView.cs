// Stand-in for PanCardView (not served here): a carousel that shows its selected item through the
// item template, with arrow controls among its children that move the selection.
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace PanCardView
{
    /// <summary>
    /// This stub has no pan gesture, so the selection moves only through SelectedIndex or arrow
    /// taps, while PanCardView's carousel also moves it on a swipe.
    /// </summary>
    public class CarouselView : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselView),
            propertyChanged: (bindable, oldValue, newValue) => ((CarouselView)bindable).ShowSelected());

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselView),
            propertyChanged: (bindable, oldValue, newValue) => ((CarouselView)bindable).ShowSelected());

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CarouselView)bindable).ShowSelected());

        public static readonly BindableProperty IsCyclicalProperty = BindableProperty.Create(nameof(IsCyclical), typeof(bool), typeof(CarouselView), true);

        private View shown;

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

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public bool IsCyclical
        {
            get => (bool)GetValue(IsCyclicalProperty);
            set => SetValue(IsCyclicalProperty, value);
        }

        /// <summary>The view of the selected item, as the template made it.</summary>
        public View CurrentView => shown;

        internal void Move(int step)
        {
            var count = ItemsSource?.Cast<object>().Count() ?? 0;
            var index = SelectedIndex + step;
            if (IsCyclical && count > 0)
                index = (index + count) % count;
            if (index >= 0 && index < count)
                SelectedIndex = index;
        }

        private void ShowSelected()
        {
            if (shown != null)
                Children.Remove(shown);
            shown = null;

            // A fresh view is made for each selection and the old one is dropped with no
            // animation, unlike PanCardView's animated switch.
            var items = ItemsSource?.Cast<object>().ToList();
            if (items == null || ItemTemplate == null || SelectedIndex < 0 || SelectedIndex >= items.Count)
                return;

            shown = (View)ItemTemplate.CreateContent();
            shown.BindingContext = items[SelectedIndex];
            Children.Insert(0, shown);
        }
    }
}
