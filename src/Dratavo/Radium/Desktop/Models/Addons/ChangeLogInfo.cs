/*
 * Wraps change log text; unlike the other models here, Text stays publicly settable after
 * construction.
 */
using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class ChangeLogInfo : IDesktopAdapterModel
	{
		public string Text { get; set; }

		public ChangeLogInfo(string text)
		{
			this.Text = text;
		}
	}
}
