using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace LanleVan.ProjectInfo.Layout
{
    /// <summary>
    /// The page's structure, as read from the embedded layout.json.
    /// </summary>
    public sealed class WindowLayout
    {
        /// <summary>
        /// Every field key the layout places, the edition's first.
        /// </summary>
        public IEnumerable<string> Keys()
        {
            // The edition key comes first, then for each card its fields, its X/Y pairs and its
            // derived fields.
            yield return Edition.Key;
            foreach (var section in Sections)
            {
                foreach (var card in section.Cards)
                {
                    foreach (var f in card.Fields)
                    {
                        yield return f.Key;
                    }
                    foreach (var row in card.Rows)
                    {
                        yield return row.X;
                        yield return row.Y;
                    }
                    foreach (var f in card.Derived)
                    {
                        yield return f.Key;
                    }
                }
            }
        }

        /// <summary>The layout label of a key; the key itself when absent.</summary>
        public string LabelOf(string key)
        {
            if (key == Edition.Key)
            {
                return Edition.Label;
            }
            // Cards are searched in order and the first match wins; a key shared by several cards
            // takes the earliest label.
            foreach (var card in Sections.SelectMany(s => s.Cards))
            {
                var field = card.Fields.Concat(card.Derived).FirstOrDefault(f => f.Key == key);
                if (field != null)
                {
                    return field.Label;
                }
                var row = card.Rows.FirstOrDefault(r => r.X == key || r.Y == key);
                if (row != null)
                {
                    // X/Y rows give their label followed by the direction, such as "label در
                    // امتداد X".
                    return row.Label + (row.X == key ? " در امتداد X" : " در امتداد Y");
                }
            }
            return key;
        }

        /// <summary>
        /// The embedded layout.
        /// </summary>
        public static WindowLayout Load()
        {
            using (var stream = typeof(WindowLayout).Assembly
                .GetManifestResourceStream("LanleVan.ProjectInfo.layout.json"))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("the embedded layout.json is missing");
                }
                using (var reader = new StreamReader(stream))
                {
                    // Empty JSON deserializes to null and is refused; missing properties keep the
                    // defaults given below.
                    return JsonConvert.DeserializeObject<WindowLayout>(reader.ReadToEnd())
                        ?? throw new InvalidOperationException("layout.json is empty");
                }
            }
        }

        /// <summary>The edition row.</summary>
        public EditionLayout Edition { get; set; } = new EditionLayout();

        /// <summary>Sections, in menu order.</summary>
        public List<SectionLayout> Sections { get; set; } = new List<SectionLayout>();
    }

    /// <summary>The edition row: the field's key and its label.</summary>
    public sealed class EditionLayout
    {
        public string Key { get; set; } = "";
        public string Label { get; set; } = "";
    }

    /// <summary>One section of the menu.</summary>
    public sealed class SectionLayout
    {
        public string Id { get; set; } = "";
        public string Title { get; set; } = "";

        /// <summary>Icon name.</summary>
        public string Icon { get; set; } = "";

        /// <summary>The section's cards, in display order.</summary>
        public List<CardLayout> Cards { get; set; } = new List<CardLayout>();

        /// <summary>Whether the section shows the user rows table.</summary>
        public bool UserRows { get; set; }

        /// <summary>Whether the section shows the attachments.</summary>
        public bool Attachments { get; set; }
    }

    /// <summary>
    /// One content panel.
    /// </summary>
    public sealed class CardLayout
    {
        public string Title { get; set; } = "";

        /// <summary>
        /// Keys the card needs; an empty one is marked missing while the card is shown.
        /// </summary>
        public List<string> Need { get; set; } = new List<string>();

        public List<FieldLayout> Fields { get; set; } = new List<FieldLayout>();
        public List<FieldLayout> Derived { get; set; } = new List<FieldLayout>();

        /// <summary>The X/Y rows of the card.</summary>
        public List<MatrixRowLayout> Rows { get; set; } = new List<MatrixRowLayout>();

        /// <summary>The edition the card belongs to, if any.</summary>
        public string Edition { get; set; }

        public bool Matrix { get; set; }

        /// <summary>The card's action button.</summary>
        public ActionLayout Action { get; set; }

        public bool Stack { get; set; }
    }

    /// <summary>
    /// One labelled field of a card.
    /// </summary>
    public sealed class FieldLayout
    {
        public string Key { get; set; } = "";
        public string Label { get; set; } = "";

        public bool Map { get; set; }

        public bool Wide { get; set; }

        public bool Ltr { get; set; }

        public string Style { get; set; }

        public string Etabs { get; set; }

        public string Unit { get; set; }

        public string Picker { get; set; }

        public bool Multiline { get; set; }
    }

    /// <summary>
    /// One X/Y row of a card.
    /// </summary>
    public sealed class MatrixRowLayout
    {
        public string Label { get; set; } = "";
        public string X { get; set; } = "";
        public string Y { get; set; } = "";

        public string Style { get; set; }

        public string Unit { get; set; }

        public bool Period { get; set; }
    }

    /// <summary>
    /// A card's action button: its label and hint.
    /// </summary>
    public sealed class ActionLayout
    {
        public string Label { get; set; } = "";
        public string Hint { get; set; } = "";
    }
}
