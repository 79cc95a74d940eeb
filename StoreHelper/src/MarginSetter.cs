using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace StoreHelper {
    public class MarginSetter {
        public static readonly DependencyProperty MarginProperty =
            DependencyProperty.RegisterAttached("Margin", typeof(Thickness), typeof(MarginSetter), new PropertyMetadata(new Thickness(), MarginChangedCallback));


        public static Thickness GetMargin(DependencyObject obj) {
            return (Thickness)obj.GetValue(MarginProperty);
        }

        public static void SetMargin(DependencyObject obj, Thickness value) {
            obj.SetValue(MarginProperty, value);
        }


        /// <summary>
        /// Every change of the value adds another Loaded handler to the same panel, and the margin
        /// is only applied when the panel loads.
        /// </summary>
        public static void MarginChangedCallback(object sender, DependencyPropertyChangedEventArgs e) {
            //hook up FrameworkElements Loaded event if the DependencyObject is a container/panel. 
            //This would work only with these class derivatives.
            var panel = sender as Panel;
            // Setting the property on anything but a Panel does nothing.
            if (panel == null)
                return;
            panel.Loaded += panel_Loaded;
        }

        //Invoked if the dependency property is attached on a container/panel.
        private static void panel_Loaded(object sender, RoutedEventArgs e) {
            var panel = sender as Panel;
            //enumerate the panel's child collection, sets the margins to each FrameworkElement child found on the collection.
            foreach (var item in panel.Children) {
                var frameworkElement = item as FrameworkElement;
                if (frameworkElement == null)
                    continue;
                // This replaces each child's own margin, even one set in markup.
                frameworkElement.Margin = GetMargin(panel);
            }
        }
    }
}
