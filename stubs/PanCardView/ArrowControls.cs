// Stand-in for PanCardView (not served here): arrows whose tap moves their carousel's selection.
using Xamarin.Forms;

namespace PanCardView.Controls
{
    public abstract class ArrowControl : ContentView
    {
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(ArrowControl),
            propertyChanged: (bindable, oldValue, newValue) => ((ArrowControl)bindable).image.Source = (ImageSource)newValue);

        private readonly Image image = new Image();

        protected ArrowControl(int step)
        {
            Content = image;
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => (Parent as CarouselView)?.Move(step)) });
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }
    }

    public class LeftArrowControl : ArrowControl
    {
        public LeftArrowControl() : base(-1)
        {
        }
    }

    public class RightArrowControl : ArrowControl
    {
        public RightArrowControl() : base(1)
        {
        }
    }
}
