using System;
using System.Collections.Generic;

namespace LanleVan.ModernMenu.Model
{
    /// <summary>
    /// The command tree behind both the classic bar and the modern strip: sections of nodes,
    /// and one handler per command id. Both bars read it and send every click to
    /// <see cref="Invoke"/>, so the same handler runs whichever bar was clicked.
    /// </summary>
    public sealed class MenuModel
    {
        private readonly List<MenuSection> _sections = new List<MenuSection>();
        private readonly Dictionary<string, Action> _handlers = new Dictionary<string, Action>(StringComparer.Ordinal);

        /// <summary>Adds a section after the ones already there.</summary>
        public void Add(MenuSection section)
        {
            _sections.Add(section ?? throw new ArgumentNullException("section"));
        }

        /// <summary>Sets the handler <see cref="Invoke"/> runs for the command <paramref name="id"/>.</summary>
        public void Handle(string id, Action handler)
        {
            _handlers[id] = handler ?? throw new ArgumentNullException("handler");
        }

        /// <summary>The sections as they are now; a section added later is not in a list already read.</summary>
        public IReadOnlyList<MenuSection> Read()
        {
            return _sections.ToArray();
        }

        /// <summary>The children of the node <paramref name="id"/>, in any section; empty for an unknown id.</summary>
        public IReadOnlyList<MenuNode> Children(string id)
        {
            foreach (MenuSection s in _sections)
            {
                MenuNode n = Find(s.Items, id);
                if (n != null) return n.Children;
            }
            return new MenuNode[0];
        }

        /// <summary>Runs the handler of the command <paramref name="id"/>. Its exceptions reach the caller.</summary>
        /// <exception cref="KeyNotFoundException">No handler was set for the id.</exception>
        public void Invoke(string id)
        {
            Action handler;
            if (id == null || !_handlers.TryGetValue(id, out handler))
                throw new KeyNotFoundException("no menu command '" + id + "'");
            handler();
        }

        private static MenuNode Find(IReadOnlyList<MenuNode> nodes, string id)
        {
            foreach (MenuNode n in nodes)
            {
                if (n.Id == id) return n;
                MenuNode inner = Find(n.Children, id);
                if (inner != null) return inner;
            }
            return null;
        }
    }
}
