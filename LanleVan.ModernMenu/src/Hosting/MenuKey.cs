namespace LanleVan.ModernMenu.Hosting
{
    /// <summary>The keys an open menu answers to.</summary>
    public enum MenuKey { Escape, Up, Down, Left, Right, Enter }
}
