using System;
using System.Collections.Generic;
using System.IO;
using KMDataBase;

namespace LanleVan.ProjectInfo.Model
{
    /// <summary>One line of the booklet's general form table.</summary>
    public sealed class BookletRow
    {
        /// <summary>Initializes a new instance of the <see cref="BookletRow"/> class.</summary>
        public BookletRow(string label, string value, string key)
        {
            Label = label;
            Value = value;
            Key = key;
        }

        /// <summary>Label.</summary>
        public string Label { get; }

        /// <summary>Value.</summary>
        public string Value { get; }

        /// <summary>Null for user rows and for keys that are not window fields.</summary>
        public string Key { get; }
    }

    /// <summary>
    /// The first page of the booklet as pure data: the title lines, the chosen image and the
    /// "label : value" table. Built off KMData.
    /// </summary>
    public sealed class BookletPage
    {
        public const string TitlePrefix = "دفترچه محاسبات";
        public const string ClientPrefix = "کارفرما ";
        public const string ConsultantPrefix = "مشاور/محاسب ";
        public const string Heading = "مشخصات کلی پروژه";
        public const string HeadingBullet = "◀";
        public const string ParameterHeader = "پارامتر";
        public const string ValueHeader = "مقدار";
        public const string ScalingCoefficientV5 = "1.0 (ویرایش 5: بدون ضریب کاهش)";

        /// <summary>Initializes a new instance of the <see cref="BookletPage"/> class.</summary>
        private BookletPage(string title, string client, string consultant, string imagePath, IReadOnlyList<BookletRow> rows)
        {
            Title = title;
            Client = client;
            Consultant = consultant;
            ImagePath = imagePath;
            Rows = rows;
        }

        /// <summary>First title line.</summary>
        public string Title { get; }

        /// <summary>Second title line: the client.</summary>
        public string Client { get; }

        /// <summary>Third title line: the consultant.</summary>
        public string Consultant { get; }

        /// <summary>Image of the building; null when none is set or the file is missing.</summary>
        public string ImagePath { get; }

        /// <summary>Table rows: the printed project-info rows, then the printed user rows.</summary>
        public IReadOnlyList<BookletRow> Rows { get; }

        /// <summary>
        /// The booklet page built from the store. Each project-info cell goes through
        /// <see cref="PrintedValue"/>.
        /// </summary>
        /// <param name="store">The saved project info.</param>
        /// <param name="imagePath">The chosen building image, checked on disk.</param>
        /// <param name="isWindowKey">Which objects are project-info fields.</param>
        public static BookletPage From(KMData store, string imagePath, Func<string, bool> isWindowKey = null)
        {
            // Each title line is its prefix, " : " and the saved value, trimmed of spaces, tabs
            // and line breaks; a missing key leaves only the prefix and the colon.
            var title = Printed(TitlePrefix + " : " + ValueOf(store, "ProjectNameTbx"));
            var client = Printed(ClientPrefix + " : " + ValueOf(store, "KarfarmaTbx"));
            var consultant = Printed(ConsultantPrefix + " : " + ValueOf(store, "MoshaverTxb"));
            var rows = new List<BookletRow>();
            if (store.ListOfObjects != null)
            {
                // Rows keep store order, and only objects flagged for print appear; a row carries
                // its key only when a key test is given and it accepts the name.
                foreach (var o in store.ListOfObjects) if (o.IsOnPrint) rows.Add(new BookletRow(
                    (o.LableName ?? "").Trim(), PrintedValue(store, o.Name, o.value ?? "").Trim(),
                    isWindowKey != null && o.Name != null && isWindowKey(o.Name) ? o.Name : null));
            }
            if (store.ListOfUserObjects != null)
            {
                // User rows print their saved value as is and never carry a key, so they are never
                // treated as window fields.
                foreach (var o in store.ListOfUserObjects) if (o.IsOnPrint) rows.Add(new BookletRow(
                    (o.LableName ?? "").Trim(), (o.value ?? "").Trim(), null));
            }
            // A path that is blank or names no existing file yields no image rather than a broken
            // one.
            var valid = !string.IsNullOrWhiteSpace(imagePath) && File.Exists(imagePath);
            return new BookletPage(title, client, consultant, valid ? imagePath : null, rows);
        }

        /// <summary>
        /// The value a row of the booklet prints. The two lateral factors print
        /// <see cref="ScalingCoefficientV5"/> under Edition 5 and for an unknown edition, and their saved
        /// value under Edition 4; every other row prints its saved value.
        /// </summary>
        public static string PrintedValue(KMData store, string name, string value)
        {
            // Only the two lateral-factor boxes depend on the edition; every other row returns its
            // value untouched.
            if (name != "HampXComboBox" && name != "HampYComboBox")
                return value;
            var edition = ValueOf(store, "Eq2800RevisionNoCbx");
            // The edition text is matched with both Latin and Persian digits, since either may be
            // saved.
            if (edition.Contains("ویرایش 5") || edition.Contains("ویرایش ۵")) return ScalingCoefficientV5;
            if (edition.Contains("ویرایش 4") || edition.Contains("ویرایش ۴")) return value;
            // An edition that names neither 4 nor 5 prints like Edition 5.
            return ScalingCoefficientV5;
        }

        private static string Printed(string line) => line.Trim(XmlSpace);

        // An absent key, or one without a value, reads as empty.
        private static string ValueOf(KMData store, string key)
        {
            // With no object list the lookup is skipped entirely and the key reads as empty.
            var obj = store.ListOfObjects == null ? null : store.FIND(key);
            return obj?.value ?? "";
        }

        private static readonly char[] XmlSpace = { ' ', '\t', '\r', '\n' };
    }
}
