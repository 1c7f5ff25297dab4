/*
 * Holds one project-info field's editable state, built from its schema spec and item list; Select
 * keeps the selected index and the shown text in step.
 */
using System.Collections.Generic;
using System.Linq;
using LanleVan.ProjectInfo.Schema;

namespace LanleVan.ProjectInfo.Model
{
    /// <summary>The state of one project-info field: text, selection, check, print flag and list items.</summary>
    public sealed class FieldState
    {
        internal FieldState(FieldSpec spec, IReadOnlyList<string> items)
        {
            Spec = spec;
            // Copied with ToList, so adding or removing items here leaves the caller's list
            // untouched.
            Items = items.ToList();
            NumberValue = spec.DesignerValue;
        }

        public string Text { get; set; } = "";

        public int SelectedIndex { get; internal set; } = -1;

        public FieldSpec Spec { get; }

        public bool Checked { get; set; }

        public bool Print { get; set; }

        public List<string> Items { get; }

        public decimal NumberValue { get; internal set; }

        internal void Select(int index)
        {
            SelectedIndex = index;
            // Index -1 clears the text; an index past the end throws.
            Text = index >= 0 ? Items[index] : "";
        }
    }
}
