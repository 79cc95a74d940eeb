namespace CorpStore.Common
{
    using System;
    using System.Collections.Generic;
    using Windows.UI.Core;
    using Windows.UI.ViewManagement;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Controls;
    using Windows.UI.Xaml.Navigation;

    /// <summary>
    /// Base page that routes navigation and state events through a NavigationHelper, which
    /// subclasses extend through the LoadState and SaveState overrides.
    /// </summary>
    public class BasePage : Page
    {
        private NavigationHelper navigationHelper;

        private WindowHelper windowHelper;

        private Control layoutControl;

        /// <summary>
        /// Joins the page to its NavigationHelper (LoadState, SaveState) and WindowHelper.
        /// </summary>
        public BasePage()
        {
            this.navigationHelper = new NavigationHelper(this);
            this.navigationHelper.LoadState += navigationHelper_LoadState;
            this.navigationHelper.SaveState += navigationHelper_SaveState;
            this.windowHelper = new WindowHelper(this, this.OnWindowSizeChanged);
            this.Loaded += LayoutControl_Loaded;
        }

        public NavigationHelper NavigationHelper
        {
            get
            {
                return this.navigationHelper;
            }
        }

        public bool CanGoBack
        {
            get
            {
                // Every navigation query and command on this page goes through navigationHelper.
                return this.navigationHelper.CanGoBack();
            }
        }

        public Visibility CanGoBackVisibility
        {
            get
            {
                // This lets XAML hide the back button when there is no history, without needing a
                // converter.
                return CanGoBack ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        protected virtual void OnWindowSizeChanged(Windows.Foundation.Size size)
        {
        }

        protected virtual void LoadState(Object navigationParameter, Dictionary<String, Object> pageState)
        {
        }

        protected virtual void SaveState(Dictionary<String, Object> pageState)
        {
        }

        /// <summary>
        /// This steps back one entry at a time until the history is empty, which returns to the
        /// first page in the frame. With no history it does nothing.
        /// </summary>
        protected virtual void GoHome()
        {
            if (this.navigationHelper.CanGoBack())
            {
                while (this.navigationHelper.CanGoBack()) this.navigationHelper.GoBack();
            }
        }

        protected virtual void GoBack()
        {
            if (this.navigationHelper.CanGoBack()) this.navigationHelper.GoBack();
        }

        protected virtual void GoForward()
        {
            if (this.navigationHelper.CanGoForward()) this.navigationHelper.GoForward();
        }

        /// <summary>
        /// This has the routed event handler signature so a XAML button can bind to it directly.
        /// </summary>
        protected virtual void GoBack(object sender, RoutedEventArgs e)
        {
            this.GoBack();
        }

        #region NavigationHelper registration
        /// <summary>
        /// LoadState receives both the navigation parameter and any page state that was saved
        /// earlier.
        /// </summary>
        private void navigationHelper_LoadState(object sender, LoadStateEventArgs e)
        {
            this.LoadState(e.NavigationParameter, e.PageState);
        }

        private void navigationHelper_SaveState(object sender, SaveStateEventArgs e)
        {
            this.SaveState(e.PageState);
        }

        /// <summary>
        /// Invoked when the Page is loaded and becomes the current source of a parent Frame.
        /// </summary>
        /// <param name="e">Event data that describes how this Page was reached. The Parameter
        /// property is typically used to configure the page.</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The helper needs both navigation events so that LoadState and SaveState fire at the
            // right moments.
            navigationHelper.OnNavigatedTo(e);
        }

        /// <summary>
        /// Invoked when this page will no longer be displayed in a Frame.
        /// </summary>
        /// <param name="e">Event data that describes how this Page was navigated to. The Parameter
        /// property is typically used to configure the page.</param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            navigationHelper.OnNavigatedFrom(e);
        }
        #endregion

        /// <summary>
        /// Remembers whichever control raised Loaded.
        /// </summary>
        private void LayoutControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.layoutControl = sender as Control;
        }
    }

}
