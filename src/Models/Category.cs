/*
 * Category record that the catalog client lists, reads, creates and updates; ParentId, when set,
 * holds another category's Id.
 */
namespace MelnoLia.Commerce.Admin.Models;

public class Category
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string? Slug { get; set; }
    public string? Description { get; set; }
    public string? ImageUrl { get; set; }
    public string? MetaTitle { get; set; }
    public string? MetaDescription { get; set; }
    public Guid? ParentId { get; set; }
    public int SortOrder { get; set; }
    public bool IsActive { get; set; }
}
