namespace Dratavo.Radium.Extensions
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    using Dratavo.Logging;

    /// <summary>
    /// Allows assignment of <see cref="MouseButton.XButton1"/> and <see cref="MouseButton.XButton2"/> to a gesture.
    /// </summary>
    public class MouseGestureExtension :
        MouseGesture
    {
        /// <summary>
        /// Holds the value of the gesture's target.
        /// </summary>
        private readonly MouseButton mouseButton;

        /// <summary>
        /// Initializes a new instance of the <see cref="MouseGestureExtension"/> class.
        /// </summary>
        /// <param name="mouseButton">The mouse button.</param>
        public MouseGestureExtension(MouseButton mouseButton)
        {
            // The button is fixed at construction. Only XButton1 and XButton2 can ever produce a
            // match.
            this.mouseButton = mouseButton;
        }

        /// <summary>
        /// Returns true if the input is a <see cref="MouseDevice"/>
        /// and a move state of <see cref="MouseButtonState.Pressed"/> of <see cref="MouseButton.XButton1"/> or <see cref="MouseButton.XButton2"/>.
        /// </summary>
        /// <param name="targetElement">The target element.</param>
        /// <param name="inputEventArgs">The input event args.</param>
        /// <returns></returns>
        public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
        {
            try
            {
                // Only mouse input can match. Input from a keyboard or stylus returns false here.
                var device = inputEventArgs.Device as MouseDevice;
                if (device == null)
                {
                    return false;
                }

                // This checks the device's current button state, not which button raised the
                // event. It matches whenever the side button is held.
                switch (this.mouseButton)
                {
                    case MouseButton.XButton1:
                        if (device.XButton1 == MouseButtonState.Pressed)
                        {
                            return true;
                        }
                        break;
                    case MouseButton.XButton2:
                        if (device.XButton2 == MouseButtonState.Pressed)
                        {
                            return true;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception while matching is logged and treated as no match.
                Logger.Error(ex);
            }

            return false;
        }
    }
}
