/*
 * Declares a two-argument callback delegate in the plugin namespace; its arguments are untyped
 * objects.
 */
using System;
using Dratavo.Logging;
using Dratavo.Plugin.Models;
using Dratavo.Plugin.App.Models;
using Dratavo.Radium;
using Dratavo.Radium.Addons;
using Dratavo.Radium.DesktopService.Features.Mods.Extensions;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Minecraft.DesktopService.Models;
using Dratavo.Radium.Minecraft.DesktopService;
using Dratavo.Radium.Games;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using Newtonsoft.Json;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Global;
using Dratavo.AddonService.DataModels.Client;

namespace Dratavo.Plugin
{
    /// <summary>
    /// Both parameters are `Object`, so handlers must cast them to whatever types the caller
    /// passes.
    /// </summary>
    public delegate void Callback2(Object obj1, Object ob2);
}
