namespace CorpStore.Common
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using Windows.UI.Xaml.Controls;
    using Windows.UI.Xaml.Navigation;

    public delegate void LoadStateEventHandler(object sender, LoadStateEventArgs e);
    public delegate void SaveStateEventHandler(object sender, SaveStateEventArgs e);

    public class LoadStateEventArgs : EventArgs
    {
        /// <summary>
        /// The parameter passed to Frame.Navigate when the page was first requested.
        /// </summary>
        public Object NavigationParameter { get; private set; }

        /// <summary>
        /// The state the page saved when it was left; null the first time the page is visited.
        /// </summary>
        public Dictionary<String, Object> PageState { get; private set; }

        public LoadStateEventArgs(Object navigationParameter, Dictionary<String, Object> pageState)
        {
            this.NavigationParameter = navigationParameter;
            this.PageState = pageState;
        }
    }

    public class SaveStateEventArgs : EventArgs
    {
        public Dictionary<String, Object> PageState { get; private set; }

        public SaveStateEventArgs(Dictionary<String, Object> pageState)
        {
            this.PageState = pageState;
        }
    }

    /// <summary>
    /// Navigation for one page: back and forward through its frame, and the page's state kept in
    /// SuspensionManager's session state for that frame, one entry per depth of the back stack.
    /// </summary>
    public class NavigationHelper
    {
        private Page page;
        private String pageKey;
        private ICommand goBackCommand;

        public NavigationHelper(Page page)
        {
            this.page = page;
        }

        public event LoadStateEventHandler LoadState;
        public event SaveStateEventHandler SaveState;

        public ICommand GoBackCommand
        {
            get
            {
                if (this.goBackCommand == null)
                    this.goBackCommand = new Command(this.GoBack);
                return this.goBackCommand;
            }
        }

        private Frame Frame
        {
            get
            {
                return this.page.Frame;
            }
        }

        public bool CanGoBack()
        {
            return this.Frame != null && this.Frame.CanGoBack;
        }

        public bool CanGoForward()
        {
            return this.Frame != null && this.Frame.CanGoForward;
        }

        public void GoBack()
        {
            if (this.CanGoBack()) this.Frame.GoBack();
        }

        public void GoForward()
        {
            if (this.CanGoForward()) this.Frame.GoForward();
        }

        /// <summary>
        /// A new navigation drops the saved state of this depth and of every page beyond it, and
        /// loads with no page state; going back or forward loads the state the page saved.
        /// </summary>
        public void OnNavigatedTo(NavigationEventArgs e)
        {
            var frameState = SuspensionManager.SessionStateForFrame(this.Frame);
            this.pageKey = "Page-" + this.Frame.BackStackDepth;
            Dictionary<String, Object> pageState = null;

            if (e.NavigationMode == NavigationMode.New)
            {
                for (int depth = this.Frame.BackStackDepth; frameState.Remove("Page-" + depth); depth++)
                {
                }
            }
            else if (frameState.ContainsKey(this.pageKey))
            {
                pageState = (Dictionary<String, Object>)frameState[this.pageKey];
            }

            if (this.LoadState != null)
                this.LoadState(this, new LoadStateEventArgs(e.Parameter, pageState));
        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
            var frameState = SuspensionManager.SessionStateForFrame(this.Frame);
            var pageState = new Dictionary<String, Object>();
            if (this.SaveState != null)
                this.SaveState(this, new SaveStateEventArgs(pageState));
            frameState[this.pageKey] = pageState;
        }

        /// <summary>
        /// Always executable: GoBack does nothing without history.
        /// </summary>
        private class Command : ICommand
        {
            private Action execute;

            public Command(Action execute)
            {
                this.execute = execute;
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                this.execute();
            }
        }
    }
}
