namespace Dratavo.Radium.Extensions
{
    using System.ComponentModel;
    using System.Windows.Input;
    using System.Windows.Markup;

    using Dratavo.Logging;

    /// <summary>
    /// Provides an extension to native <see cref="MouseBinding"/>.
    /// Allows properties to be set for application to a mouse gesture.
    /// </summary>
    public class MouseBindingExtension :
        MouseBinding
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MouseBindingExtension"/> class.
        /// </summary>
        public MouseBindingExtension()
        {

        }

        /// <summary>
        /// Gets or sets the gesture.
        /// </summary>
        /// <value>
        /// The gesture.
        /// </value>
        [ValueSerializer(typeof(MouseGestureValueSerializer))]
        [TypeConverter(typeof(MouseBindingExtensionConverter))]
        public override InputGesture Gesture
        {
            // The getter and setter only pass through to the base. The override exists to carry
            // the serializer and converter attributes, so a gesture string in markup is parsed by
            // MouseBindingExtensionConverter.
            get
            {
                return base.Gesture;
            }

            set
            {
                base.Gesture = value;
            }
        }
    }
}
