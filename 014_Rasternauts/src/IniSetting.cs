/*
 * Keeps one named setting as a string current value beside a default, with a flag for whether it
 * is written out. Reads parse the current value with the invariant culture, falling back to the
 * default and then to zero. Writes store the value back as text. Reset restores both the value and
 * the save flag, and Save emits a name = value line only when the flag is set.
 */
using System.Globalization;
using System.IO;

namespace Rasternauts
{
    public class IniSetting
    {
        private const string TrueValue = "true";
        private const string FalseValue = "false";

        private string _Name;
        private string _Value;
        private string _DefaultValue;
        private bool _Save;
        private bool _DefaultSave;

        public IniSetting(string name, string defaultValue, bool save = true)
        {
            _Name = name;
            _Value = _DefaultValue = defaultValue;
            _Save = _DefaultSave = save;
        }

        public string ReadString()
        {
            return _Value;
        }

        public int ReadInt()
        {
            int value;
            // E.g. a value of "abc" with default "5" returns 5; if neither parses, the result is
            // 0.
            if (int.TryParse(_Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            if (int.TryParse(_DefaultValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return 0;
        }

        public float ReadFloat()
        {
            float value;
            // The invariant culture means "1.5" parses as one and a half whatever the system
            // locale.
            if (float.TryParse(_Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            if (float.TryParse(_DefaultValue, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return 0.0f;
        }

        public bool ReadBool()
        {
            // A case-insensitive match against "true": "TRUE" gives true, while "1", "yes" or
            // anything else gives false. Unlike the numeric reads, there is no fallback to the
            // default.
            return _Value.ToLowerInvariant() == TrueValue;
        }

        public void WriteValue(string value)
        {
            _Value = value;
        }

        public void WriteValue(int value)
        {
            _Value = value.ToString();
        }

        public void WriteValue(float value)
        {
            // Written with the invariant culture, the same culture ReadFloat parses with, so the
            // value reads back unchanged.
            _Value = value.ToString(CultureInfo.InvariantCulture);
        }

        public void WriteValue(bool value)
        {
            if (value)
            {
                _Value = TrueValue;
            }
            else
            {
                _Value = FalseValue;
            }
        }

        public string ReadDefaultString()
        {
            return _DefaultValue;
        }

        public int ReadDefaultInt()
        {
            int value;
            if (int.TryParse(_DefaultValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return 0;
        }

        public float ReadDefaultFloat()
        {
            float value;
            if (float.TryParse(_DefaultValue, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return 0.0f;
        }

        public bool ReadDefaultBool()
        {
            return _DefaultValue.ToLowerInvariant() == TrueValue;
        }

        public void Reset()
        {
            _Value = _DefaultValue;
            _Save = _DefaultSave;
        }

        public void Save(StreamWriter stream)
        {
            if (_Save)
            {
                // Writes a line such as "Volume = 0.5".
                stream.WriteLine("{0} = {1}", _Name, _Value);
            }
        }

        public void SetSave(bool save)
        {
            _Save = save;
        }
    }
}
