using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace LanleVan.SettingsCenter.Model
{
    /// <summary>
    /// One opening of the dialog: every catalogue setting read once from the store, edited as
    /// pending values against the stored ones, and written back on <see cref="Apply"/>, all or
    /// nothing, with one save.
    /// </summary>
    public sealed class SettingsSession
    {
        private readonly ISettingsStore store;
        private readonly Dictionary<string, object> stored = new Dictionary<string, object>(StringComparer.Ordinal);
        private readonly Dictionary<string, object> pending = new Dictionary<string, object>(StringComparer.Ordinal);

        public SettingsSession(ISettingsStore store)
        {
            this.store = store ?? throw new ArgumentNullException(nameof(store));
            foreach (var def in SettingsCatalog.All)
                stored[def.Key] = Load(def);
            Revert();
        }

        /// <summary>The pending value, in the dialog's form.</summary>
        public object Get(string key) => pending[key];

        /// <summary>The value on disk, in the dialog's form.</summary>
        public object Stored(string key) => stored[key];

        public void Set(string key, object value)
        {
            if (!pending.ContainsKey(key))
                throw new KeyNotFoundException("no setting " + key);
            pending[key] = value;
        }

        public bool IsChanged(string key) => !Equals(pending[key], stored[key]);

        /// <summary>Every setting of the page back to its default; nothing is saved until Apply.</summary>
        public void ResetPage(string pageId)
        {
            foreach (var def in SettingsCatalog.All.Where(d => d.Page == pageId))
                pending[def.Key] = def.UiDefault;
        }

        public void ResetAll()
        {
            foreach (var def in SettingsCatalog.All)
                pending[def.Key] = def.UiDefault;
        }

        /// <summary>Drops every pending edit.</summary>
        public void Revert()
        {
            foreach (var kv in stored)
                pending[kv.Key] = kv.Value;
        }

        /// <summary>The new menu style when OK would change it (true = modern), else null.</summary>
        public bool? MenuStyleChange => IsChanged("ModernMenu") ? (bool?)(bool)pending["ModernMenu"] : null;

        /// <summary>
        /// Writes every changed store key and saves once. On a refused write or a failed save
        /// the keys written so far get their former values back and nothing is saved.
        /// </summary>
        public IReadOnlyList<SettingWrite> Apply()
        {
            var writes = new List<SettingWrite>();
            var undo = new List<SettingWrite>();
            foreach (var def in SettingsCatalog.All.Where(d => IsChanged(d.Key)))
            {
                var before = ToStore(def, stored[def.Key]);
                // A key the store lacks is written too, so a setting over several keys is stored whole.
                foreach (var kv in ToStore(def, pending[def.Key]))
                    if (!Equals(kv.Value, before[kv.Key]) || !store.Contains(kv.Key))
                    {
                        writes.Add(new SettingWrite(def.Key, kv.Key, kv.Value));
                        // The undo puts back what the store held, or the stored value where it held nothing.
                        undo.Add(new SettingWrite(def.Key, kv.Key, store.Contains(kv.Key) ? store.Get(kv.Key) : before[kv.Key]));
                    }
            }
            int done = 0;
            try
            {
                for (; done < writes.Count; done++)
                    store.Set(writes[done].StoreKey, writes[done].Value);
                store.Save();
            }
            catch (Exception ex)
            {
                for (int i = done - 1; i >= 0; i--)
                    store.Set(undo[i].StoreKey, undo[i].Value);
                throw new SettingsApplyException(done < writes.Count ? writes[done] : null, ex);
            }
            foreach (var kv in pending)
                stored[kv.Key] = kv.Value;
            return writes;
        }

        // ------------------------------------------------------ store form <-> dialog form

        /// <summary>The dialog's value of one setting; a key the store lacks, or cannot read, is the default.</summary>
        private object Load(SettingDef def)
        {
            if (def.Kind == SettingKind.Palette)
                return LoadPalette(def);
            if (!store.Contains(def.Key))
                return def.UiDefault;
            object raw = store.Get(def.Key);
            try
            {
                switch (def.Kind)
                {
                    case SettingKind.Bool:
                    case SettingKind.MenuStyle:
                        return Convert.ToBoolean(raw, CultureInfo.InvariantCulture);
                    case SettingKind.InvertedBool:
                        return !Convert.ToBoolean(raw, CultureInfo.InvariantCulture);
                    case SettingKind.Minutes:
                    case SettingKind.Int:
                        return Convert.ToInt32(raw, CultureInfo.InvariantCulture);
                    case SettingKind.Double:
                        return Convert.ToDouble(raw, CultureInfo.InvariantCulture);
                    case SettingKind.Hex:
                    case SettingKind.ColourRgb:
                        return (raw is Color c ? ColourHex.FromColor(c) : ColourHex.Normalise(raw as string)) ?? def.UiDefault;
                    default:
                        // A choice the catalogue does not list (an older or edited file) is the default too.
                        return raw is string text && (def.Choices.Count == 0 || def.Choices.Contains(text)) ? text : def.UiDefault;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return def.UiDefault;
            }
        }

        /// <summary>The stored shades as a palette, Custom when they are the custom five, else Mixed.</summary>
        private PaletteValue LoadPalette(SettingDef def)
        {
            var fallback = (PaletteValue)def.UiDefault;
            var shades = ReadCodes(SettingsCatalog.ShadeKeys);
            var custom = ReadCodes(SettingsCatalog.CustomShadeKeys) ?? fallback.CustomCodes;
            if (shades == null)
                return new PaletteValue(fallback.Choice, custom);
            var match = Palettes.Match(shades);
            return match != null ? new PaletteValue(match.Id, custom)
                : shades.SequenceEqual(custom) ? new PaletteValue(PaletteValue.Custom, custom)
                : new PaletteValue(PaletteValue.Mixed, custom, shades);
        }

        private IReadOnlyList<string> ReadCodes(IReadOnlyList<string> keys)
        {
            var codes = keys.Select(k => store.Contains(k) ? ColourHex.Normalise(store.Get(k) as string) : null).ToArray();
            return codes.All(c => c != null) ? codes : null;
        }

        /// <summary>The store keys and values one setting's dialog value writes.</summary>
        private static Dictionary<string, object> ToStore(SettingDef def, object value)
        {
            var result = new Dictionary<string, object>(StringComparer.Ordinal);
            switch (def.Kind)
            {
                case SettingKind.Palette:
                    var p = (PaletteValue)value;
                    for (int i = 0; i < 5; i++)
                    {
                        result[SettingsCatalog.ShadeKeys[i]] = p.Effective[i];
                        result[SettingsCatalog.CustomShadeKeys[i]] = p.CustomCodes[i];
                    }
                    break;
                case SettingKind.InvertedBool:
                    result[def.Key] = !(bool)value;
                    break;
                case SettingKind.ColourRgb:
                    result[def.Key] = ColourHex.ToColor((string)value);
                    break;
                default:
                    result[def.Key] = value;
                    break;
            }
            return result;
        }
    }
}
