// Stand-in for the carousel control the kiosk's menu page uses (MenuPage's
// _carouselDABRadioStations); that control is not served as a package. It keeps only what the
// menu needs: an ItemsSource shown through an ItemTemplate, a current item (SelectedItem, bound
// two-way by default) drawn large in the middle with its two neighbours drawn smaller beside it,
// and RotateLeft/RotateRight stepping the current item through the items, wrapping around.
// No animation.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Carousel
{
    public class CarouselControl : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselControl),
            new PropertyMetadata(null, (d, e) => ((CarouselControl)d).OnItemsSourceChanged()));

        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselControl),
            new PropertyMetadata(null));

        /// <summary>
        /// The current item, shown in the middle. Binds two-way by default.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            nameof(SelectedItem), typeof(object), typeof(CarouselControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((CarouselControl)d).OnSelectedItemChanged()));

        private static readonly DependencyPropertyKey PreviousItemPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(PreviousItem), typeof(object), typeof(CarouselControl), new PropertyMetadata(null));
        public static readonly DependencyProperty PreviousItemProperty = PreviousItemPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey NextItemPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(NextItem), typeof(object), typeof(CarouselControl), new PropertyMetadata(null));
        public static readonly DependencyProperty NextItemProperty = NextItemPropertyKey.DependencyProperty;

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

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>The item left of the current one (null with fewer than two items).</summary>
        public object PreviousItem => GetValue(PreviousItemProperty);

        /// <summary>The item right of the current one (null with fewer than three items).</summary>
        public object NextItem => GetValue(NextItemProperty);

        public CarouselControl()
        {
            // Three slots: previous (small), current (large), next (small).
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.Children.Add(CreateSlot(PreviousItemProperty, 0, 0.6));
            grid.Children.Add(CreateSlot(SelectedItemProperty, 1, 1.0));
            grid.Children.Add(CreateSlot(NextItemProperty, 2, 0.6));
            Content = grid;
            Loaded += (s, e) => EnsureCurrent();
        }

        /// <summary>
        /// Moves one step forward: the right neighbour becomes current (the last wraps to the
        /// first).
        /// </summary>
        public void RotateLeft() => Step(1);

        /// <summary>
        /// Moves one step back: the left neighbour becomes current (the first wraps to the last).
        /// </summary>
        public void RotateRight() => Step(-1);

        private ContentPresenter CreateSlot(DependencyProperty itemProperty, int column, double scale)
        {
            var presenter = new ContentPresenter
            {
                Margin = new Thickness(10),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = new System.Windows.Media.ScaleTransform(scale, scale),
                Opacity = scale < 1 ? 0.6 : 1.0,
            };
            presenter.SetBinding(ContentPresenter.ContentProperty,
                new System.Windows.Data.Binding { Path = new PropertyPath(itemProperty), Source = this });
            presenter.SetBinding(ContentPresenter.ContentTemplateProperty,
                new System.Windows.Data.Binding { Path = new PropertyPath(ItemTemplateProperty), Source = this });
            Grid.SetColumn(presenter, column);
            return presenter;
        }

        private List<object> Items() => ItemsSource?.Cast<object>().ToList() ?? new List<object>();

        private void OnItemsSourceChanged()
        {
            EnsureCurrent();
            UpdateNeighbours();
        }

        private void OnSelectedItemChanged()
        {
            UpdateNeighbours();
            // A binding may hand over null after the items arrived (both bindings resolve when
            // the page gets its DataContext, in either order): pick the first item again once
            // that transfer is over.
            if (SelectedItem == null)
                Dispatcher.BeginInvoke(new System.Action(EnsureCurrent));
        }

        /// <summary>
        /// When nothing is current (or the current item is not among the items), the first item
        /// becomes current. SetCurrentValue keeps a binding on SelectedItem in place and lets a
        /// two-way binding pass the item on.
        /// </summary>
        private void EnsureCurrent()
        {
            var items = Items();
            if (items.Count > 0 && (SelectedItem == null || !items.Contains(SelectedItem)))
                SetCurrentValue(SelectedItemProperty, items[0]);
        }

        private void Step(int delta)
        {
            var items = Items();
            if (items.Count == 0)
                return;
            int index = items.IndexOf(SelectedItem);
            index = index < 0 ? 0 : ((index + delta) % items.Count + items.Count) % items.Count;
            SetCurrentValue(SelectedItemProperty, items[index]);
        }

        private void UpdateNeighbours()
        {
            var items = Items();
            int index = items.IndexOf(SelectedItem);
            object previous = null, next = null;
            if (index >= 0 && items.Count > 1)
            {
                previous = items[(index - 1 + items.Count) % items.Count];
                // With exactly two items the other one is shown only once, on the left.
                if (items.Count > 2)
                    next = items[(index + 1) % items.Count];
            }
            SetValue(PreviousItemPropertyKey, previous);
            SetValue(NextItemPropertyKey, next);
        }
    }
}
