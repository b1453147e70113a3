using System.Configuration;

namespace SLICE_FirmwareUpdater.Properties
{
    internal sealed partial class Settings
    {
        /// <summary>
        /// Mono saves a value only when it was assigned, not when a collection was changed in
        /// place (as the host list is), so each value is assigned again before saving.
        /// </summary>
        public override void Save()
        {
            foreach (SettingsPropertyValue value in PropertyValues)
                value.PropertyValue = value.PropertyValue;
            base.Save();
        }
    }
}
