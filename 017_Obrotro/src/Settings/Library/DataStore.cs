using System;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace Obrotro.Settings.Library
{
    /// <summary>
    /// Where the Desktop Viewer's settings are kept: the registry, or the config file that an
    /// administrator names (GlobalConfigFilePath / ConfigFilePath). A null uniqueId addresses the
    /// global settings, otherwise the settings of that desktop. A store opened read-only ignores
    /// writes; Commit saves what a writable store was given.
    /// </summary>
    internal abstract class DataStore
    {
        public static DataStore Create(string uniqueId, string configFilePath, bool writable)
        {
            return string.IsNullOrEmpty(configFilePath)
                ? new RegistryDataStore(uniqueId, writable)
                : new ConfigFileDataStore(uniqueId, configFilePath, writable);
        }

        /// <summary>
        /// Gets the stored value as it is kept (text or number), or null when it is absent.
        /// </summary>
        public abstract object GetSetting(string name);

        /// <summary>
        /// Gets the stored value converted to <paramref name="type"/> (bool, int, Rectangle or Size),
        /// or null when it is absent or cannot be read as that type.
        /// </summary>
        public object GetSetting(string name, Type type)
        {
            object raw = GetSetting(name);
            if (raw == null)
            {
                return null;
            }

            string text = Convert.ToString(raw, CultureInfo.InvariantCulture).Trim();
            if (type == typeof(bool))
            {
                if (bool.TryParse(text, out bool b)) return b;
                return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n != 0 : null;
            }

            if (type == typeof(int))
            {
                return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : null;
            }

            int[] parts = ParseNumbers(text);
            if (type == typeof(Rectangle))
            {
                return parts?.Length == 4 ? new Rectangle(parts[0], parts[1], parts[2], parts[3]) : null;
            }

            if (type == typeof(Size))
            {
                return parts?.Length == 2 ? new Size(parts[0], parts[1]) : null;
            }

            return raw;
        }

        /// <summary>
        /// Sets a value: bool and int are kept as numbers, a Rectangle as "x,y,width,height", a Size
        /// as "width,height", anything else as text.
        /// </summary>
        public abstract void SetSetting(string name, object value);

        public abstract void Commit();

        protected static string ToText(object value)
        {
            switch (value)
            {
                case Rectangle r:
                    return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", r.X, r.Y, r.Width, r.Height);
                case Size s:
                    return string.Format(CultureInfo.InvariantCulture, "{0},{1}", s.Width, s.Height);
                case bool b:
                    return b ? "1" : "0";
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static int[] ParseNumbers(string text)
        {
            string[] items = text.Split(',');
            var numbers = new int[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                if (!int.TryParse(items[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out numbers[i]))
                {
                    return null;
                }
            }

            return numbers;
        }
    }
}
