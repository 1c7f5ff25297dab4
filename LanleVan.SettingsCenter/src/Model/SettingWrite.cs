using System;

namespace LanleVan.SettingsCenter.Model
{
    /// <summary>One value OK wrote: the dialog's key, the store's key and the value in store form.</summary>
    public sealed class SettingWrite
    {
        public SettingWrite(string rowKey, string storeKey, object value)
        {
            RowKey = rowKey;
            StoreKey = storeKey;
            Value = value;
        }

        /// <summary>The catalogue key the write belongs to (the palette gives several writes).</summary>
        public string RowKey { get; }
        public string StoreKey { get; }
        public object Value { get; }

        public override string ToString() => StoreKey + " = " + Value;
    }

    /// <summary>OK could not write; every write before it was undone and nothing was saved.</summary>
    public sealed class SettingsApplyException : Exception
    {
        public SettingsApplyException(SettingWrite write, Exception inner)
            : base((write == null ? "saving the settings" : "writing " + write.StoreKey) + " failed: " + inner.Message, inner)
        {
            Write = write;
        }

        /// <summary>The write that failed, or null when saving failed.</summary>
        public SettingWrite Write { get; }
    }
}
