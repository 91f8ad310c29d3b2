/*
 * A small WPF control with a close label. When the label is clicked, the control hides itself.
 * Mouse down and up positions are passed to a MouseControllerManagement, whose MouseClickFunc,
 * chosen in the constructor by FuncMode, does the hiding. In CloseChange mode it also invokes
 * CloseChangeFunc. Hovering brightens the label background and leaving restores it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace TelraDex.Client
{
    /// <summary>
    /// MessageWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MessageWindow : UserControl
    {
        public enum FuncMode
        {
            SelectChange,
            CloseChange
        }

        public delegate void CloseChangeFunc_Delegate();
        public CloseChangeFunc_Delegate CloseChangeFunc;

        private SolidColorBrush _baseBackgroundColor;

        //ボタンのクリック処理用
        private MouseControllerManagement _mouseControllerMng = new MouseControllerManagement();

        public MessageWindow(FuncMode mode)
        {
            InitializeComponent();

            switch (mode)
            {
                case FuncMode.CloseChange:
                    // CloseChangeFunc is read at click time, so it can be assigned after
                    // construction.
                    _mouseControllerMng.MouseClickFunc = (mouseClickPos) =>
                    {
                        Visibility = Visibility.Collapsed;
                        CloseChangeFunc?.Invoke();
                    };
                    break;
                // SelectChange and any other value only hide the control.
                default:
                    _mouseControllerMng.MouseClickFunc = (mouseClickPos) =>
                    {
                        Visibility = Visibility.Collapsed;
                    };
                    break;
            }

        }


        private void Label_MouseEnter(object sender, MouseEventArgs e)
        {
            //背景色の切り替え処理

            _baseBackgroundColor = _closeLabel.Background as SolidColorBrush;
            // Multiplying by 3.3 scales the color's channels to brighten the label on hover.
            Color color = _baseBackgroundColor.Color * 3.3f;
            _closeLabel.Background = new SolidColorBrush(color);
        }

        private void Label_MouseLeave(object sender, MouseEventArgs e)
        {
            _closeLabel.Background = _baseBackgroundColor;
        }

        private void _closeLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is UIElement uieControl)
            {
                // Positions are relative to the label. The click action is run by the manager
                // through MouseClickFunc, not by this handler.
                _mouseControllerMng.MouseDown(e.GetPosition(uieControl));
            }

        }

        private void _closeLabel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is UIElement uieControl)
            {
                _mouseControllerMng.MouseUp(e.GetPosition(uieControl));
            }

        }
    }
}
