/*
 * Shows six reusable message windows stacked inside a parent WPF panel, one per error kind, with
 * each window indexed by the numeric value of ShowMessageType. Every Show method first moves onto
 * the panel's UI thread, then fills in the title and text, offsets the window diagonally from the
 * other visible windows, raises it to the top of the z-order and marks its slot in
 * _displayChecker. While that mark is set, repeat calls for the same kind are ignored.
 * ResetCounter clears the marks for every kind except the stream error, whose mark CloseReset
 * clears once that window is hidden.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace TelraDex.Client
{
    public class ErrorMessageManager
    {
        private Panel _parent = null;
        /// <summary>
        /// Upper size bound for each window. Resizing the parent asks for 80% of its size, but WPF
        /// lays a window out no larger than its MaxWidth and MaxHeight, so a 400 x 300 panel still
        /// gives 250 x 140 windows.
        /// </summary>
        private readonly Size MESSAGE_WINDOW_MAXSIZE = new Size(250, 140);
        /// <summary>
        /// Step, in device-independent units, between a new window's top-left margin and the
        /// farthest visible window, giving a cascade at 40, 80, 120 and so on.
        /// </summary>
        private readonly int DISP_OFFSET = 40;
        /// <summary>
        /// Slot order must match ShowMessageType. Index 4 (StreamError) is the only window built in
        /// CloseChange mode; the rest use SelectChange.
        /// </summary>
        private MessageWindow[] _msgWindows = new MessageWindow[]{
            new MessageWindow(MessageWindow.FuncMode.SelectChange),
            new MessageWindow(MessageWindow.FuncMode.SelectChange),
            new MessageWindow(MessageWindow.FuncMode.SelectChange),
            new MessageWindow(MessageWindow.FuncMode.SelectChange),
            new MessageWindow(MessageWindow.FuncMode.CloseChange),
            new MessageWindow(MessageWindow.FuncMode.SelectChange),
        };
        /// <summary>
        /// One "already shown" flag per ShowMessageType value. While a flag is true, the matching
        /// Show method returns without touching its window, except ShowMIPSDKError, which never
        /// reads its flag.
        /// </summary>
        private bool[] _displayChecker = new bool[6];

        /// <summary>
        /// The numeric values are used directly as indexes into _msgWindows and _displayChecker, so
        /// they must stay 0 to 5 with no gaps.
        /// </summary>
        public enum ShowMessageType
        {
            ResolutionError = 0,
            InstallationStyleError = 1,
            DewarpStyleError = 2,
            InternalError = 3,
            StreamError = 4,
            MIPSDKError = 5
        }

        public ErrorMessageManager(Panel parent)
        {
            this._parent = parent;
            this._parent.SizeChanged += _parent_SizeChanged;

            // Windows start hidden, with z-indexes equal to their slot numbers 0 to 5.
            // ChangeZindex later renumbers them so the front window is 6.
            int i = 0;
            foreach (var _msgWindow in this._msgWindows)
            {
                this._parent.Children.Add(_msgWindow);
                _msgWindow.Visibility = Visibility.Hidden;
                _msgWindow.MaxWidth = this.MESSAGE_WINDOW_MAXSIZE.Width;
                _msgWindow.MaxHeight = this.MESSAGE_WINDOW_MAXSIZE.Height;
                Panel.SetZIndex(_msgWindow, i);
                i++;

                _msgWindow.MouseDown += _msgWindow_MouseDown;
                // Every window gets CloseReset as its close callback, although CloseReset only
                // looks at the stream error window.
                _msgWindow.CloseChangeFunc = CloseReset;
            }
        }

        /// <summary>
        /// Lets every error kind except StreamError be shown again. The StreamError flag is left
        /// set, so a stream error stays suppressed until its window is hidden and CloseReset runs.
        /// </summary>
        public void ResetCounter()
        {
            this._displayChecker[(int)ShowMessageType.ResolutionError] = false;
            this._displayChecker[(int)ShowMessageType.InstallationStyleError] = false;
            this._displayChecker[(int)ShowMessageType.DewarpStyleError] = false;
            this._displayChecker[(int)ShowMessageType.InternalError] = false;
            this._displayChecker[(int)ShowMessageType.MIPSDKError] = false;
        }

        /// <summary>
        /// Clears the stream error flag only when that window is already hidden, so ShowStreamError
        /// can display it again. If the window is still visible, the flag stays set and repeats
        /// remain suppressed.
        /// </summary>
        public void CloseReset()
        {
            if (this._msgWindows[(int)ShowMessageType.StreamError].Visibility == Visibility.Hidden)
            {
                this._displayChecker[(int)ShowMessageType.StreamError] = false;
            }
        }


        public void ShowResolutionError(Action resolutionErrorAction)
        {
            // Dispatcher.Invoke is synchronous, so a call from a worker thread blocks until the UI
            // thread has run this same method with the same action.
            if (!this._parent.Dispatcher.CheckAccess())
            {
                this._parent.Dispatcher.Invoke(() => this.ShowResolutionError(resolutionErrorAction));
                return;
            }

            // The caller's action runs on the UI thread on every call. This includes repeats whose
            // window is not shown again because its flag is still set.
            if (resolutionErrorAction != null) resolutionErrorAction();

            if (this._displayChecker[(int)ShowMessageType.ResolutionError] == true) return;
            this._msgWindows[(int)ShowMessageType.ResolutionError]._title.Text = "Resolution Error";
            this._msgWindows[(int)ShowMessageType.ResolutionError]._messageText.Text = "Installation style is not supported.\nReselect the camera and installation style again.";
            AdjustPosition(this._msgWindows[(int)ShowMessageType.ResolutionError]);
            ChangeZindex(this._msgWindows[(int)ShowMessageType.ResolutionError]);
            this._msgWindows[(int)ShowMessageType.ResolutionError].Visibility = Visibility.Visible;
            this._displayChecker[(int)ShowMessageType.ResolutionError] = true;
        }

        /// <summary>
        /// Same flow as ShowResolutionError, using the installation style slot. Its message text
        /// equals the resolution error's; only the title differs.
        /// </summary>
        public void ShowInstallationStyleError(Action installationStyleErrorAction)
        {
            if (!this._parent.Dispatcher.CheckAccess())
            {
                this._parent.Dispatcher.Invoke(() => this.ShowInstallationStyleError(installationStyleErrorAction));
                return;
            }

            if (installationStyleErrorAction != null) installationStyleErrorAction();

            if (this._displayChecker[(int)ShowMessageType.InstallationStyleError] == true) return;
            this._msgWindows[(int)ShowMessageType.InstallationStyleError]._title.Text = "Installation style Error";
            this._msgWindows[(int)ShowMessageType.InstallationStyleError]._messageText.Text = "Installation style is not supported.\nReselect the camera and installation style again.";
            AdjustPosition(this._msgWindows[(int)ShowMessageType.InstallationStyleError]);
            ChangeZindex(this._msgWindows[(int)ShowMessageType.InstallationStyleError]);
            this._msgWindows[(int)ShowMessageType.InstallationStyleError].Visibility = Visibility.Visible;
            this._displayChecker[(int)ShowMessageType.InstallationStyleError] = true;
        }

        /// <summary>
        /// Same flow as ShowResolutionError, using the dewarp style slot and its own text.
        /// </summary>
        public void ShowDewarpStyleError(Action dewarpStyleErrorAction)
        {
            if (!this._parent.Dispatcher.CheckAccess())
            {
                this._parent.Dispatcher.Invoke(() => this.ShowDewarpStyleError(dewarpStyleErrorAction));
                return;
            }

            if (dewarpStyleErrorAction != null) dewarpStyleErrorAction();

            if (this._displayChecker[(int)ShowMessageType.DewarpStyleError] == true) return;
            this._msgWindows[(int)ShowMessageType.DewarpStyleError]._title.Text = "Dewarp style Error";
            this._msgWindows[(int)ShowMessageType.DewarpStyleError]._messageText.Text = "Dewarp style is not supported.\nReselect the camera and dewarp style again.";
            AdjustPosition(this._msgWindows[(int)ShowMessageType.DewarpStyleError]);
            ChangeZindex(this._msgWindows[(int)ShowMessageType.DewarpStyleError]);
            this._msgWindows[(int)ShowMessageType.DewarpStyleError].Visibility = Visibility.Visible;
            this._displayChecker[(int)ShowMessageType.DewarpStyleError] = true;
        }

        /// <summary>
        /// Same flow as ShowResolutionError, using the internal error slot.
        /// </summary>
        public void ShowInternalError(Action internalErrorAction)
        {
            if (!this._parent.Dispatcher.CheckAccess())
            {
                this._parent.Dispatcher.Invoke(() => this.ShowInternalError(internalErrorAction));
                return;
            }

            if (internalErrorAction != null) internalErrorAction();

            if (this._displayChecker[(int)ShowMessageType.InternalError] == true) return;
            this._msgWindows[(int)ShowMessageType.InternalError]._title.Text = "Internal Error";
            this._msgWindows[(int)ShowMessageType.InternalError]._messageText.Text = "A problem occurred due to an internal error.\nReinstall the plugin and restart the application.";
            AdjustPosition(this._msgWindows[(int)ShowMessageType.InternalError]);
            ChangeZindex(this._msgWindows[(int)ShowMessageType.InternalError]);
            this._msgWindows[(int)ShowMessageType.InternalError].Visibility = Visibility.Visible;
            this._displayChecker[(int)ShowMessageType.InternalError] = true;
        }

        /// <summary>
        /// Takes no action, so nothing runs on the caller's behalf. Its flag is cleared only
        /// through CloseReset, never through ResetCounter.
        /// </summary>
        public void ShowStreamError()
        {
            if (!this._parent.Dispatcher.CheckAccess())
            {
                this._parent.Dispatcher.Invoke(() => this.ShowStreamError());
                return;
            }

            if (this._displayChecker[(int)ShowMessageType.StreamError] == true) return;
            this._msgWindows[(int)ShowMessageType.StreamError]._title.Text = "Stream Error";
            this._msgWindows[(int)ShowMessageType.StreamError]._messageText.Text = "The image is not streaming.\nCheck the network conditions and retry again.";
            AdjustPosition(this._msgWindows[(int)ShowMessageType.StreamError]);
            ChangeZindex(this._msgWindows[(int)ShowMessageType.StreamError]);
            this._msgWindows[(int)ShowMessageType.StreamError].Visibility = Visibility.Visible;
            this._displayChecker[(int)ShowMessageType.StreamError] = true;
        }

        /// <summary>
        /// The title and text come from the caller, and there is no flag check. Every call
        /// therefore replaces the text, moves the window one step past the other visible windows
        /// and brings it to the front, even while it is already showing.
        /// </summary>
        public void ShowMIPSDKError(string title, string message)
        {
            if (!this._parent.Dispatcher.CheckAccess())
            {
                this._parent.Dispatcher.Invoke(() => this.ShowMIPSDKError(title, message));
                return;
            }

            this._msgWindows[(int)ShowMessageType.MIPSDKError]._title.Text = title;
            this._msgWindows[(int)ShowMessageType.MIPSDKError]._messageText.Text = message;
            AdjustPosition(this._msgWindows[(int)ShowMessageType.MIPSDKError]);
            ChangeZindex(this._msgWindows[(int)ShowMessageType.MIPSDKError]);
            this._msgWindows[(int)ShowMessageType.MIPSDKError].Visibility = Visibility.Visible;
            this._displayChecker[(int)ShowMessageType.MIPSDKError] = true;
        }

        /// <summary>
        /// Runs on each parent size change and requests 80% of the panel's actual width and height
        /// for all six windows, visible or not. The MaxWidth and MaxHeight set in the constructor
        /// cap the result.
        /// </summary>
        private void _parent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this._msgWindows.ToList().ForEach(wnd => {
                wnd.Width = this._parent.ActualWidth * 0.8;
                wnd.Height = this._parent.ActualHeight * 0.8;
            });
        }

        /// <summary>
        /// Pressing a mouse button anywhere on a window brings it to the front, using the same
        /// z-order renumbering as the Show methods.
        /// </summary>
        private void _msgWindow_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var wnd = sender as MessageWindow;
            if (wnd != null)
            {
                Panel.SetZIndex(wnd, 0);
                ChangeZindex(wnd);
            }
        }

        /// <summary>
        /// Gives wnd the top z-index, 6 (the window count), then renumbers the other five from 5
        /// down to 1 in their current stacking order. Example: with z-indexes 0 to 5 by slot and
        /// wnd in slot 2, wnd becomes 6, and slots 5, 4, 3, 1 and 0 become 5, 4, 3, 2 and 1.
        /// Relative order is kept and no two windows share a value.
        /// </summary>
        private void ChangeZindex(MessageWindow wnd)
        {
            Panel.SetZIndex(wnd, this._msgWindows.Count());
            var sortList = from elm in this._msgWindows
                           where wnd != elm
                           orderby Panel.GetZIndex(elm) descending
                           select elm;

            var count = sortList.Count();
            foreach (var elm in sortList)
            {
                Panel.SetZIndex(elm, count);
                count--;
            }
        }

        /// <summary>
        /// Sets wnd's top and left margins to DISP_OFFSET past the largest left margin among the
        /// other visible windows. Example: with no others visible the margin is 40,40; with others
        /// at 40 and 80 it becomes 120,120. Only the left margin is compared, which is enough
        /// because this method sets both margins to the same value.
        /// </summary>
        private void AdjustPosition(MessageWindow wnd)
        {
            var sortList = from elm in this._msgWindows
                           where wnd != elm
                           where elm.IsVisible
                           select elm;

            double base_distance = 0;
            if (sortList.Any())
            {
                base_distance = (from elm in sortList
                                 orderby Panel.GetZIndex(elm) descending
                                 select elm).Max(elm => elm.Margin.Left);
            }

            base_distance += DISP_OFFSET;
            wnd.Margin = new Thickness(base_distance, base_distance, 0, 0);
        }
    }
}
