/*
 * Loads the commerce admin module the way a host would and checks how many endpoints and widgets
 * it registers. It also checks the order of the menu groups, where a group's place comes from its
 * lowest-Order visible endpoint, and that every widget type is a Blazor component.
 */
using Microsoft.Extensions.Logging.Abstractions;
using MelnoLia.AMS.Models;

namespace MelnoLia.Commerce.Admin.Tests;

public class ModuleTests
{
    [Fact]
    public async Task HostLoadsModule_RegistersEndpointsWidgetsAndMenuGroups()
    {
        var module = new CommerceAdminModule();

        await module.InitializeAsync(new ModuleContext { LoggerFactory = NullLoggerFactory.Instance });

        Assert.Equal(30, module.EndPoints.Count);
        Assert.Equal(4, module.Widgets.Count);
        // GroupBy keeps groups in the order of first appearance, so after OrderBy each group sits
        // where its lowest-ordered visible endpoint falls.
        var groups = module.EndPoints.Where(e => e.VisibleInMenu).OrderBy(e => e.Order).GroupBy(e => e.ModuleName).Select(g => g.Key);
        Assert.Equal(new[] { "Commerce", "Sales", "Marketing", "Engagement", "Procurement", "Configuration" }, groups);
        Assert.All(module.Widgets, w => Assert.True(typeof(Microsoft.AspNetCore.Components.IComponent).IsAssignableFrom(w.ComponentType)));
    }
}
