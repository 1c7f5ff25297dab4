using System;
using System.Collections.Generic;

namespace LanleVan.SettingsCenter.Model
{
    /// <summary>SettingDef: one setting's definition (key, kind, store type, default,
    /// page, tier, effect, range, choices and length limit), shared by every dialog.</summary>
    public sealed class SettingDef
    {
        public SettingDef(string key, SettingKind kind, Type storeType, object uiDefault, string page, Tier tier, Effect effect)
        {
            Key = key ?? throw new ArgumentNullException(nameof(key));
            Kind = kind;
            StoreType = storeType ?? throw new ArgumentNullException(nameof(storeType));
            // Null defaults are refused, so UiDefault always gives a typed value.
            UiDefault = uiDefault ?? throw new ArgumentNullException(nameof(uiDefault));
            Page = page ?? throw new ArgumentNullException(nameof(page));
            Tier = tier;
            Effect = effect;
        }

        public string Key { get; }
        public SettingKind Kind { get; }
        public Type StoreType { get; }
        /// <summary>The UI default.</summary>
        public object UiDefault { get; }
        public string Page { get; }
        public Tier Tier { get; }
        public Effect Effect { get; }

        /// <summary>
        /// The range defaults to unbounded until set.
        /// </summary>
        public double Min { get; set; } = double.MinValue;
        public double Max { get; set; } = double.MaxValue;
        public IReadOnlyList<string> Choices { get; set; } = Array.Empty<string>();

        /// <summary>
        /// The default limit means no length limit.
        /// </summary>
        public int MaxLength { get; set; } = int.MaxValue;

        /// <summary>A tier-B key.</summary>
        public bool IsNewKey => Tier == Tier.B;

        /// <summary>True for the menu style setting.</summary>
        public bool AppliedByLauncher => Kind == SettingKind.MenuStyle;

        public override string ToString() => Key;
    }
}
