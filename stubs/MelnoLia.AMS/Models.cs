// Stand-in for the host program's module contract (models): only the members the module uses.
using Microsoft.Extensions.Logging;

namespace MelnoLia.AMS.Models;

public enum EndPointType
{
    Page
}

/// <summary>What the host hands a module when it initialises it.</summary>
public class ModuleContext
{
    public ILoggerFactory LoggerFactory { get; set; } = default!;
}

/// <summary>A route of a module; visible ones make the host's menu, grouped by ModuleName.</summary>
public class ModuleEndPoint
{
    public string Text { get; set; } = "";
    public string Path { get; set; } = "";
    public string Icon { get; set; } = "";
    public EndPointType Type { get; set; }
    public bool Anonymous { get; set; }
    public string Roles { get; set; } = "";
    public int Order { get; set; }
    public bool VisibleInMenu { get; set; }
    public string? ModuleName { get; set; }
}

/// <summary>A component that the host shows on its home page.</summary>
public class ModuleWidget
{
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    public Type ComponentType { get; set; } = default!;
    public string Category { get; set; } = "";
    public string Icon { get; set; } = "";
    public string RequiredRoles { get; set; } = "";
}
