namespace Dratavo.Radium.Extensions
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows.Input;

    using Dratavo.Logging;

    /// <summary>
    /// Converts a string to a <see cref="MouseBindingExtension"/>. Required for use in any instance <see cref="TypeConverter"/> is used.
    /// </summary>
    public class MouseBindingExtensionConverter :
        MouseGestureConverter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MouseBindingExtensionConverter"/> class.
        /// </summary>
        public MouseBindingExtensionConverter()
        {

        }

        /// <summary>
        /// Converts from.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object source)
        {
            try
            {
                if (source == null)
                {
                    return new MouseGesture();
                }

                switch (source.ToString())
                {
                    case "XButton1":
                        // XButton1 and XButton2 are handled here before the base converter sees
                        // them, and each yields a gesture bound to that side button.
                        return new MouseGestureExtension(MouseButton.XButton1);
                    case "XButton2":
                        return new MouseGestureExtension(MouseButton.XButton2);
                    default:
                        // Any other string goes to the base mouse gesture converter unchanged.
                        return base.ConvertFrom(context, culture, source);
                }
            }
            catch (Exception ex)
            {
                // A string that cannot be parsed is logged and does not throw. The binding then
                // gets a default gesture instead of failing to load.
                Logger.Error(ex);
            }

            return new MouseGesture();
        }
    }
}
