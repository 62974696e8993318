/*
 * Carries the outcome of a .NET install as event data: a result code plus named id/value pairs
 * that give detail about it.
 */
using System;
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.InstallManagement.DotNet
{
	public class DotNetInstallResult : EventArgs, IDesktopServiceModel
	{
		public DotNetInstallResultCode Code { get; }
		public LocalizationInfo[] LocalizationInfo { get; }

		public DotNetInstallResult(DotNetInstallResultCode code, params LocalizationInfo[] localizationInfo)
		{
			Code = code;
			// An explicit null argument becomes an empty array, so readers can iterate without a
			// null check.
			LocalizationInfo = localizationInfo ?? new LocalizationInfo[0];
		}
	}
	
	public class LocalizationInfo : IDesktopServiceModel
	{
		public string Id { get; set; }
		public string Value { get; set; }
		
		public LocalizationInfo(string id, string value)
		{
			this.Id = id;
			this.Value = value;
		}
	}
}
