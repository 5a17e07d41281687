// Stand-in for the outside library CalroVex.CommonComponents.General (not available): a scalar of a pool, which
// holds one value (or a list of values) of its storage type and reports each change to its bucket.
using System;
using System.Collections.Generic;
using System.Globalization;
using CalroVex.CommonComponents.Variables;

namespace CalroVex.CommonComponents.General
{
    public class Scalar
    {
        private readonly ScalarDefinition _definition;
        private readonly List<object> _values = new List<object>();
        private bool _visible;

        internal Scalar(ScalarDefinition definition, ScalarBucket bucket)
        {
            _definition = definition;
            Bucket = bucket;
            _visible = definition.Visible;
            if (!definition.IsList)
            {
                _values.Add(DefaultElement());
            }
        }

        internal ScalarBucket Bucket { get; set; }

        public Guid Id { get { return _definition.Id; } }
        public Guid VariableId { get { return _definition.VariableId; } }
        public Guid RangeId { get { return _definition.RangeId; } }
        public ValueStorageType StorageType { get { return _definition.StorageType; } }
        public bool IsList { get { return _definition.IsList; } }
        public bool HasRange { get { return RangeId != Guid.Empty; } }
        public bool HasVariable { get { return VariableId != Guid.Empty; } }
        public bool Editable { get { return _definition.Editable; } }
        public string DisplayableName { get { return _definition.DisplayableName; } }

        /// <summary>Numeric: integer and floating-point storage (not Bool, Enumeration or serial numbers).</summary>
        public bool IsNumeric
        {
            get
            {
                switch (StorageType)
                {
                    case ValueStorageType.Byte:
                    case ValueStorageType.Short:
                    case ValueStorageType.UShort:
                    case ValueStorageType.Int:
                    case ValueStorageType.UInt:
                    case ValueStorageType.Long:
                    case ValueStorageType.ULong:
                    case ValueStorageType.Float:
                    case ValueStorageType.Double:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>Shown in lists; setting it raises ScalarVisibilityChangedInPoolEventArgs.</summary>
        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    Report(new ScalarVisibilityChangedInPoolEventArgs(Id));
                }
            }
        }

        public bool IsDisplayable { get { return Visible; } }

        /// <summary>Units of the scalar's variable as registered (no preferences applied).</summary>
        public string DisplayableUnits
        {
            get
            {
                Variable variable = HasVariable ? VariablesManager.Instance.FindVariable(VariableId) : null;
                return variable != null ? variable.Units : string.Empty;
            }
        }

        /// <summary>Number of values; growing adds default values, shrinking raises ScalarArrayDiminishedEventArgs.</summary>
        public int Count
        {
            get { lock (_values) { return _values.Count; } }
            set
            {
                int newCount = Math.Max(0, value);
                int oldCount;
                lock (_values)
                {
                    oldCount = _values.Count;
                    while (_values.Count < newCount)
                    {
                        _values.Add(DefaultElement());
                    }
                    if (_values.Count > newCount)
                    {
                        _values.RemoveRange(newCount, _values.Count - newCount);
                    }
                }
                if (newCount < oldCount)
                {
                    Report(new ScalarArrayDiminishedEventArgs(Id));
                }
                else if (newCount > oldCount)
                {
                    Report(new ScalarChangedEventArgs(Id));
                }
            }
        }

        #region Getters

        public double GetNumericValue() { return GetDouble(0); }

        public double GetDouble(int index = 0) { return ToDouble(Get(index)); }
        public float GetFloat() { return (float)GetDouble(); }
        public int GetInt(int index = 0) { return (int)Whole(GetDouble(index), int.MinValue, int.MaxValue); }
        public uint GetUInt() { return (uint)Whole(GetDouble(), uint.MinValue, uint.MaxValue); }
        public short GetShort() { return (short)Whole(GetDouble(), short.MinValue, short.MaxValue); }
        public ushort GetUShort() { return (ushort)Whole(GetDouble(), ushort.MinValue, ushort.MaxValue); }
        public byte GetByte() { return (byte)Whole(GetDouble(), byte.MinValue, byte.MaxValue); }

        public long GetLong()
        {
            object value = Get(0);
            return value is long ? (long)value : ToLong(ToDouble(value));
        }

        public ulong GetULong()
        {
            object value = Get(0);
            return value is ulong ? (ulong)value : ToULong(ToDouble(value));
        }

        public bool GetBool(int index = 0)
        {
            object value = Get(index);
            if (value is bool)
            {
                return (bool)value;
            }
            double number = ToDouble(value);
            return !double.IsNaN(number) && number != 0;
        }

        public string GetString(int index = 0)
        {
            return ToText(Get(index));
        }

        public DateTime GetDateTime(int index = 0)
        {
            object value = Get(index);
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            DateTime result;
            if (value is string && DateTime.TryParse((string)value, CultureInfo.CurrentCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
            double number = ToDouble(value);
            return double.IsNaN(number) ? DateTime.MinValue : DateTime.FromOADate(number);
        }

        public Guid GetGuid()
        {
            object value = Get(0);
            Guid result;
            if (value is Guid)
            {
                return (Guid)value;
            }
            return value is string && Guid.TryParse((string)value, out result) ? result : Guid.Empty;
        }

        /// <summary>The value as text.</summary>
        public override string ToString()
        {
            return GetString();
        }

        #endregion

        #region Setters

        public void SetNumericValue(double value) { Set(0, FromDouble(value)); }
        public void SetValue(double value) { Set(0, FromDouble(value)); }
        public void SetValue(bool value) { Set(0, FromBool(value)); }
        /// <summary>Sets the value from text (numbers in the current or invariant culture); FormatException if it does not fit.</summary>
        public void SetValue(string value) { Set(0, FromText(value)); }
        public void SetValue(int index, double value) { Set(index, FromDouble(value)); }
        public void SetValue(int index, bool value) { Set(index, FromBool(value)); }
        public void Insert(int index, double value) { InsertElement(index, FromDouble(value)); }
        public void Insert(int index, bool value) { InsertElement(index, FromBool(value)); }

        #endregion

        #region Storage

        private object Get(int index)
        {
            lock (_values)
            {
                return index >= 0 && index < _values.Count ? _values[index] : DefaultElement();
            }
        }

        private void Set(int index, object value)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            bool changed;
            lock (_values)
            {
                while (_values.Count <= index)
                {
                    _values.Add(DefaultElement());
                }
                changed = !Equals(_values[index], value);
                _values[index] = value;
            }
            if (changed)
            {
                Report(new ScalarChangedEventArgs(Id));
            }
        }

        private void InsertElement(int index, object value)
        {
            lock (_values)
            {
                _values.Insert(Math.Max(0, Math.Min(index, _values.Count)), value);
            }
            Report(new ScalarChangedEventArgs(Id));
        }

        private void Report(SingleEventArgs e)
        {
            ScalarBucket bucket = Bucket;
            if (bucket != null)
            {
                bucket.Report(e);
            }
        }

        private object DefaultElement()
        {
            string text = _definition.DefaultValue;
            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    return FromText(text);
                }
                catch (FormatException)
                {
                }
            }
            Type type = ElementType;
            if (type == typeof(string)) return string.Empty;
            if (type == typeof(Guid)) return Guid.Empty;
            if (type == typeof(DateTime)) return DateTime.MinValue;
            return FromDouble(0);
        }

        private Type ElementType
        {
            get
            {
                switch (StorageType)
                {
                    case ValueStorageType.Bool:
                    case ValueStorageType.ValueList_of_Bool: return typeof(bool);
                    case ValueStorageType.Byte: return typeof(byte);
                    case ValueStorageType.Short: return typeof(short);
                    case ValueStorageType.UShort: return typeof(ushort);
                    case ValueStorageType.UInt: return typeof(uint);
                    case ValueStorageType.Long:
                    case ValueStorageType.HiResSerialNumber: return typeof(long);
                    case ValueStorageType.ULong: return typeof(ulong);
                    case ValueStorageType.Float: return typeof(float);
                    case ValueStorageType.Double: return typeof(double);
                    case ValueStorageType.String: return typeof(string);
                    case ValueStorageType.DateTime: return typeof(DateTime);
                    case ValueStorageType.Guid: return typeof(Guid);
                    default: return typeof(int);   // Int, Enumeration
                }
            }
        }

        private object FromDouble(double value)
        {
            Type type = ElementType;
            if (type == typeof(double)) return value;
            if (type == typeof(float)) return (float)value;
            if (type == typeof(bool)) return !double.IsNaN(value) && value != 0;
            if (type == typeof(string)) return value.ToString("R", CultureInfo.CurrentCulture);
            if (type == typeof(DateTime)) return double.IsNaN(value) ? DateTime.MinValue : DateTime.FromOADate(value);
            if (type == typeof(Guid)) throw new InvalidCastException("A Guid scalar has no numeric value.");
            if (type == typeof(byte)) return (byte)Whole(value, byte.MinValue, byte.MaxValue);
            if (type == typeof(short)) return (short)Whole(value, short.MinValue, short.MaxValue);
            if (type == typeof(ushort)) return (ushort)Whole(value, ushort.MinValue, ushort.MaxValue);
            if (type == typeof(uint)) return (uint)Whole(value, uint.MinValue, uint.MaxValue);
            if (type == typeof(long)) return ToLong(value);
            if (type == typeof(ulong)) return ToULong(value);
            return (int)Whole(value, int.MinValue, int.MaxValue);
        }

        private object FromBool(bool value)
        {
            Type type = ElementType;
            if (type == typeof(bool)) return value;
            if (type == typeof(string)) return value.ToString();
            return FromDouble(value ? 1 : 0);
        }

        private object FromText(string text)
        {
            Type type = ElementType;
            text = text ?? string.Empty;
            if (type == typeof(string)) return text;
            if (type == typeof(Guid)) return Guid.Parse(text);
            if (type == typeof(DateTime))
            {
                DateTime date;
                if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date)
                    || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    return date;
                }
                throw new FormatException("'" + text + "' is not a date.");
            }
            bool flag;
            if (bool.TryParse(text.Trim(), out flag))
            {
                return FromBool(flag);
            }
            if (type == typeof(long) || type == typeof(ulong))
            {
                long whole;
                ulong unsigned;
                if (type == typeof(long) && long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole)) return whole;
                if (type == typeof(ulong) && ulong.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out unsigned)) return unsigned;
            }
            double number;
            if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out number)
                || double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number))
            {
                return FromDouble(number);
            }
            throw new FormatException("'" + text + "' is not a value for a " + StorageType + " scalar.");
        }

        private static double ToDouble(object value)
        {
            if (value is bool) return (bool)value ? 1 : 0;
            if (value is DateTime) return ((DateTime)value).ToOADate();
            if (value is Guid) return double.NaN;
            string text = value as string;
            if (text != null)
            {
                double number;
                return double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out number)
                    ? number : double.NaN;
            }
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        private static string ToText(object value)
        {
            if (value is double) return ((double)value).ToString("R", CultureInfo.CurrentCulture);
            if (value is float) return ((float)value).ToString("R", CultureInfo.CurrentCulture);
            IFormattable formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.CurrentCulture) : Convert.ToString(value);
        }

        private static long ToLong(double value)
        {
            double whole = Whole(value, long.MinValue, long.MaxValue);
            return whole >= long.MaxValue ? long.MaxValue : (long)whole;
        }

        private static ulong ToULong(double value)
        {
            double whole = Whole(value, ulong.MinValue, ulong.MaxValue);
            return whole >= ulong.MaxValue ? ulong.MaxValue : (ulong)whole;
        }

        /// <summary>Rounds to a whole number within [min, max]; NaN gives 0.</summary>
        private static double Whole(double value, double min, double max)
        {
            if (double.IsNaN(value))
            {
                return 0;
            }
            return Math.Max(min, Math.Min(max, Math.Round(value, MidpointRounding.AwayFromZero)));
        }

        #endregion
    }
}
