// Stand-in for CarouselView.FormsPlugin (not served here): shows the item at Position, making its
// view through the item template when that position is first shown, as a pager does.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public enum CarouselViewOrientation
    {
        Horizontal,
        Vertical
    }

    public class CarouselViewControl : ContentView
    {
        /// <summary>
        /// Only assigning a new ItemsSource rebuilds the views here; unlike the plugin, this stub
        /// does not follow adds and removes inside an observable collection.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl),
            propertyChanged: (bindable, oldValue, newValue) => ((CarouselViewControl)bindable).CreateViews());

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl),
            propertyChanged: (bindable, oldValue, newValue) => ((CarouselViewControl)bindable).CreateViews());

        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CarouselViewControl)bindable).ShowPosition());

        private readonly Dictionary<int, View> views = new Dictionary<int, View>();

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

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        /// <summary>
        /// Orientation is kept but has no effect in this stub, while in the plugin it sets the
        /// direction of scrolling.
        /// </summary>
        public CarouselViewOrientation Orientation { get; set; }

        private void CreateViews()
        {
            views.Clear();
            ShowPosition();
        }

        private void ShowPosition()
        {
            var items = ItemsSource?.Cast<object>().ToList();
            if (items == null || ItemTemplate == null || Position < 0 || Position >= items.Count)
            {
                Content = null;
                return;
            }
            if (!views.TryGetValue(Position, out var view))
            {
                view = (View)ItemTemplate.CreateContent();
                view.BindingContext = items[Position];
                views[Position] = view;
            }
            Content = view;
        }
    }
}
