namespace Dratavo.Radium.DragDrop
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Shapes;

    using Dratavo.Common.Base;

    /// <summary>
    /// Provides a mechanism to handle drag and drop operations through WPF.
    /// </summary>
    public sealed class DragDropManager :
        BaseSingleton<DragDropManager>
    {
        /// <summary>
        /// Defines the mouse down position.
        /// </summary>
        private System.Windows.Point mouseDownPosition;

        /// <summary>
        /// Defines the mouse relative down position.
        /// </summary>
        private System.Windows.Point mouseRelativePosition;

        /// <summary>
        /// Defines the <see cref="IsDragging"/>.
        /// </summary>
        private bool isDragging;

        /// <summary>
        /// Defines the <see cref="Data"/>.
        /// </summary>
        private System.Windows.IDataObject data;

        /// <summary>
        /// Defines the control window during drag and drop operations.
        /// </summary>
        private Window dragWindow;

        /// <summary>
        /// Gets or sets a value indicating whether <see cref="DragDropManager"/> is dragging.
        /// </summary>
        public bool IsDragging
        {
            get
            {
                return this.isDragging;
            }
            set
            {
                this.SetField(ref this.isDragging, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="DragDropManager"/> drag data.
        /// </summary>
        public IDataObject Data
        {
            get
            {
                return this.data;
            }
            set
            {
                this.SetField(ref this.data, value);
            }
        }

        /// <summary>
        /// Handles the mouse down event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        public void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            // This is stored relative to the element. PreviewMouseMove compares positions against
            // it in the same element's coordinates.
            this.mouseDownPosition = e.GetPosition(element);
        }

        /// <summary>
        /// Handles the preview mouse move.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        public void PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            // Moves made while a drag is running, or without the left button held, never start
            // another drag.
            if (this.IsDragging || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            // The element's DataContext is what gets dragged. An element without one cannot start
            // a drag.
            var data = element.DataContext;
            if (data == null)
            {
                return;
            }

            var diff = e.GetPosition(element);
            diff.X -= this.mouseDownPosition.X;
            diff.Y -= this.mouseDownPosition.Y;

            // The drag starts only after the pointer moves 35 units beyond the system minimum drag
            // distance on either axis.
            if (Math.Abs(diff.X) >= SystemParameters.MinimumHorizontalDragDistance + 35 ||
                Math.Abs(diff.Y) >= SystemParameters.MinimumVerticalDragDistance + 35)
            {
                // The current position minus diff equals the mouse-down position. The preview is
                // then offset by where the element was grabbed, not where the drag threshold was
                // crossed.
                this.mouseRelativePosition = e.GetPosition(element);
                this.mouseRelativePosition.X -= diff.X;
                this.mouseRelativePosition.Y -= diff.Y;
                this.StartDrag(element, data);
            }
        }

        /// <summary>
        /// Initiates a drag.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="dragData">The drag data.</param>
        private void StartDrag(FrameworkElement element, object dragData)
        {
            var data = new DataObject();
            // The key is the assembly-qualified type name. DataObjectEx.TryGetData resolves format
            // names back to types through it.
            data.SetData(dragData.GetType().AssemblyQualifiedName, dragData);

            element.GiveFeedback += this.OnGiveFeedback;
            element.QueryContinueDrag += this.OnQueryContinueDrag;

            this.Data = data;
            this.IsDragging = true;
            this.CreateDragWindow(element);

            // DoDragDrop blocks until the drop finishes or is cancelled. The cleanup below
            // therefore always runs after the drag ends, unless an exception escapes.
            var effects = DragDrop.DoDragDrop(element, data, DragDropEffects.Move);
            this.DestroyDragWindow();
            this.IsDragging = false;
            this.Data = null;

            // The handlers are detached so repeated drags do not stack subscriptions on the same
            // element.
            element.GiveFeedback -= this.OnGiveFeedback;
            element.QueryContinueDrag -= this.OnQueryContinueDrag;
        }

        /// <summary>
        /// Handles to give feedback.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
        }

        /// <summary>
        /// Handles the query continue drag.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (e.EscapePressed)
            {
                e.Action = DragAction.Cancel;
            }
            else
            {
                // The drop loop queries continuation repeatedly, so each query moves the preview
                // to follow the cursor.
                this.UpdateDragWindowPosition();
            }
        }

        /// <summary>
        /// Creates and shows the drag window.
        /// </summary>
        /// <param name="element">The visual element.</param>
        private void CreateDragWindow(FrameworkElement element)
        {
            // A borderless, transparent, topmost window that ignores hit testing and drops. The
            // drop target under the cursor still receives drag events.
            this.dragWindow = new Window()
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                AllowDrop = false,
                Background = null,
                IsHitTestVisible = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                Topmost = true,
                ShowInTaskbar = false
            };

            // Window styles can only be changed once the native handle exists, which happens at
            // SourceInitialized.
            this.dragWindow.SourceInitialized += this.OnDragWindowSourceInitialized;

            // The VisualBrush renders the live element at its current size as the preview.
            this.dragWindow.Content = new Rectangle()
            {
                Width = element.ActualWidth,
                Height = element.ActualHeight,
                Fill = new VisualBrush(element)
                {
                       Opacity = 0.9
                }
            };
            // The position is set before Show so the window first appears at the cursor.
            new WindowInteropHelper(this.dragWindow).EnsureHandle();
            this.UpdateDragWindowPosition();
            this.dragWindow.Show();
        }

        /// <summary>
        /// Handles to cleanup the drag window.
        /// </summary>
        private void DestroyDragWindow()
        {
            if (this.dragWindow != null)
            {
                this.dragWindow.Close();
                this.dragWindow = null;
            }
        }

        /// <summary>
        /// Moves the drag window.
        /// </summary>
        private void UpdateDragWindowPosition()
        {
            if (this.dragWindow != null)
            {
                NativeMethods.POINT p;
                if (!NativeMethods.GetCursorPos(out p))
                {
                    // If the cursor position cannot be read, the window stays where it was.
                    return;
                }

                // The cursor position is in screen pixels and is converted to device-independent
                // units. Subtracting the grab point keeps the preview under the same spot that was clicked.
                var point = new System.Windows.Point(p.X, p.Y);
                var source = PresentationSource.FromVisual(this.dragWindow);
                if (source != null && source.CompositionTarget != null)
                {
                    point = source.CompositionTarget.TransformFromDevice.Transform(point);
                }

                this.dragWindow.Left = point.X - this.mouseRelativePosition.X;
                this.dragWindow.Top = point.Y - this.mouseRelativePosition.Y;
            }
        }

        /// <summary>
        /// Handles the drag window source initialized.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void OnDragWindowSourceInitialized(object sender, EventArgs e)
        {
            var hwnd = new WindowInteropHelper(this.dragWindow).Handle;
            var i = NativeMethods.GetWindowLong(hwnd, -20);
            // The existing extended style bits are kept, and two more are ORed in.
            NativeMethods.SetWindowLong(hwnd, -20, i | 0x00080000 | 0x00000020);
        }

        /// <summary>
        /// Provides mouse and window location positioning.
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// Gets the cursor position on screen.
            /// </summary>
            /// <param name="point">The point.</param>
            /// <returns></returns>
            [DllImport("User32.dll", SetLastError = true)]
            public static extern bool GetCursorPos(out POINT point);

            /// <summary>
            /// Gets a value of the window's extra data.
            /// </summary>
            /// <param name="hWnd">The window handle.</param>
            /// <param name="index">The index.</param>
            /// <returns></returns>
            [DllImport("User32.dll")]
            public static extern int GetWindowLong(IntPtr hWnd, int index);

            /// <summary>
            /// Sets a value of the window's extra data.
            /// </summary>
            /// <param name="hWnd">The window handle.</param>
            /// <param name="index">The index.</param>
            /// <param name="newLong">The new value.</param>
            /// <returns></returns>
            [DllImport("User32.dll")]
            public static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);

            /// <summary>
            /// Defines passive position.
            /// </summary>
            public struct POINT
            {
                /// <summary>
                /// Defines the x-value.
                /// </summary>
                public int X;

                /// <summary>
                /// Defines the y-value.
                /// </summary>
                public int Y;
            }
        }
    }
}
