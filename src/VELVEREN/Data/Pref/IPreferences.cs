/*
 * Typed preference store where each entry is reachable by string key or by an integer descriptor
 * from GetDescriptorWithKey. It offers a get and set pair per value type. Getters take a fallback
 * default that the signatures give as false, zero or null, and setters report success as a bool.
 * SetValueAsString sets a value from text. Enum entries expose their enum type alongside the boxed
 * value.
 */
using System;
using UnityEngine;

namespace VELVEREN.Data.Pref
{
    public interface IPreferences
    {
        // descriptor
        PreferencesBase.PrefValueType GetValueTypeWithDescriptor(int descriptor);
        int GetDescriptorWithKey(string key);

        // 存在
        bool IsExistsKey(string key);

        // 取得
        bool GetBoolValue(int descriptor, bool dflt = false);
        bool GetBoolValue(string key, bool dflt = false);
        bool SetBoolValue(int descriptor, bool value);
        bool SetBoolValue(string key, bool value);
        /// <summary>
        /// Enum values travel as object, so the returned Type tells callers which enum to cast to.
        /// </summary>
        Type GetEnumType(int descriptor);
        Type GetEnumType(string key);
        object GetEnumValue(int descriptor);
        object GetEnumValue(string key);
        bool SetEnumValue(int descriptor, object value);
        bool SetEnumValue(string key, object value);
        float GetFloatValue(int descriptor, float dflt = 0);
        float GetFloatValue(string key, float dflt = 0);
        bool SetFloatValue(int descriptor, float value);
        bool SetFloatValue(string key, float value);
        int GetIntValue(int descriptor, int dflt = 0);
        int GetIntValue(string key, int dflt = 0);
        bool SetIntValue(int descriptor, int value);
        bool SetIntValue(string key, int value);
        uint GetUIntValue(int descriptor, uint dflt = 0);
        uint GetUIntValue(string key, uint dflt = 0);
        bool SetUIntValue(int descriptor, uint value);
        bool SetUIntValue(string key, uint value);
        string GetStringValue(int descriptor, string dflt = null);
        string GetStringValue(string key, string dflt = null);
        bool SetStringValue(int descriptor, string value);
        bool SetStringValue(string key, string value);
        bool SetValueAsString(int descriptor, string strValue);
        bool SetValueAsString(string key, string strValue);
    }
}
