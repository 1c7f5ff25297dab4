using System.Collections.Generic;

namespace LanleVan.ModernMenu.Model
{
    /// <summary>One top-level entry of the bar: its caption and its rows. Section 0 is the brand entry.</summary>
    public sealed class MenuSection
    {
        public MenuSection(string id, string text, IReadOnlyList<MenuNode> items)
        {
            Id = id;
            Text = text ?? "";
            Items = items ?? new MenuNode[0];
        }

        public string Id { get; }
        public string Text { get; }
        public IReadOnlyList<MenuNode> Items { get; }
    }
}
