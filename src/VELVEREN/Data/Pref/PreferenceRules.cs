/*
 * Keeps a registry of named preference slots, giving each key an int descriptor that packs a value
 * type into the upper 16 bits and a per-type running index into the lower 16. Registration goes
 * through CheckKey and RegisterValue, which bumps the per-type count and fills two dictionaries,
 * one from key to descriptor and one back. Lookups decode a descriptor and check its type and its
 * index against that count. Most public and protected calls forward to the instance held in
 * _rules, which is this by default, so an instance can answer from another instance's tables after
 * RulesChanged. Enum slots also record their System.Type, so a matching default value can be built
 * for each.
 */
namespace VELVEREN.Data.Pref {

using global::System;
using global::System.Collections.Generic;

using global::UnityEngine;

using VELVEREN.System;
using VELVEREN.System.Collections.Generic;

/// <summary>
/// The descriptor tables are created lazily by the Prepare methods, so a fresh instance holds nulls
/// until something is registered or looked up.
/// </summary>
public class PreferenceRules : PreferencesBase {

    //--------------------------------
    // フィールド

    private int[] _dataCounts;
    /// <summary>
    /// Both dictionaries are written together in RegisterValue, so each key and its descriptor
    /// always map to each other.
    /// </summary>
    private Dictionary<string, int> _keyDscrptDict;
    private Dictionary<int, string> _dscrptKeyDict;
    /// <summary>
    /// Holds one Type per enum slot, in registration order, so an enum descriptor's index is also
    /// its position here.
    /// </summary>
    private List<Type> _enumTypeList;

    /// <summary>
    /// Most operations run against this instance rather than against this one's own fields.
    /// </summary>
    private PreferenceRules _rules;

    //--------------------------------
    // プライベート・メソッド

    public PreferenceRules() {
        _rules = this;
    }

    /// <summary>
    /// Holds one count per value type, indexed by the type number, and each count is the next index
    /// that type will hand out.
    /// </summary>
    private int[] PrepareDataCounts() {
        if (_dataCounts == null) {
            _dataCounts = new int[7];
        }
        return _dataCounts;
    }

    private Dictionary<string, int> PrepareKeyDescriptorDictionary() {
        if (_keyDscrptDict == null) {
            _keyDscrptDict = new Dictionary<string, int>();
        }
        return _keyDscrptDict;
    }

    private Dictionary<int, string> PrepareDescritptorKeyDictionary() {
        if (_dscrptKeyDict == null) {
            _dscrptKeyDict = new Dictionary<int, string>();
        }
        return _dscrptKeyDict;
    }

    //--------------------------------
    // プロテクト・メソッド

    // 規約が変更された
    protected void RulesChanged(PreferenceRules rules) {
        // A null argument points the rules back at this instance's own tables.
        _rules = (rules != null) ? rules : this;
    }

    /// <summary>
    /// Only the low 16 bits of index are kept, e.g. type 3 and index 5 give 0x30005 (196613).
    /// </summary>
    protected int EncodeDescriptor(int type, int index) {
        return (type << 16) | (index & 0xffff);
    }

    /// <summary>
    /// An arithmetic shift, so 0x30005 gives back 3.
    /// </summary>
    protected int GetTypeWithDescriptor(int descriptor) {
        return descriptor >> 16;
    }

    /// <summary>
    /// The ushort cast keeps the low 16 bits, so 0x30005 gives back 5.
    /// </summary>
    protected int GetIndexWithDescriptor(int descriptor) {
        return (ushort)descriptor;
    }

    // descriptorを解読
    // typeが正しければtrue
    // typeがvalidTypeではない場合、エラーメッセージを吐いてfalseを返す
    protected bool DecodeValidDescriptor(int descriptor, int validType, out int index) {
        // Unlike DoDecodeDescriptor, this only checks the type and never compares the index with
        // the registered count; a validType of 0 accepts any type.
        var type = GetTypeWithDescriptor(descriptor);
        index = GetIndexWithDescriptor(descriptor);

        if (validType != 0 && type != validType) {
            Debug.LogErrorFormat("タイプ({0})が{1}型として正しくない", type, (PrefValueType)validType);
            return false;
        }
        return true;
    }

    // descriptorを解読
    // descriptorが妥当ならtrue
    // descriptorが不当ならエラーメッセージを吐いて、falseを返し、indexに0が入る。
    protected bool DecodeDescriptor(int descriptor, int validType, out int index) {
        // Decoding uses _rules' counts, so a descriptor is judged against the tables that issued
        // it.
        return _rules.DoDecodeDescriptor(descriptor, validType, out index);
    }

    private bool DoDecodeDescriptor(int descriptor, int validType, out int index) {
        var type = GetTypeWithDescriptor(descriptor);
        var i = GetIndexWithDescriptor(descriptor);

        // VALID_TYPE_BITS (126) accepts only type values 1 through 6, so type 0 and type 7 or
        // higher are rejected before dataCounts[type] is read; dataCounts has 7 slots, so this
        // range check is what keeps the index in bounds.
        var valid = (1 << type & VALID_TYPE_BITS) != 0;
        if (valid) {
            var dataCounts = PrepareDataCounts();
            // An index at or past the count for its type was never handed out by RegisterValue.
            if (i >= dataCounts[type]) {
                valid = false;
            }
            // A validType of 0 skips the type match, so any registered type passes.
            if (validType != 0 && type != validType) {
                valid = false;
                Debug.LogErrorFormat("タイプ({0})が{1}型として正しくない", type, (PrefValueType)validType);
            }
        }
        // Both failure paths end here, so a type mismatch logs two errors: the type message and
        // this one.
        if (!valid) {
            Debug.LogErrorFormat("descriptor({0})が不当", descriptor);
            index = 0;
            return false;
        }

        index = i;
        return true;
    }

    //--------------------------------
    // パブリック・メソッド

    public PrefValueType GetValueTypeWithDescriptor(int descriptor) {
        int index;
        // Passing 0 as validType checks only that the descriptor was issued, and any failure maps
        // to Nil.
        if (!DecodeDescriptor(descriptor, 0, out index)) {
            return PrefValueType.Nil;
        }

        return (PrefValueType)GetTypeWithDescriptor(descriptor);
    }

    public int GetDescriptorWithKey(string key, int validType, out int index) {
        return _rules.DoGetDescriptorWithKey(key, validType, out index);
    }

    private int DoGetDescriptorWithKey(string key, int validType, out int index) {
        if (string.IsNullOrEmpty(key)) {
            Debug.LogError("keyが空");
            index = 0;
            return INVALID_DESCRIPTOR;
        }

        int descriptor;
        if (!PrepareKeyDescriptorDictionary().TryGetValue(key, out descriptor)) {
            Debug.LogErrorFormat("key({0})は登録されていない", key);
            index = 0;
            return INVALID_DESCRIPTOR;
        }
        // The stored descriptor came from RegisterValue, so only its type needs checking here, and
        // index is still set from it even when the type does not match.
        if (!DecodeValidDescriptor(descriptor, validType, out index)) {
            descriptor = INVALID_DESCRIPTOR;
        }

        return descriptor;
    }

    //--------------------
    // protectedメソッド

    protected T GetValue<T>(int descriptor, int validType, ref List<T> list, T dflt) {
        int index;
        if (!DecodeDescriptor(descriptor, validType, out index)) {
            return dflt;
        }
        // The index from the descriptor picks the element of the caller's per-type list.
        return list.GetAt(index);
    }

    protected T GetValue<T>(string key, int validType, ref List<T> list, T dflt) {
        int index;
        // A zero descriptor is treated as a failed lookup, in which case the default is returned.
        if (GetDescriptorWithKey(key, validType, out index) == 0) {
            return dflt;
        }
        return list.GetAt(index);
    }

    /// <summary>
    /// Resets this instance's own tables, not those of _rules, and the next Prepare call rebuilds
    /// them empty.
    /// </summary>
    protected void ClearRules() {
        _dataCounts = null;
        _keyDscrptDict = null;
        _dscrptKeyDict = null;
        _enumTypeList = null;
    }

    protected void CopyRulesFrom(PreferenceRules from) {
        if (from == null) {
            return;
        }
        var dataCounts = from._dataCounts;
        _dataCounts = (dataCounts != null) ? dataCounts.Copy() : null;
        var keyDscrptDict = from._keyDscrptDict;
        // The dictionaries and the type list are rebuilt as new collections, so later
        // registrations here do not add entries to from's dictionaries or list.
        _keyDscrptDict = (keyDscrptDict != null) ? new Dictionary<string, int>(keyDscrptDict) : null;
        var dscrptKeyDict = from._dscrptKeyDict;
        _dscrptKeyDict = (dscrptKeyDict != null) ? new Dictionary<int, string>(dscrptKeyDict) : null;
        var enumTypeList = from._enumTypeList;
        _enumTypeList = (enumTypeList != null) ? new List<Type>(enumTypeList) : null;
    }

    protected static List<object> CreateDefaultEnumList(PreferenceRules rules) {
        if (rules == null) {
            return null;
        }
        var enumTypeList = rules._enumTypeList;
        if (enumTypeList == null) {
            return null;
        }
        int count = enumTypeList.Count;
        var dfltList = new List<object>(count);
        for (int i = 0; i < count; i++) {
            // Takes element 0 of Enum.GetValues for each registered enum type, so the list lines
            // up with enum indices.
            dfltList.Add(Enum.GetValues(enumTypeList[i]).GetValue(0));
        }
        return dfltList;
    }

    //--------------------
    // パブリックメソッド

    public IEnumerable<int> descriptorEnumerable => _rules.DogetDescriptorEnumerable();
    private IEnumerable<int> DogetDescriptorEnumerable() {
        // Enumerates the descriptor-to-key dictionary's keys, so every registered descriptor of
        // every type is listed.
        return PrepareDescritptorKeyDictionary().Keys;
    }

    public IEnumerable<KeyValuePair<string, int>> keyDescriptorEnumerable => _rules.DoGetKeyDescriptorEnumerable();
    private IEnumerable<KeyValuePair<string, int>> DoGetKeyDescriptorEnumerable() {
        return PrepareKeyDescriptorDictionary();
    }

    protected IEnumerable<string> GetKeysWithValueType(int type) {
        return _rules.DoGetKeysWithValueType(type);
    }

    private IEnumerable<string> DoGetKeysWithValueType(int type) {
        // With no registrations yet, this yields nothing instead of creating the dictionary.
        if (_dscrptKeyDict != null) {
            foreach (var pair in _dscrptKeyDict) {
                if (GetTypeWithDescriptor(pair.Key) == type) {
                    yield return pair.Value;
                }
            }
        }
    }

    public IEnumerable<string> GetKeysWithValueType(PrefValueType type) {
        return GetKeysWithValueType((int)type);
    }

    protected IEnumerable<int> GetDescriptorsWithValueTYpe(int type) {
        return _rules.DoGetDescriptorsWithValueTYpe(type);
    }

    private IEnumerable<int> DoGetDescriptorsWithValueTYpe(int type) {
        if (_dscrptKeyDict != null) {
            foreach (var desrciptor in _dscrptKeyDict.Keys) {
                if (GetTypeWithDescriptor(desrciptor) == type) {
                    yield return desrciptor;
                }
            }
        }
    }

    protected IEnumerable<int> GetDescriptorsWithValueTYpe(PrefValueType valueType) {
        // Forwards to the int overload on _rules, which then forwards again to that instance's own
        // _rules.
        return _rules.GetDescriptorsWithValueTYpe((int)valueType);
    }

    protected int CountWithValueType(int type) {
        return _rules.DoCountWithValueType(type);
    }

    private int DoCountWithValueType(int type) {
        if (_dataCounts == null) {
            return 0;
        }
        // Counts equal the number of registered slots of that type, since RegisterValue is the
        // only place they grow.
        return _dataCounts[type];
    }

    public int CountWithValueType(PrefValueType type) {
        return CountWithValueType((int)type);
    }

    public int GetDescriptorWithKey(string key) {
        return _rules.DoGetDescriptorWithKey(key);
    }

    private int DoGetDescriptorWithKey(string key) {
        if (string.IsNullOrEmpty(key)) {
            Debug.LogError("keyが空");
            return INVALID_DESCRIPTOR;
        }

        int descriptor;
        // Unlike the overload with an out index, a missing key here is not logged.
        if (!PrepareKeyDescriptorDictionary().TryGetValue(key, out descriptor)) {
            descriptor = INVALID_DESCRIPTOR;
        }
        return descriptor;
    }

    public int GetDescriptorWithKey(string key, PrefValueType type) {
        var desc = GetDescriptorWithKey(key);
        // A key registered under a different type yields the invalid descriptor rather than a
        // descriptor of the wrong type.
        if (desc != 0 && GetTypeWithDescriptor(desc) != (int)type) {
            desc = INVALID_DESCRIPTOR;
        }
        return desc;
    }

    public virtual bool IsExistsKey(string key) {
        if (string.IsNullOrEmpty(key)) {
            Debug.LogError("keyが空");
            return false;
        }
        // Checks this instance's own dictionary, not that of _rules.
        return (_keyDscrptDict != null) && _keyDscrptDict.ContainsKey(key);
    }

    public string GetKeyWithDescriptor(int descriptor) {
        return _rules.DoGetKeyWithDescriptor(descriptor);
    }

    private string DoGetKeyWithDescriptor(int descriptor) {
        if (_dscrptKeyDict == null) {
            return null;
        }
        string key;
        // Unknown descriptors leave key as null.
        PrepareDescritptorKeyDictionary().TryGetValue(descriptor, out key);
        return key;
    }

    private bool CheckKey(string key) {
        if (string.IsNullOrEmpty(key)) {
            Debug.LogError("keyが空");
            return false;
        }
        // A key may be registered only once across all types, because the key dictionary is
        // shared.
        if (_keyDscrptDict != null && _keyDscrptDict.ContainsKey(key)) {
            Debug.LogErrorFormat("key({0})が重複", key);
            return false;
        }
        return true;
    }

    private int RegisterValue(int type, string key) {
        // The post-increment gives the current count as the index and then raises it, e.g. the
        // first Bool-type slot gets index 0 and the count becomes 1.
        int descriptor = EncodeDescriptor(type, PrepareDataCounts()[type]++);
        PrepareKeyDescriptorDictionary()[key] = descriptor;
        PrepareDescritptorKeyDictionary()[descriptor] = key;
        return descriptor;
    }

    public int CreateValue(PrefValueType type, string key) {
        return _rules.DoCreateValue(type, key);
    }

    public void CreateValues(PrefValueType type, params string[] keys) {
        if (keys == null) {
            return;
        }
        foreach (string key in keys) {
            // Each key is registered separately, so a bad or duplicate key is logged and skipped
            // while the rest still register.
            CreateValue(type, key);
        }
    }

    private int DoCreateValue(PrefValueType type, string key) {
        var ok = CheckKey(key);

        // Enum slots need a Type, so they must go through CreateEnumValue, which also keeps the
        // type list aligned.
        if (type == PrefValueType.Enum) {
            ok = false;
            Debug.LogErrorFormat($"enum型の値を{nameof(CreateValue)}(string,ValueType)で作ることはできない");
        }

        // Both checks run before this, so a bad key given with the Enum type logs both errors.
        return ok ? RegisterValue((int)type, key) : INVALID_DESCRIPTOR;
    }

    public virtual int CreateEnumValue(string key, Type enumType) {
        var ok = _rules.CheckKey(key);

        if (enumType == null) {
            ok = false;
            Debug.LogError("enumTypeがnull");
        }
        else if (!enumType.IsEnum) {
            ok = false;
            Debug.LogErrorFormat("enumType({0})はEnumではない", enumType);
        }

        if (!ok) {
            return INVALID_DESCRIPTOR;
        }
        // The Type is added before RegisterValue, so its list position equals the index that the
        // new descriptor receives.
        if (_rules._enumTypeList == null) {
            _rules._enumTypeList = new List<Type>();
        }
        _rules._enumTypeList.Add(enumType);
        return _rules.RegisterValue((int)PrefValueType.Enum, key);
    }

    public void CreateEnumValues(params Value2<string, Type>[] keyEnumTypes) {
        if (keyEnumTypes == null) {
            Debug.LogError("keyEnumTypesがnull");
            return;
        }
        foreach (var kvPair in keyEnumTypes) {
            // Failures are logged per pair, and valid pairs are still registered.
            CreateEnumValue(kvPair.value0, kvPair.value1);
        }
    }

    protected Type EnumTypeAt(int index) {
        return _rules._enumTypeList.GetAt(index);
    }

    public Type GetEnumType(int descriptor) {
        // The list is passed by ref only to match GetValue's signature, and a descriptor that
        // fails to decode gives null.
        return this.GetValue(descriptor, (int)PrefValueType.Enum, ref _rules._enumTypeList, null);
    }

    public Type GetEnumType(string key) {
        // Resolves the key through GetDescriptorWithKey with the Enum type, so a key of another
        // type gives null.
        return this.GetValue(key, (int)PrefValueType.Enum, ref _rules._enumTypeList, null);
    }

}

}
