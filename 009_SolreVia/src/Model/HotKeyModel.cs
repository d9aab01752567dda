/*
 * Holds bindable hot-key settings and their stored string form. HotKeyModel raises PropertyChanged
 * through SetProperty only when a value actually changes, so a WPF view bound to it refreshes on
 * edits. HotKeyValue carries the modifier flags and the WPF Key. Through KeyDb it turns them into
 * a "ctrl|shift|alt|key" storage string and reads them back, falling back to the default value
 * given at construction when that string cannot be read. It also formats a display string such as
 * "Ctrl+Shift+F5".
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace SolreVia.Model
{
    public class HotKeyModel : INotifyPropertyChanged
    {
        private int _id;
        public int Id
        {
            get { return _id; }
            set
            {
                SetProperty<int>(ref _id, value, "Id");
            }
        }
        private string _name;

        public string Name
        {
            get { return _name; }
            set
            {
                SetProperty<string>(ref _name, value, "Name");
            }
        }
        private HotKeyValue _hotKeyValue;
        public HotKeyValue HotKeyValue
        {
            get { return _hotKeyValue; }
            set
            {
                SetProperty<HotKeyValue>(ref _hotKeyValue, value, "HotKeyValue");
            }
        }
        private string _key;

        public string Key
        {
            get { return _key; }
            set
            {
                SetProperty<string>(ref _key, value, "Key");
            }
        }

        private bool state;

        public bool State
        {
            get { return state; }
            set
            {
                SetProperty<bool>(ref state, value, "State");
            }
        }

        /// <summary>
        /// Returns false and raises nothing when EqualityComparer&lt;T&gt;.Default finds the values
        /// equal. HotKeyValue has no Equals override here, so for it that is a reference
        /// comparison: changing fields on the same instance and assigning it back raises no event.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T newValue, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, newValue))
                return false;
            field = newValue;
            this.OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    public class HotKeyValue
    {
        /// <summary>
        /// Source for KeyDb's setter when the stored text is blank or unreadable. Only the
        /// two-argument constructor sets it; the other two leave it null.
        /// </summary>
        private HotKeyValue defalutHotKey;
        public HotKeyValue()
        {
            this.defalutHotKey = null;
        }
        public HotKeyValue(SolreVia.Model.HotKeyType hotKeyType, HotKeyValue defalutHotKey)
        {
            this.defalutHotKey = defalutHotKey;
            this.HotKeyType = hotKeyType;
        }
        public HotKeyValue(bool isCtrl, bool isShift, bool isAlt, Key key)
        {
            this.IsCtrl = isCtrl;
            this.IsAlt = isAlt;
            this.IsShift = isShift;
            this.Key = key;
            this.IsNull = false;
        }
        public SolreVia.Model.HotKeyType HotKeyType { get; set; }
        public bool IsNull { get; set; }
        public bool IsCtrl { get; set; }
        public bool IsAlt { get; set; }
        public bool IsShift { get; set; }
        public HotKeyValue DefalutHotKey
        {
            get
            {
                return defalutHotKey;
            }
        }
        public Key Key { get; set; }

        /// <summary>
        /// Storage form is "null" when IsNull is set. Otherwise it is the three modifier flags as 1
        /// or 0 in Ctrl, Shift, Alt order, followed by KeyConverter's key name, so Ctrl+Shift with
        /// F5 becomes "1|1|0|F5".
        /// </summary>
        public string KeyDb
        {
            get
            {
                string keyDB = string.Empty;
                if (this.IsNull)
                {
                    keyDB = "null";
                }
                else
                {
                    KeyConverter keyConverter = new KeyConverter();
                    string keyStr = keyConverter.ConvertToString(this.Key);
                    keyDB = string.Format("{0}|{1}|{2}|{3}", IsCtrl ? "1" : "0", IsShift ? "1" : "0", IsAlt ? "1" : "0", keyStr);
                }
                return keyDB;
            }
            set
            {
                bool isError = true;
                if (string.IsNullOrWhiteSpace(value))
                    isError = true;
                else
                {
                    isError = false;
                    // The literal "null" marks an unset key; only IsNull changes here, so the
                    // flags and Key keep their current values.
                    if (value == "null")//类型为空
                        this.IsNull = true;
                    else
                    {
                        // Any failure in this block is caught and ends in a full reset from the
                        // default, overwriting any flags already set. Examples are fewer than four
                        // '|' parts, which gives an index out of range, or a key name that
                        // KeyConverter rejects.
                        try
                        {
                            string[] dbArry = value.Split(new char[] { '|' });
                            this.IsCtrl = dbArry[0] == "1";
                            this.IsShift = dbArry[1] == "1";
                            this.IsAlt = dbArry[2] == "1";
                            KeyConverter keyConverter = new KeyConverter();
                            this.Key = (Key)keyConverter.ConvertFromString(dbArry[3]);
                        }
                        catch
                        {
                            isError = true;
                        }
                    }
                }
                // Blank text or a parse failure copies all five fields from defalutHotKey, so this
                // path needs a value built with the two-argument constructor; IsNull ends up
                // whatever the default holds.
                if (isError)
                {
                    this.IsCtrl = defalutHotKey.IsCtrl;
                    this.IsAlt = defalutHotKey.IsAlt;
                    this.IsShift = defalutHotKey.IsShift;
                    this.IsNull = defalutHotKey.IsNull;
                    this.Key = defalutHotKey.Key;
                }
            }

        }

        /// <summary>
        /// Joins the modifiers in the fixed order Ctrl, Shift, Alt, each followed by '+', and ends
        /// with KeyConverter's key name; isCtrl and isAlt with Key.S give "Ctrl+Alt+S".
        /// </summary>
        public static string GetHotKeyStr(bool isCtrl, bool isShift, bool isAlt, Key key)
        {
            string strHotKey = string.Empty;
            if (isCtrl)
            {
                strHotKey += "Ctrl+";
            }
            if (isShift)
            {
                strHotKey += "Shift+";
            }
            if (isAlt)
            {
                strHotKey += "Alt+";
            }
            KeyConverter keyConverter = new KeyConverter();
            string keyStr = keyConverter.ConvertToString(key);
            strHotKey += keyStr;
            return strHotKey;
        }

        /// <summary>
        /// When IsNull is set, this returns a fixed placeholder text instead of a key combination.
        /// </summary>
        public string HotKeyStr
        {
            get
            {
                if (this.IsNull)
                    return "无";
                else
                    return GetHotKeyStr(this.IsCtrl, this.IsShift, this.IsAlt, this.Key);
            }
        }

    }

}
