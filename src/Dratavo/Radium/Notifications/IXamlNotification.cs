/*
 * Extends INotification with a dictionary that maps each notification category to the URI of a
 * XAML resource.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Radium.Notifications
{
	// ==================================================

	public interface IXamlNotification : INotification
	{
		Dictionary<NotificationCategory, Uri> XamlResources { get; }
	}

	// ==================================================
}
