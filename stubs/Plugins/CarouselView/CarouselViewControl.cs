// Stand-in for the CarouselView.FormsPlugin package (not served by the registry): it shows the
// template's view for the item at Position, and a change of Position (a swipe) raises Scrolled
// and PositionSelected. When it is shown it raises PositionSelected for its first Position.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public enum ScrollDirection
    {
        Left,
        Right
    }

    public class PositionSelectedEventArgs : EventArgs
    {
        public int NewValue { get; set; }
    }

    public class ScrolledEventArgs : EventArgs
    {
        public double NewValue { get; set; }
        public ScrollDirection Direction { get; set; }
    }

    public static class EnumerableExtensions
    {
        public static IList GetList(this IEnumerable source)
        {
            return source as IList ?? source.Cast<object>().ToList();
        }
    }

    public class CarouselViewControl : ContentView
    {
        int position;

        public event EventHandler<PositionSelectedEventArgs> PositionSelected;
        public event EventHandler<ScrolledEventArgs> Scrolled;

        public IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }

        public int Position
        {
            get { return position; }
            set
            {
                var old = position;
                position = value;
                if (Parent != null && old != value)
                {
                    Show();
                    // The stub raises Scrolled only once for each change of Position, with
                    // NewValue fixed at 100; the plugin instead raises it repeatedly during a
                    // swipe, with the scroll progress as NewValue.
                    Scrolled?.Invoke(this, new ScrolledEventArgs { NewValue = 100, Direction = value > old ? ScrollDirection.Left : ScrollDirection.Right });
                    PositionSelected?.Invoke(this, new PositionSelectedEventArgs { NewValue = value });
                }
            }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null)
            {
                Show();
                PositionSelected?.Invoke(this, new PositionSelectedEventArgs { NewValue = position });
            }
        }

        void Show()
        {
            var view = (View)ItemTemplate.CreateContent();
            view.BindingContext = ItemsSource.GetList()[position];
            Content = view;
        }
    }
}
