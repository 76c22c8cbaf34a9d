/*
 * Gift card and email campaign calls, each a one-line wrapper that picks a shared request helper
 * by how it should fail. Reads that give null on failure use TryGetAsync, writes that return the
 * saved entity use TrySendAsync, and writes that only report success use TrySendOkAsync. Only the
 * campaign list goes through SendAsync, so an error reaches the page instead of becoming an empty
 * result. State changes such as send, pause, resume and cancel post no body and rely on the id in
 * the path.
 */
using MelnoLia.Commerce.Admin.Models;

namespace MelnoLia.Commerce.Admin.Services;

/// <summary>Marketing: gift cards and email campaigns.</summary>
public partial class CommerceApiClient
{
    public Task<List<GiftCard>> GetGiftCardsAsync() => GetListAsync<GiftCard>("api/giftcards");

    public Task<GiftCardStats?> GetGiftCardStatsAsync() => TryGetAsync<GiftCardStats>("api/giftcards/stats");

    public Task<GiftCard?> GetGiftCardAsync(Guid id) => TryGetAsync<GiftCard>($"api/giftcards/{id}");

    public Task<GiftCard?> CreateGiftCardAsync(CreateGiftCardRequest request) =>
        TrySendAsync<GiftCard>(HttpMethod.Post, "api/giftcards", request);

    public Task<bool> DeactivateGiftCardAsync(Guid id, string reason) =>
        TrySendOkAsync(HttpMethod.Post, $"api/giftcards/{id}/deactivate", new { reason });

    public Task<bool> ReactivateGiftCardAsync(Guid id) => TrySendOkAsync(HttpMethod.Post, $"api/giftcards/{id}/reactivate");

    /// <summary>Throws on failure, so the page can tell a failed load from an empty list.</summary>
    public Task<EmailCampaignListResponse?> GetEmailCampaignsAsync(string? status, string? search, int page, int pageSize) =>
        SendAsync<EmailCampaignListResponse>(HttpMethod.Get,
            $"api/email-campaigns?status={Uri.EscapeDataString(status ?? "")}&search={Uri.EscapeDataString(search ?? "")}&page={page}&pageSize={pageSize}");

    public Task<EmailCampaignStats?> GetEmailCampaignStatsAsync() => TryGetAsync<EmailCampaignStats>("api/email-campaigns/stats");

    public Task<EmailCampaign?> GetEmailCampaignAsync(Guid id) => TryGetAsync<EmailCampaign>($"api/email-campaigns/{id}");

    public Task<EmailCampaign?> CreateEmailCampaignAsync(EmailCampaign campaign) =>
        TrySendAsync<EmailCampaign>(HttpMethod.Post, "api/email-campaigns", campaign);

    public Task<EmailCampaign?> UpdateEmailCampaignAsync(Guid id, EmailCampaign campaign) =>
        TrySendAsync<EmailCampaign>(HttpMethod.Put, $"api/email-campaigns/{id}", campaign);

    public Task<bool> SendEmailCampaignAsync(Guid id) => TrySendOkAsync(HttpMethod.Post, $"api/email-campaigns/{id}/send");

    /// <summary>The time is wall-clock time and goes out without an offset.</summary>
    public Task<bool> ScheduleEmailCampaignAsync(Guid id, DateTime scheduledAt) =>
        TrySendOkAsync(HttpMethod.Post, $"api/email-campaigns/{id}/schedule",
            new { scheduledAt = DateTime.SpecifyKind(scheduledAt, DateTimeKind.Unspecified) });

    public Task<bool> PauseEmailCampaignAsync(Guid id) => TrySendOkAsync(HttpMethod.Post, $"api/email-campaigns/{id}/pause");

    public Task<bool> ResumeEmailCampaignAsync(Guid id) => TrySendOkAsync(HttpMethod.Post, $"api/email-campaigns/{id}/resume");

    public Task<bool> CancelEmailCampaignAsync(Guid id) => TrySendOkAsync(HttpMethod.Post, $"api/email-campaigns/{id}/cancel");

    public Task<EmailCampaign?> DuplicateEmailCampaignAsync(Guid id) =>
        TrySendAsync<EmailCampaign>(HttpMethod.Post, $"api/email-campaigns/{id}/duplicate");

    public Task<bool> DeleteEmailCampaignAsync(Guid id) => TrySendOkAsync(HttpMethod.Delete, $"api/email-campaigns/{id}");
}
