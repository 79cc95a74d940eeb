namespace CorpStore.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Windows.Foundation;
    using Windows.UI.Core;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Controls;

    /// <summary>
    /// Puts its page into the visual state of the first WindowState that matches the window's size
    /// (the pages' "OrientationStates" group), when the page loads and whenever the window's size
    /// changes, and then tells the page the new size.
    /// </summary>
    public class WindowHelper
    {
        private Control page;
        private Action<Size> onWindowSizeChanged;
        private List<WindowState> states;

        public WindowHelper(Control page, Action<Size> onWindowSizeChanged)
        {
            this.page = page;
            this.onWindowSizeChanged = onWindowSizeChanged;
            this.states = new List<WindowState>
            {
                new WindowState { State = "Landscape", MatchCriterium = (width, height) => width >= height },
                new WindowState { State = "Portrait", MatchCriterium = (width, height) => width < height }
            };

            page.Loaded += (sender, e) =>
            {
                Window.Current.SizeChanged += Window_SizeChanged;
                this.updateState(new Size(Window.Current.Bounds.Width, Window.Current.Bounds.Height));
            };
            page.Unloaded += (sender, e) =>
            {
                Window.Current.SizeChanged -= Window_SizeChanged;
            };
        }

        private void Window_SizeChanged(object sender, WindowSizeChangedEventArgs e)
        {
            this.updateState(e.Size);
        }

        private void updateState(Size size)
        {
            var windowState = this.states.FirstOrDefault(s => s.MatchCriterium(size.Width, size.Height));
            if (windowState != null)
                VisualStateManager.GoToState(this.page, windowState.State, false);
            this.onWindowSizeChanged(size);
        }
    }
}
