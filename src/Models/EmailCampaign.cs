namespace MelnoLia.Commerce.Admin.Models;

public class EmailCampaign
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string Subject { get; set; } = "";
    /// <summary>draft, scheduled, sending, sent, paused or cancelled.</summary>
    public string Status { get; set; } = "";
    /// <summary>A lowercase word: all or subscribers.</summary>
    public string TargetAudience { get; set; } = "";
    public int SentCount { get; set; }
    /// <summary>Percent, 0 to 100.</summary>
    public double OpenRate { get; set; }
    /// <summary>Percent, 0 to 100.</summary>
    public double ClickRate { get; set; }
    /// <summary>Wall-clock time, stored and returned unchanged.</summary>
    public DateTime? ScheduledAt { get; set; }
    public DateTime? CompletedAt { get; set; }
}

public class EmailCampaignListResponse
{
    public List<EmailCampaign>? Campaigns { get; set; }
}

public class EmailCampaignStats
{
    public int TotalCampaigns { get; set; }
    public int TotalEmailsSent { get; set; }
    public double AverageOpenRate { get; set; }
    public double AverageClickRate { get; set; }
}
