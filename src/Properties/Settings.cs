using System.Configuration;

namespace RotatePart.Properties
{
    /// <summary>
    /// User settings kept between sessions: how often the rotation window was opened, and where it
    /// was last closed (NaN until then, which leaves the placement to WPF).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int UsageCount
        {
            get { return (int)this[nameof(UsageCount)]; }
            set { this[nameof(UsageCount)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("NaN")]
        public double WindowPositionLeft
        {
            get { return (double)this[nameof(WindowPositionLeft)]; }
            set { this[nameof(WindowPositionLeft)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("NaN")]
        public double WindowPositionTop
        {
            get { return (double)this[nameof(WindowPositionTop)]; }
            set { this[nameof(WindowPositionTop)] = value; }
        }
    }
}
