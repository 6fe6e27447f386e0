/*
 * Adds mouse-driven resizing and dragging to a WPF window by hit-testing the pointer against the
 * window's screen rectangle. Once the window raises SourceInitialized, its mouse events are
 * handled here. MouseMove stores the screen position and updates the cursor. PreviewMouseDown
 * reuses that stored position to either drag from a top strip or hand an edge resize to Windows
 * via WM_SYSCOMMAND. A maximized window dragged from the strip is first restored and placed so the
 * pointer keeps its relative horizontal spot, and ResizeMode is watched so NoResize switches off
 * edge resizing and resize cursors.
 */
using System;
using System.Windows.Input;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.ComponentModel;
using JB.Modules.WindowPositioning;

namespace RALDAVEL.Library
{
    public class WindowResizeability
    {
        #region declarations

        /// <summary>
        /// The values match the Win32 WMSZ_* edge codes, Left 1 through BottomRight 8. ResizeWindow
        /// adds them to SC_SIZE, so changing a number changes which edge Windows sizes.
        /// </summary>
        public enum ResizeDirection
        {
            Left = 1,
            Right = 2,
            Top = 3,
            TopLeft = 4,
            TopRight = 5,
            Bottom = 6,
            BottomLeft = 7,
            BottomRight = 8,
        }
        
        /// <summary>
        /// Order matters: getBorderArea tests the members in declaration order and returns the
        /// first hit. notDefined is never matched by isMouseOver and only comes back when nothing
        /// else matches.
        /// </summary>
        public enum MouseArea
        {
            top,
            bottom,
            left,
            right,
            topLeft,
            topRight,
            bottomLeft,
            bottomRight,
            notDefined,
            surface,
        }

        /// <summary>
        /// Screen-space corners of an element: StartPoint is its top-left and EndPoint its
        /// bottom-right, both as returned by PointToScreen.
        /// </summary>
        public class ControlRectangle
        {
            public Point StartPoint;
            public Point EndPoint;

            public ControlRectangle(Point _StartPoint, Point _EndPoint)
            {
                StartPoint = _StartPoint;
                EndPoint = _EndPoint;
            }
        }

        /// <summary>
        /// WM_SYSCOMMAND with SC_SIZE plus an edge code makes Windows start its own sizing loop
        /// from that edge, as if the frame border had been grabbed.
        /// </summary>
        const int WM_SYSCOMMAND = 0x112;
        const int SC_SIZE = 0xF000;
        
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        // refrence: http://www.ddj.com/windows/184416468

        HwndSource hwndSource;
        /// <summary>
        /// The last pointer position in screen coordinates, written only by control_MouseMove.
        /// Mouse-down hit-testing reads it, so it is where the pointer last moved, or (0,0) before
        /// any move.
        /// </summary>
        Point MousePosition;
        private DependencyPropertyDescriptor ResizeModeDescriptor;

        #endregion
 
        #region methods

        #region static methods

        // to enable creating a more precise eye on where the mouse is relative to everything else
        public static ControlRectangle getControlScreenRectangle(FrameworkElement Control)
        {
            // Each corner is converted separately. PointToScreen throws if the element is not
            // connected to a presentation source.
            Point StartPoint = Control.PointToScreen(new Point(0,0));
            Point EndPoint = Control.PointToScreen(new Point(Control.ActualWidth, Control.ActualHeight));
            return new ControlRectangle(StartPoint, EndPoint);
        }

        // determines where the mouse is on the control (corners, sides etc)
        public static MouseArea getBorderArea(int Size, FrameworkElement Control, Point AbsoluteMousePosition)
        {
            // Example with Size 5 and screen rect (100,100)-(500,400): pointer (102,102) fails
            // top, bottom, left and right, because each of those excludes the corner squares, and
            // then matches topLeft. Pointer (300,300) matches nothing and returns notDefined.
            MouseArea RetVal = MouseArea.notDefined;

            foreach (MouseArea TestPosition in Enum.GetValues(typeof(MouseArea)))
            {
                if (isMouseOver(Size, TestPosition, Control, AbsoluteMousePosition))
                {
                    return TestPosition;
                }
            }

            return RetVal;
        }

        // to determine if the mouse has reached a certain position
        public static bool isMouseOver(int Size, MouseArea TestPosition, FrameworkElement Control, Point AbsoluteMousePosition)
        {
            // Fetches a fresh screen rectangle on each call, so one getBorderArea call converts
            // coordinates once per tested area.
            ControlRectangle Rect = getControlScreenRectangle(Control);

            switch (TestPosition)
            {
                case MouseArea.top:
                    // Edges use strict bounds along their length that stop Size short of each
                    // corner, while corners use inclusive bounds, so a point in a corner square
                    // matches only the corner. With Size 5 and rect (100,100)-(500,400), top
                    // covers X above 105 and below 495, Y 100 to 105.
                    return (AbsoluteMousePosition.X > Rect.StartPoint.X + Size && // +5 because otherwise its too hard to resize diagonally
                            AbsoluteMousePosition.X < Rect.EndPoint.X - Size &&
                            AbsoluteMousePosition.Y >= Rect.StartPoint.Y &&
                            AbsoluteMousePosition.Y <= Rect.StartPoint.Y + Size);

                case MouseArea.bottom:
                    return (AbsoluteMousePosition.X > Rect.StartPoint.X + Size &&
                            AbsoluteMousePosition.X < Rect.EndPoint.X - Size &&
                            AbsoluteMousePosition.Y <= Rect.EndPoint.Y &&
                            AbsoluteMousePosition.Y > Rect.EndPoint.Y - Size);

                case MouseArea.left:
                    return (AbsoluteMousePosition.X >= Rect.StartPoint.X &&
                            AbsoluteMousePosition.X <= Rect.StartPoint.X + Size &&
                            AbsoluteMousePosition.Y > Rect.StartPoint.Y + Size &&
                            AbsoluteMousePosition.Y < Rect.EndPoint.Y - Size);

                case MouseArea.right:
                    return (AbsoluteMousePosition.X <= Rect.EndPoint.X &&
                            AbsoluteMousePosition.X > Rect.EndPoint.X - Size &&
                            AbsoluteMousePosition.Y > Rect.StartPoint.Y + Size &&
                            AbsoluteMousePosition.Y < Rect.EndPoint.Y - Size);

                case MouseArea.topLeft:
                    return (AbsoluteMousePosition.X >= Rect.StartPoint.X &&
                            AbsoluteMousePosition.X <= Rect.StartPoint.X + Size &&
                            AbsoluteMousePosition.Y >= Rect.StartPoint.Y &&
                            AbsoluteMousePosition.Y <= Rect.StartPoint.Y + Size);

                case MouseArea.topRight:
                    return (AbsoluteMousePosition.X >= Rect.EndPoint.X - Size &&
                            AbsoluteMousePosition.X <= Rect.EndPoint.X &&
                            AbsoluteMousePosition.Y >= Rect.StartPoint.Y &&
                            AbsoluteMousePosition.Y <= Rect.StartPoint.Y + Size);

                case MouseArea.bottomRight:
                    return (AbsoluteMousePosition.X >= Rect.EndPoint.X - Size &&
                            AbsoluteMousePosition.X <= Rect.EndPoint.X &&
                            AbsoluteMousePosition.Y >= Rect.EndPoint.Y - Size &&
                            AbsoluteMousePosition.Y <= Rect.EndPoint.Y);

                case MouseArea.bottomLeft:
                    return (AbsoluteMousePosition.X >= Rect.StartPoint.X &&
                            AbsoluteMousePosition.X <= Rect.StartPoint.X + Size &&
                            AbsoluteMousePosition.Y >= Rect.EndPoint.Y - Size &&
                            AbsoluteMousePosition.Y <= Rect.EndPoint.Y);

                case MouseArea.surface:
                    
                    // Surface is the strip surfaceHeight tall just below the top border, minus a
                    // cut-out near its right end, and the four ORed rectangles build that shape.
                    // With Size 5 and rect (100,100)-(500,400), the strip spans X 105 to 495 and Y
                    // 105 to 150. Inside the right block X 385 to 495, the region X 385 to 466, Y
                    // 114 to 136 matches no term and yields notDefined.
                    return ((AbsoluteMousePosition.X > Rect.StartPoint.X + Size &&
                            AbsoluteMousePosition.X < Rect.EndPoint.X - Size - surfaceExceptionWidth &&
                            AbsoluteMousePosition.Y > Rect.StartPoint.Y + Size &&
                            AbsoluteMousePosition.Y < Rect.StartPoint.Y + Size + surfaceHeight) ||
                            (AbsoluteMousePosition.X > Rect.EndPoint.X - Size - surfaceExceptionWidth &&
                            AbsoluteMousePosition.X < Rect.EndPoint.X - Size && 
                            AbsoluteMousePosition.Y > Rect.StartPoint.Y + Size &&
                            AbsoluteMousePosition.Y < Rect.StartPoint.Y + Size + surfaceHeight - surfaceExceptionHeight - surfaceExceptionBottomMargin) ||
                            (AbsoluteMousePosition.X > Rect.EndPoint.X - Size - surfaceExceptionRightMargin &&
                            AbsoluteMousePosition.X < Rect.EndPoint.X - Size && 
                            AbsoluteMousePosition.Y > Rect.StartPoint.Y + Size &&
                            AbsoluteMousePosition.Y < Rect.StartPoint.Y + Size + surfaceHeight) ||
                            (AbsoluteMousePosition.X > Rect.EndPoint.X - Size - surfaceExceptionWidth && 
                             AbsoluteMousePosition.X < Rect.EndPoint.X - Size && 
                             AbsoluteMousePosition.Y > Rect.StartPoint.Y + Size + surfaceHeight - surfaceExceptionBottomMargin &&
                             AbsoluteMousePosition.Y < Rect.StartPoint.Y + Size + surfaceHeight));
            }

            // notDefined, and any value without a case, falls through to false.
            return false;
        }
        #endregion
        #region non-static methods

        /// <summary>
        /// Must be constructed before the window raises SourceInitialized, because the mouse
        /// handlers and the native hook are attached from that event. Size is the border thickness
        /// used by every hit-test.
        /// </summary>
        public WindowResizeability(Window activeW, int Size = 5)
        {
            activeWin = activeW as Window;
            activeWin.SourceInitialized += new EventHandler(activeWin_SourceInitialized);
            size = Size;
        }


        private void activeWin_SourceInitialized(object sender, EventArgs e)
        {
            
            // Preview events are used for press and release so they arrive before child controls
            // see the button; nothing here marks them handled.
            activeWin.PreviewMouseDown += new MouseButtonEventHandler(control_PreviewMouseDown);
            activeWin.MouseMove += new MouseEventHandler(control_MouseMove);
            activeWin.PreviewMouseUp += new MouseButtonEventHandler(activeWin_PreviewMouseUp);
            // get ResizeMode information
			ResizeModeDescriptor = DependencyPropertyDescriptor.FromProperty(Window.ResizeModeProperty, typeof(Window));
			ResizeModeDescriptor.AddValueChanged(activeWin, OnResizeModeChanged);
            // Called once directly to seed enableResize from the current ResizeMode, because
            // AddValueChanged only reports later changes.
            OnResizeModeChanged(sender, e);

            // The HwndSource exists only after SourceInitialized; ResizeWindow needs its Handle as
            // the SendMessage target.
            hwndSource = PresentationSource.FromVisual(activeWin) as HwndSource;
            hwndSource.AddHook(WndProc);
        }
        ~WindowResizeability()
        {
			// The descriptor is set only if SourceInitialized ran, hence the null check before
			// removing the handler.
			if( ResizeModeDescriptor != null )
			ResizeModeDescriptor.RemoveValueChanged(activeWin, OnResizeModeChanged);
		}
		private void OnResizeModeChanged(object sender, EventArgs e)
        {
			// CanMinimize still counts as resizable here; only NoResize turns edge resizing off.
			enableResize = (activeWin.ResizeMode != ResizeMode.NoResize);
		}

        private void activeWin_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button cancels a pending restore-from-maximized, so pressing and
            // releasing on the strip of a maximized window without moving leaves it maximized.
            isBeingUndocked = false;
        }

        void control_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Uses the position recorded by the last MouseMove, not the event's own position. A
            // press on the strip goes to DragForm; anything else, notDefined included, goes to
            // doResize, which acts only on border areas.
            if (getBorderArea(this.size, this.activeWin, MousePosition) == MouseArea.surface)
			{
                DragForm(sender, e);
            }
			else
			{
                doResize();
            }
        }

        private void control_MouseMove(object sender, MouseEventArgs e)
        {
            // Converted to screen coordinates so it can be compared with
            // getControlScreenRectangle's output.
            MousePosition = activeWin.PointToScreen(e.GetPosition(activeWin));

            switch (getBorderArea(this.size, this.activeWin, MousePosition))
            {
                case MouseArea.notDefined:
                    resetCursor();
                    break;

                // On the strip the cursor reverts to an arrow. If a restore from maximized is
                // pending with the left button held, DragFormMove carries it out.
                case MouseArea.surface:
                    resetCursor();
                    DragFormMove(sender, e);
                    break;

                default:
                    applyCursor();
                    break;
            }
        }

        // also for receiving window messages
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Returns zero without setting handled, so every message continues through normal WPF
            // processing.
            return IntPtr.Zero;
        }

        private void ResizeWindow(ResizeDirection direction)
        {
            // Example: Top (3) gives 0xF003. The Windows sizing loop started by this message runs
            // inside this SendMessage call.
            SendMessage(hwndSource.Handle, WM_SYSCOMMAND, (IntPtr)(SC_SIZE + (int)direction), IntPtr.Zero);
        }

        public void doResize()
        {
            // With resizing off, nothing happens here, including the surface case below.
            if (!enableResize) return;
            switch (getBorderArea(this.size, this.activeWin, MousePosition))
            {
                case (MouseArea.top):
                    // The cursor is set before the sizing loop starts, and resetCursor leaves it
                    // alone while the left button is down.
                    activeWin.Cursor = Cursors.SizeNS;
                    ResizeWindow(ResizeDirection.Top);
                    break;

                case (MouseArea.bottom):
                    activeWin.Cursor = Cursors.SizeNS;
                    ResizeWindow(ResizeDirection.Bottom);
                    break;

                case (MouseArea.left):
                    activeWin.Cursor = Cursors.SizeWE;
                    ResizeWindow(ResizeDirection.Left);
                    break;

                case (MouseArea.right):
                    activeWin.Cursor = Cursors.SizeWE;
                    ResizeWindow(ResizeDirection.Right);
                    break;

                case (MouseArea.topLeft):
                    activeWin.Cursor = Cursors.SizeNWSE;
                    ResizeWindow(ResizeDirection.TopLeft);
                    break;

                case (MouseArea.topRight):
                    activeWin.Cursor = Cursors.SizeNESW;
                    ResizeWindow(ResizeDirection.TopRight);
                    break;

                case (MouseArea.bottomLeft):
                    activeWin.Cursor = Cursors.SizeNESW;
                    ResizeWindow(ResizeDirection.BottomLeft);
                    break;

                case (MouseArea.bottomRight):
                    activeWin.Cursor = Cursors.SizeNWSE;
                    ResizeWindow(ResizeDirection.BottomRight);
                    break;

                case (MouseArea.surface):
                    // Reached only when doResize is called from outside, because
                    // control_PreviewMouseDown sends surface presses to DragForm. DragMove
                    // requires the left button to be held.
                    activeWin.DragMove();
                    break;
            }
        }

        public void applyCursor()
        {
            // With resizing off, border areas show the arrow, in line with doResize refusing to
            // start a resize.
            if (!enableResize)
			{
				resetCursor();
				return;
			}
            // surface and notDefined have no case here and leave the cursor as it is.
            switch (getBorderArea(this.size, this.activeWin, MousePosition))
            {
                case (MouseArea.top):
                    activeWin.Cursor = Cursors.SizeNS;
                    break;

                case (MouseArea.bottom):
                    activeWin.Cursor = Cursors.SizeNS;
                    break;

                case (MouseArea.left):
                    activeWin.Cursor = Cursors.SizeWE;
                    break;

                case (MouseArea.right):
                    activeWin.Cursor = Cursors.SizeWE;
                    break;

                case (MouseArea.topLeft):
                    activeWin.Cursor = Cursors.SizeNWSE;
                    break;

                case (MouseArea.topRight):
                    activeWin.Cursor = Cursors.SizeNESW;
                    break;

                case (MouseArea.bottomLeft):
                    activeWin.Cursor = Cursors.SizeNESW;
                    break;

                case (MouseArea.bottomRight):
                    activeWin.Cursor = Cursors.SizeNWSE;
                    break;
            }
        }

        public void resetCursor()
        {
            // Skips the reset while the left button is held so a resize or drag in progress keeps
            // its cursor. The Arrow check avoids reassigning an unchanged cursor.
            if (Mouse.LeftButton != MouseButtonState.Pressed && activeWin.Cursor != Cursors.Arrow)
            {
                activeWin.Cursor = Cursors.Arrow;
            }
        }

        private void DragForm(object sender, MouseButtonEventArgs e)
        {
            // Only the left button starts a drag; other buttons on the strip do nothing.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // A maximized window is not dragged at once. The press only records where it
                // happened, and DragFormMove restores and moves the window on the next movement.
                if (activeWin.WindowState == WindowState.Maximized)
                {
                    WindowLocation = OSInterop.GetAbsolutePosition(this.activeWin);
                    this.isBeingUndocked = true;

                    MouseLocation = activeWin.PointToScreen(e.GetPosition(activeWin)); // absolute positions!!!!
                    // The fraction of the width at which the press happened. Example: a window at
                    // X 0 with width 1920 and a press at screen X 480 gives 0.25.
                    this.DragPercentageLevel = (MouseLocation.X - WindowLocation.X) / activeWin.ActualWidth;                    
                }
                else
                    this.activeWin.DragMove();
            }
        }
        
        /// <summary>
        /// These fields carry state from DragForm to DragFormMove within one press: the relative
        /// press position, a pending-restore flag, and the press and window locations in screen
        /// coordinates.
        /// </summary>
        private double DragPercentageLevel;
        private bool isBeingUndocked = false;
        private Point MouseLocation;
        private Point WindowLocation;

        private int size;
        private Window activeWin;
        
        public void DragFormMove(object sender, MouseEventArgs e)
        {
            if (isBeingUndocked && e.LeftButton == MouseButtonState.Pressed)
            {
                // The restore fires on the first move whose window-relative Y differs from the
                // stored MouseLocation.Y.
                if (e.GetPosition(this.activeWin).Y != MouseLocation.Y)
                {
                    // undock  
                    activeWin.WindowState = WindowState.Normal;

                    // move window so that its close to mouse
                    var MouseButtonPosition = e.GetPosition(activeWin);
                    // Places the restored window so the pointer keeps the same fraction across its
                    // new width. Continuing the example: pointer X 480, WindowLocation.X 0 and a
                    // restored Width of 800 give Left 480 - 200 = 280, so the pointer sits 25% in.
                    var absYLocationMouseButton = MouseButtonPosition.X + WindowLocation.X - activeWin.Width * this.DragPercentageLevel;
                    // Top is the current window-relative Y shifted by WindowLocation.Y minus the
                    // recorded press Y.
                    var absYLocationMouse = MouseButtonPosition.Y + WindowLocation.Y - MouseLocation.Y;
                    var newWindowLocation = new Point(absYLocationMouseButton, absYLocationMouse); // awesome!

                    activeWin.Left = newWindowLocation.X;
                    activeWin.Top = newWindowLocation.Y;

                    // Cleared before DragMove so that later moves during the same press do not
                    // restore again.
                    this.isBeingUndocked = false;

                    // DragMove runs until the button is released, continuing the drag from the new
                    // position.
                    this.activeWin.DragMove();
                }
            }
        }

		/// <summary>
		/// Strip height, width of the right-hand block, and margins, all measured from the inner
		/// border. Together they leave a hole surfaceExceptionWidth - surfaceExceptionRightMargin
		/// wide and surfaceExceptionHeight tall where presses neither drag nor resize.
		/// </summary>
		public const int surfaceHeight = 45;
		public const int surfaceExceptionWidth = 110;
		public const int surfaceExceptionBottomMargin = 14;
		public const int surfaceExceptionRightMargin = 29;
        public const int surfaceExceptionHeight = 22;
        
		/// <summary>
		/// Starts true and is replaced from ResizeMode once SourceInitialized has run.
		/// </summary>
		bool enableResize = true;
		private IntPtr retInt;
		#endregion
		#endregion
    }
}
