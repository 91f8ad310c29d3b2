/*
 * Turns raw pointer positions fed in by the caller into click, drag-start, drag and wheel
 * callbacks. A dead zone of 3 units on each axis tells a click from a drag. Callers feed
 * MouseDown, then MouseMove calls, then MouseUp. MouseUp and TerminateDragMove clear the drag
 * state, and a position of (0,0) in basisPosition marks that no press is recorded, so no drag can
 * start until the next MouseDown.
 */
using System;
using System.Windows;

namespace TelraDex.Client
{
    public class MouseControllerManagement
    {
        /// <summary>
        /// The tolerance is inclusive. A move or release within 3 units of the reference point on
        /// both axes still counts as a click; 4 units on either axis starts a drag.
        /// </summary>
        private const int RANGE_POS_X = 3;
        private const int RANGE_POS_Y = 3;
        /// <summary>
        /// Press position, used only by MouseUp for the click test and reset to (0,0) after every
        /// release.
        /// </summary>
        private Point _mouseDownPos = new Point();
        private Point basisPosition = new Point();                      // ドラッグ開始地点
        public delegate void MouseClickFunc_Delegate(Point mouseClickPos);
        public delegate void MouseDragFunc_Delegate(Point mouseMovePos);
        public delegate void MouseWheelFunc_Delegate(Point mouseClickPos, int delta);
        public delegate void PreMouseDragFunc_Delegate(Point mouseDownPos);         // ドラッグ開始を知らせる
        public MouseClickFunc_Delegate MouseClickFunc = null;
        public MouseWheelFunc_Delegate MouseWheelFunc = null;
        public PreMouseDragFunc_Delegate PreMouseDragFunc = null;
        public MouseDragFunc_Delegate MouseDragFunc = null;

        public void MouseDown(Point mouseDownPos)
        {
            _mouseDownPos = mouseDownPos;
            basisPosition = mouseDownPos;
        }

        public bool IsDragging
        {
            get;
            private set;
        }

        public bool IsFollowing
        {
            get;
            private set;
        }

        /// <summary>
        /// Example: after a press at (100,100), a move to (103,102) stays a click. A move to
        /// (104,100) sets IsFollowing and IsDragging, reports the drag start, and then calls
        /// MouseDragFunc with (104,100) in the same call.
        /// </summary>
        public void MouseMove(Point mousePosition, Rect dragArea)
        {
            // ドラッグ領域外に出たらドラッグ終了
            if (mousePosition.X < dragArea.Left || dragArea.Right < mousePosition.X
                || mousePosition.Y < dragArea.Top || dragArea.Bottom < mousePosition.Y)
            {
                // Leaving the area stops following but keeps IsDragging, and no drag callback is
                // made for this position.
                IsFollowing = false;
                return;
            }

            // マウスの軌跡把握
            if (!IsFollowing)
            {
                // mouseUpもしくはwheel直後(かつDragしていないとき)clickをしようとするときに起こる現象を回避
                if (!(basisPosition.Equals(new Point())))
                {
                    // マウスの座標が変化があれば、「マウス移動検出」
                    // 変化なしだと、通常クリック操作となる。
                    if (Math.Abs(basisPosition.X - mousePosition.X) > RANGE_POS_X
                     || Math.Abs(basisPosition.Y - mousePosition.Y) > RANGE_POS_Y)
                    {
                        // Only when a drag is already under way, which means the pointer is
                        // re-entering the area, is the reference point moved to the current
                        // position. PreMouseDragFunc then reports where dragging resumed instead
                        // of the original press.
                        if (IsDragging)
                        {
                            basisPosition = mousePosition;
                        }
                        IsFollowing = true;
                        IsDragging = true;
                        // ドラッグ開始を知らせる
                        if (PreMouseDragFunc != null)
                        {
                            PreMouseDragFunc(basisPosition);
                        }
                    }
                }
            }

            if (IsDragging)
            {
                MouseDragFunc?.Invoke(mousePosition);
            }
        }

        public void TerminateDragMove()
        {
            IsDragging = false;
            IsFollowing = false;
            basisPosition = new Point();
        }

        public void MouseUp(Point mouseUpPos)
        {
            // ドラッグ操作になってない場合はclick情報を返す
            if (Math.Abs(_mouseDownPos.X - mouseUpPos.X) <= RANGE_POS_X && Math.Abs(_mouseDownPos.Y - mouseUpPos.Y) <= RANGE_POS_Y)
            {
                if (MouseClickFunc != null)
                {
                    MouseClickFunc(mouseUpPos);
                }
            }

            // Runs after a click as well, so every release ends any drag and clears the reference
            // point.
            TerminateDragMove();
            _mouseDownPos = new Point();
        }

        /// <summary>
        /// Wheel input ignores the drag state and is simply forwarded.
        /// </summary>
        public void MouseWheel(Point e, int delta)
        {
            MouseWheelFunc?.Invoke(e, delta);
        }
    }
}
