// Stand-in for the host program's module contract (interfaces): only the members the module uses.
using MelnoLia.AMS.Models;

namespace MelnoLia.AMS.Interfaces;

/// <summary>A module that the host loads, initialises and shows in its menu and home page.</summary>
public interface IAppModule
{
    string Name { get; set; }
    Version Version { get; }
    string Description { get; }
    bool Enabled { get; set; }
    string Icon { get; set; }
    List<string> Dependencies { get; }
    List<ModuleEndPoint> EndPoints { get; }
    List<ModuleWidget> Widgets { get; }
    IModuleSearchProvider? SearchProvider { get; }
    IModuleTest? Tests { get; }
    Task InitializeAsync(ModuleContext context);
    Task DisposeAsync();
}

/// <summary>A module's search provider; the module offers none.</summary>
public interface IModuleSearchProvider
{
}

/// <summary>A module's self tests; the module offers none.</summary>
public interface IModuleTest
{
}
