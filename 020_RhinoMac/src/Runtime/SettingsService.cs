using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using Foundation;
#if IOS
using UIKit;
#else
using AppKit;
#endif

namespace RhinoMac.Runtime
{
  class SettingsService : Rhino.Runtime.ISettingsService
  {
    private bool TryParseFileName(string fileName, out string path, out string name)
    {
      path = name = null;
      if (string.IsNullOrWhiteSpace(fileName))
        return false;

      var directory = Path.GetDirectoryName(fileName);
      if (string.IsNullOrWhiteSpace(directory))
        return false;

      var idx = directory.IndexOf($"Rhinoceros{Path.DirectorySeparatorChar}", StringComparison.OrdinalIgnoreCase);
      if (idx < 0)
        return false;

      path = directory.Substring(idx + "Rhinoceros".Length + 1);
      name = Path.GetFileNameWithoutExtension(fileName);
      return !string.IsNullOrWhiteSpace(path) && !string.IsNullOrWhiteSpace(name);
    }

    private string KeyFromFileName(string fileName)
    {
      if (!TryParseFileName(fileName, out var path, out var name))
        return null;
      return $"settings{'.'}xml{'.'}{path}{'/'}{name}"
        .ToLower(Rhino.SettingValue.ParseCulture)
        .Replace(':', '_').Replace(' ', '.').Replace(Path.DirectorySeparatorChar, '.');
    }

    public NSMutableDictionary DictionaryFromPath(string fileName, out string rootKey, out NSMutableDictionary rootDictionary)
    {
      rootDictionary = null;
      rootKey = null;
      var paths = fileName?.Split('/', '\\');
      if (paths == null)
        return null;
      var state = -1; // looking for 'Rhinoceros' state
      NSMutableDictionary dict = null;
      foreach (var path in paths)
      {
        if ((state < 0) && ("rhinoceros".Equals(path, StringComparison.OrdinalIgnoreCase)))
        {
          state = 0;
          continue;
        }
        if (string.IsNullOrWhiteSpace(path))
          continue;
        if (state == 0)
        {
          rootKey = "settings.dictionary." + path;
          rootDictionary = new NSMutableDictionary();
          var existing = NSUserDefaults.StandardUserDefaults.DictionaryForKey(rootKey);
          if (existing != null)
            rootDictionary.SetValuesForKeysWithDictionary(existing.MutableCopy() as NSDictionary);
          dict = rootDictionary;
          state = 1;
        }
        else if (rootDictionary != null)
        {
          var key = new NSString(path);
          var found = dict.ValueForKey(key) as NSMutableDictionary;
          if (found == null)
            dict.Add(key, dict = new NSMutableDictionary());
          else
            dict = found;
        }
      }
      return dict;
    }

    private void WriteDictionaryTest(string fileName)
    {
      var dict = DictionaryFromPath(fileName, out var rootKey, out var rootDictionary);
      if (dict == null || rootDictionary == null)
        return;
      var key = new NSString("counter");
      var value = dict.ValueForKey(key);
      if (value == null)
        dict.SetValueForKey(new NSNumber(0), key);
      else if (value is NSNumber number)
      {
        dict.SetValueForKey(new NSNumber(number.Int32Value + 1), key);
      }
      else
      {
        dict.SetValueForKey(new NSNumber(-1), key);
      }

      NSUserDefaults.StandardUserDefaults[rootKey] = rootDictionary;
      NSUserDefaults.StandardUserDefaults.Synchronize();
    }

    public void TestHarness()
    {
    }

    public bool SupportsAllUsers => false;

    public bool UseFileWatchers => false;

    public bool RaiseChangedEventAfterWriting => true;

    public bool WriteSettings(bool isShuttingDown, Stream stream, string fileName, Action<bool, bool> writing)
    {
      try
      {
        var key = KeyFromFileName(fileName);
        if (string.IsNullOrEmpty(key))
          return false;
        if (writing != null)
          writing(isShuttingDown, false);

        using (var memoryStream = new MemoryStream())
        {
          stream.Seek(0, SeekOrigin.Begin);
          stream.CopyTo(memoryStream);
          var s = stream == null ? null : Encoding.UTF8.GetString(memoryStream.ToArray());
          NSUserDefaults.StandardUserDefaults?.SetString(s ?? string.Empty, key);
          NSUserDefaults.StandardUserDefaults?.Synchronize();
          if (writing != null)
            writing(isShuttingDown, true);
        }

        return true;
      }
      catch (Exception ex)
      {
        Rhino.Runtime.HostUtils.ExceptionReport(ex);
        if (writing != null)
          writing(isShuttingDown, true);
        return false;
      }
    }

    public Stream ReadSettings(string fileName)
    {
      Stream returnValue = null;
      try
      {
        var key = KeyFromFileName(fileName);
        if (string.IsNullOrEmpty(key))
          return null;
        var s = NSUserDefaults.StandardUserDefaults.StringForKey(key);
        if (!string.IsNullOrWhiteSpace(s))
          returnValue = new MemoryStream(Encoding.UTF8.GetBytes(s ?? string.Empty));
      }
      catch (Exception ex)
      {
        returnValue?.Dispose();
        returnValue = null;
        Rhino.Runtime.HostUtils.ExceptionReport(ex);
      }
      return returnValue;
    }

    public bool SupportsPlist => true;
    bool UseDefaultsPlist => false;
    bool WriteDefaultValues => false;
    enum KeyPrefixType
    {
      Root,
      Settings,
      Command
    }

    NSUserDefaults RhinoUserDefaults
    {
      get
      {
        if (!UseDefaultsPlist)
          return NSUserDefaults.StandardUserDefaults;
        return new NSUserDefaults("com.teltera.rhinoceros.defaults.plist", NSUserDefaultsType.SuiteName);
      }
    }

    string KeyPrefixFromPlugInId(Guid plugInId, KeyPrefixType keyPrefixType, out bool isPlugIn)
    {
      isPlugIn = plugInId != Guid.Empty && plugInId != Rhino.RhinoApp.CurrentRhinoId;
      var returnValue = isPlugIn ? $"{RootKey}.{PlugInsRootPrefix }.{plugInId}." : RootKey + ".";
      switch (keyPrefixType)
      {
        case KeyPrefixType.Settings:
          return isPlugIn ? (returnValue + PlugInSettingsPrefix + ".") : returnValue;
        case KeyPrefixType.Command:
          return returnValue + CommandSettingsPrefix + ".";
        default:
          return returnValue;
      }
    }

    KeyPrefixType KeyPrefixTypeFromSettings(Rhino.PersistentSettings persistentSettings)
    {
      if (persistentSettings.IsCommandsSettings)
        return KeyPrefixType.Command;
      return KeyPrefixType.Settings;
    }

    List<string> KeysForPlugIn(Guid plugInId, string filter = null)
    {
      var userDefaults = RhinoUserDefaults;
      try
      {
        var prefix = KeyPrefixFromPlugInId(plugInId, KeyPrefixType.Root, out bool isPlugIn);
        using (var dictionary = userDefaults.ToDictionary())
        {
          var hasFilter = !string.IsNullOrWhiteSpace(filter);
          var returnValue = new List<string>();
          var prefixTest = $".{PlugInsRootPrefix}.";
          foreach (var kv in dictionary)
          {
            var nsstr = kv.Key as NSString;
            if (nsstr == null)
              continue;
            var key = nsstr.ToString();
            var keyIsPlugInKey = key.IndexOf(prefixTest, StringComparison.Ordinal) > 0;
            if (isPlugIn != keyIsPlugInKey)
              continue;
            if (!key.StartsWith(prefix, StringComparison.Ordinal))
              continue;
            if ( !hasFilter || key.StartsWith(filter, StringComparison.Ordinal) )
              returnValue.Add(key);
          }
          return returnValue;
        }

      }
      catch
      {
        return new List<string>();
      }
      finally
      {
        if (UseDefaultsPlist)
          userDefaults?.Dispose();
      }
    }

    private string PlistKeyFromPersistentSettings(Rhino.PersistentSettings persistentSettings)
    {
      if (persistentSettings == null)
        return null;
      string keyFromPersistentSettings = null;
      for (Rhino.PersistentSettings settings = persistentSettings; settings != null; settings = settings.Owner)
      {
        if (keyFromPersistentSettings == null)
          keyFromPersistentSettings = settings.Key;
        else if (!string.IsNullOrEmpty(settings.Key))
          keyFromPersistentSettings = settings.Key + "." + keyFromPersistentSettings;
      }
      var keyPrefix = KeyPrefixFromPlugInId(persistentSettings.Parent.PlugInId, KeyPrefixTypeFromSettings(persistentSettings), out bool isPlugIn);
      if (!string.IsNullOrEmpty(keyFromPersistentSettings))
        return keyPrefix + keyFromPersistentSettings;
      else
        return keyPrefix;
    }

    private string PlistKeyFromSettingValue(Rhino.SettingValue value, out Rhino.PersistentSettings settings, out Rhino.PlugInSettings plugInSettings)
    {
      settings = value?.Parent;
      plugInSettings = settings?.Parent;
      if (value == null || plugInSettings == null)
        return null;
      string keyFromPersistentSettings = null;
      for (Rhino.PersistentSettings parentSettings = value?.Parent; parentSettings != null; parentSettings = parentSettings.Owner)
      {
        if (keyFromPersistentSettings == null)
          keyFromPersistentSettings = parentSettings.Key;
        else if (!string.IsNullOrEmpty(parentSettings.Key))
          keyFromPersistentSettings = parentSettings.Key + "." + keyFromPersistentSettings;
      }
      var keyPrefix = KeyPrefixFromPlugInId(plugInSettings.PlugInId, KeyPrefixTypeFromSettings(value?.Parent), out bool isPlugIn);
      return (string.IsNullOrEmpty(keyFromPersistentSettings) ? keyPrefix : keyPrefix + keyFromPersistentSettings + ".") + value.Name;
    }

    private string EncodeKey(string key)
    {
      return key;
    }

    private string DecodeKey(string key)
    {
      return key;
    }

    private string RootKey => "User";
    private string CommandSettingsPrefix => "Command Defaults";
    private string PlugInsRootPrefix => "Plug-Ins";
    private string PlugInSettingsPrefix => "Settings";
    private bool WriteValue(NSUserDefaults plist, string plistKey, Rhino.SettingValue value, bool writeDefaultValue)
    {
      if( !writeDefaultValue && value.ValueSameAsDefault )
      {
        try
        {
          plist.RemoveObject(plistKey);
          return true;
        }
        catch(Exception)
        {
          return false;
        }
      }

      var runtimeType = value.RuntimeType;
      var rc = false;
      if (typeof(bool) == runtimeType)
      {
        var boolValue = false;
        rc = Rhino.SettingValue.TryGetBool(value.ValueString, out boolValue);
        if( rc) plist.SetBool(boolValue, plistKey);
      }
      else if (typeof(int) == runtimeType)
      {
        var intValue = 0;
        rc = Rhino.SettingValue.TryGetInteger(value.ValueString, out intValue);
        if (rc)
          plist.SetInt(intValue, plistKey);
      }
      else if (typeof(double) == runtimeType)
      {
        var doubleValue = 0.0;
        rc = Rhino.SettingValue.TryGetDouble(value.ValueString, out doubleValue);
        if (rc)
          plist.SetDouble(doubleValue, plistKey);
      }
      else if (typeof(Rectangle) == runtimeType)
      {
        var rectValue = new Rectangle();
        rc = Rhino.SettingValue.TryGetRectangle(value.ValueString, out rectValue);
        if (rc)
          plist.SetString(Rhino.SettingValue.RectangleToTLRBString(rectValue), new NSString(plistKey));
      }

      if (!rc)
      {
        var s = value.ValueString;
        if( !string.IsNullOrEmpty(s))
        {
          if ( s.Contains("<list"))
          {
            string[] stringArray;
            rc = Rhino.SettingValue.TryGetStringList(value, s, null, out stringArray);
            if( rc )
            {
              plist.SetValueForKey(NSArray.FromStrings(stringArray), new NSString(plistKey));
            }
          }
          else if (s.Contains("<dictionary"))
          {
            var pairs = new KeyValuePair<string, string>[] { };
            if (Rhino.SettingValue.TryGetStringDictionary(s, out pairs))
            {
              var keys = new string[pairs.Length];
              var values = new string[pairs.Length];
              var inx = 0;
              foreach (var pair in pairs)
              {
                keys[inx] = pair.Key;
                values[inx] = pair.Value;
                inx++;
              }
              plist.SetValueForKey(NSDictionary.FromObjectsAndKeys(values, keys), new NSString(plistKey));
              rc = true;
            }

          }
        }
        if(!rc)
          plist.SetString(s ?? "", plistKey);
        rc = true;
      }
      return rc;
    }

    static void SetNumberArray(NSUserDefaults plist, string key, params int[] values)
    {
      using (var plistKey = new NSString(key))
      {
        var array = new NSMutableArray((nuint)values.Length);
        foreach (var a in values)
          array.Add(new NSNumber(a));
        plist.SetValueForKey(array, plistKey);
      }
    }
    static void SetNumberArray(NSUserDefaults plist, string key, params double[] values)
    {
      using (var plistKey = new NSString(key))
      {
        var array = new NSMutableArray((nuint)values.Length);
        foreach (var a in values)
          array.Add(new NSNumber(a));
        plist.SetValueForKey(array, plistKey);
      }
    }

    bool WritePersistentSettings(NSUserDefaults plist, string prefix, Rhino.PersistentSettings persistentSettings, bool writeDefaultValues)
    {
      var settings = persistentSettings?.Settings;
      if (settings == null)
        return true; // nothing to write, but not a failure
      foreach (var kv in settings)
        WriteValue(plist, prefix + EncodeKey(kv.Key), kv.Value, writeDefaultValues);
      if (persistentSettings.Children != null)
      {
        foreach (var kv in persistentSettings.Children)
          WritePersistentSettings(plist, prefix + EncodeKey(kv.Key) + ".", kv.Value, writeDefaultValues);
      }
      return true;
    }

    public bool WriteToPlist(bool isShuttingDown, Rhino.PersistentSettings persistentSettings, Dictionary<string, Rhino.PersistentSettings> commandSettings, Action<bool, bool> writing)
    {
      NSUserDefaults plist = null;
      try
      {
        if (persistentSettings == null)
          return false;
        if (writing != null)
          writing(isShuttingDown, false);
        plist = RhinoUserDefaults;
        plist.Synchronize();
        if (writing != null)
          writing(isShuttingDown, true);
        return true;
      }
      catch (Exception ex)
      {
        Rhino.Runtime.HostUtils.ExceptionReport(ex);
        if (writing != null)
          writing(isShuttingDown, true);
        return false;
      }
      finally
      {
        if (UseDefaultsPlist)
          plist?.Dispose();
      }
    }

    public bool TryParseSettingsValue(Rhino.SettingValue settingValue)
    {
      if (settingValue.RuntimeType != typeof(string))
        return false;
      return false;
    }

    public void SetValue(Rhino.SettingValue settingValue, string value)
    {
      settingValue.ValueString = value;
      var plistKey = PlistKeyFromSettingValue(settingValue, out _, out _);
      if (!string.IsNullOrEmpty(plistKey))
      {
        settingValue.ValueString = value;
        WriteValue(RhinoUserDefaults, plistKey, settingValue, WriteDefaultValues);
      }
    }

    public void OnAddSettingValue(Rhino.SettingValue settingValue)
    {
      var plistKey = PlistKeyFromSettingValue(settingValue, out _, out _);
      if (String.IsNullOrEmpty(plistKey))
        return;
      using (var nsKey = new NSString(plistKey))
      {
        using (var nsObject = RhinoUserDefaults.ValueForKey(nsKey))
        {
          if (nsObject != null)
          {
            GetPlistValue(settingValue);
          }
        }

      }

    }

    public void EnumeratePlistKeys(Rhino.PersistentSettings persistentSettings, Dictionary<string, Rhino.SettingValue> settingValueDictionary)
    {
      if (!(persistentSettings?.SyncKeys == true))  // only sync keys if SyncKeys is set to true
        return;
      persistentSettings.SyncKeys = false;
      var searchKey = (PlistKeyFromPersistentSettings(persistentSettings)).TrimEnd('.') + ".";
      var offset = searchKey.Length;
      var keys = KeysForPlugIn(persistentSettings.Parent.PlugInId, searchKey);

      foreach (var key in keys)
      {
        var idx = key.IndexOf('.', offset);
        if (idx > offset)
          continue;
        var s = key.Substring(offset);
        if (!settingValueDictionary.ContainsKey(s))
          DirectReadValue(RhinoUserDefaults, key, ref persistentSettings, s);
      }
    }

    public void EnumeratePlistChildKeys(Rhino.PersistentSettings persistentSettings, Dictionary<string, Rhino.PersistentSettings> settingValueDictionary)
    {
      if (!(persistentSettings?.SyncChildKeys == true))  // only sync keys if SyncChildKeys is set to true
        return;
      persistentSettings.SyncChildKeys = false;
      var searchKey = (PlistKeyFromPersistentSettings(persistentSettings)).TrimEnd('.') + ".";
      var offset = searchKey.Length;
      var keys = KeysForPlugIn(persistentSettings.Parent.PlugInId, searchKey);
      foreach (var key in keys)
      {
        var idx = key.IndexOf('.', offset);
        if (idx >= offset)
        {
          var s = key.Substring(offset, idx - offset);
          persistentSettings.AddChild(s);
        }
      }
    }

    public void TryGetPlistValue(Rhino.PersistentSettings persistentSettings, string key, Func<string, Rhino.SettingValue> newSettingValue)
    {
      var plistKey = PlistKeyFromPersistentSettings(persistentSettings);
      if (!string.IsNullOrEmpty(plistKey))
      {
        GetPlistValueHelper(plistKey.TrimEnd('.') + "." + key, key, null, newSettingValue);
      }
    }

    public string GetPlistValue(Rhino.SettingValue settingValue)
    {
      var plistKey = PlistKeyFromSettingValue(settingValue, out _, out _);
      if (!string.IsNullOrEmpty(plistKey))
      {
        return GetPlistValueHelper(plistKey, settingValue.Name, settingValue, null);
      }
      return settingValue.ValueString;
    }

    string GetPlistValueHelper(string fullPath, string key, Rhino.SettingValue settingValue, Func<string, Rhino.SettingValue> newSettingValue)
    {
      try
      {
        using (var plistKey = new NSString(fullPath))
        {
          using (var value = RhinoUserDefaults.ValueForKey(plistKey))
          {
            if (value == null)
              return settingValue?.ValueString;

            if (settingValue == null && newSettingValue != null)
              settingValue = newSettingValue(key);

            if (settingValue == null)   // ValueString is not checked for null/empty.  An empty string is a valid setting
              return null;

            var nsString = value as NSString;
            if (nsString != null)
            {
              if (settingValue.RuntimeType == typeof(Rectangle))
              {
                Rectangle rect;
                if (Rhino.SettingValue.TryGetRectangleTLRB(nsString, out rect))
                  settingValue.ValueString = Rhino.SettingValue.RectangleToString(rect);
              }
              else
                settingValue.ValueString = nsString;
              return settingValue.ValueString;
            }

            var nsNumber = value as NSNumber;
            if (nsNumber != null)
            {
              if (settingValue.RuntimeType == typeof(bool))
                settingValue.ValueString = Rhino.SettingValue.BoolToString(nsNumber.BoolValue);
              else if (settingValue.RuntimeType == typeof(int))
                settingValue.ValueString = Rhino.SettingValue.IntegerToString(nsNumber.Int32Value);
              else
                settingValue.ValueString = Rhino.SettingValue.DoubleToString(nsNumber.DoubleValue);
              return settingValue.ValueString;
            }

            var nsData = value as NSData;
            if (nsData != null)
            {
              if (settingValue.RuntimeType == typeof(Color))
              {
                Color clr;
                MacPlatformService.TryGetColor(nsData, out clr);
                settingValue.ValueString = Rhino.SettingValue.ColorToString(clr);
              }
              return settingValue.ValueString;
            }

            var nsDict = value as NSDictionary;
            if (nsDict != null)
            {
              var array = new KeyValuePair<string, string>[nsDict.Count];
              var inx = 0;
              foreach (var kv in nsDict)
                array[inx++] = new KeyValuePair<string, string>(kv.Key.ToString(), kv.Value.ToString());
              settingValue.ValueString = Rhino.PersistentSettingsConverter.ToString(array);
              settingValue.RuntimeType = array.GetType();
              return settingValue.ValueString;
            }

            var nsArray = value as NSArray;
            if (nsArray != null)
            {
              if (settingValue.RuntimeType == null || typeof(string[]) == settingValue.RuntimeType)
              {
                var array = new string[nsArray.Count];
                for (nuint ui = 0, count = nsArray.Count; ui < count; ui++)
                  array[ui] = nsArray.GetItem<NSString>(ui)?.ToString() ?? string.Empty;
                settingValue.ValueString = Rhino.PersistentSettingsConverter.ToString(array);
                settingValue.RuntimeType = array.GetType();
              }
              else if (settingValue.RuntimeType == typeof(Color))
              {
                var array = GetIntArrayValue(nsArray, 4);
                if (array != null)
                  settingValue.ValueString = Rhino.SettingValue.ColorToString(Color.FromArgb(array[0], array[1], array[2], array[3]));
              }
              else if (settingValue.RuntimeType == typeof(Size))
              {
                var array = GetIntArrayValue(nsArray, 2);
                if (array != null)
                  settingValue.ValueString = Rhino.SettingValue.SizeToString(new Size(array[0], array[1]));
              }
              else if (settingValue.RuntimeType == typeof(Point))
              {
                var array = GetIntArrayValue(nsArray, 2);
                if (array != null)
                  settingValue.ValueString = Rhino.SettingValue.PointToString(new Point(array[0], array[1]));
              }
              else if (settingValue.RuntimeType == typeof(Rectangle))
              {
                var array = GetIntArrayValue(nsArray, 4);
                if (array != null)
                  settingValue.ValueString = Rhino.SettingValue.RectangleToString(Rectangle.FromLTRB(array[0], array[1], array[2], array[3]));
              }
              else if (settingValue.RuntimeType == typeof(Rhino.Geometry.Point3d))
              {
                var array = GetDoubleArrayValue(nsArray, 3);
                if (array != null)
                  settingValue.ValueString = Rhino.SettingValue.Point3dToString(new Rhino.Geometry.Point3d(array[0], array[1], array[2]));
              }

              return settingValue.ValueString;
            }

            settingValue.ValueString = value.ToString();
          }
        }
      }
      catch (Exception ex)
      {
        for (var e = ex; (e != null); e = e.InnerException)
        {

        }
      }
      return settingValue.ValueString;
    }

    private static int[] GetIntArrayValue(NSArray array, uint requiredLength)
    {
      if (array == null || array.Count < requiredLength)
        return null;
      var returnValue = new int[requiredLength];
      var index = 0;
      for (nuint ui = 0, count = array.Count; ui < count; ui++)
      {
        var nsObject = array.GetItem<NSObject>(ui);
        var nsNumber = nsObject as NSNumber;
        if (nsNumber == null)
          continue;
        returnValue[index++] = nsNumber.Int32Value;
        if (index == requiredLength)
          break;
      }
      return (index == requiredLength) ? returnValue : null;
    }
    private static double[] GetDoubleArrayValue(NSArray array, uint requiredLength)
    {
      if (array == null || array.Count < requiredLength)
        return null;
      var returnValue = new double[requiredLength];
      var index = 0;
      for (nuint ui = 0, count = array.Count; ui < count; ui++)
      {
        var nsObject = array.GetItem<NSObject>(ui);
        var nsNumber = nsObject as NSNumber;
        if (nsNumber == null)
          continue;
        returnValue[index++] = nsNumber.DoubleValue;
        if (index == requiredLength)
          break;
      }
      return (index == requiredLength) ? returnValue : null;
    }

    bool DirectReadValue(NSUserDefaults plist, string plistKey, ref Rhino.PersistentSettings persistentSettings, string settingsKey)
    {
      var obj = plist.ValueForKey(new NSString(plistKey));
      if (obj == null)
        return false;

      var nsString = obj as NSString;
      if (nsString != null)
      {
        persistentSettings.SetString(settingsKey, nsString);
        return true;
      }

      var number = obj as NSNumber;
      if (number != null)
      {
        if (number.Class.Name.Equals("__NSCFBoolean", StringComparison.Ordinal))
          persistentSettings.SetBool(settingsKey, number.BoolValue);
        else
          persistentSettings.SetString(settingsKey, number.ToString());
        return true;
      }

      var nsData = obj as NSData;
      if (nsData != null)
      {
        Color color;
        if (MacPlatformService.TryGetColor(nsData, out color))
          persistentSettings.SetColor(settingsKey, color);
        return true;
      }

      var nsDictionary = obj as NSDictionary;
      if (nsDictionary != null)
      {
        var array = new KeyValuePair<string, string>[nsDictionary.Count];
        var index = 0;
        foreach (var p in nsDictionary)
        {
          array[index++] = new KeyValuePair<string, string>(p.Key.ToString(), p.Value.ToString());
        }
        persistentSettings.SetStringDictionary(settingsKey, array);
        return true;
      }

      var nsArray = obj as NSArray;
      if (nsArray != null)
      {
        var array = new string[nsArray.Count];
        for (nuint ui = 0, count = nsArray.Count; ui < count; ui++)
          array[ui] = nsArray.GetItem<NSString>(ui)?.ToString() ?? string.Empty;
        persistentSettings.SetStringList(settingsKey, array);
        return true;
      }

      persistentSettings.SetString(settingsKey, obj.ToString());
      return true;
    }

    public bool ReadFromPlist(Guid plugInId, ref Rhino.PersistentSettings persistentSettings, Func<string, Rhino.PersistentSettings> commandSettings)
    {
      return true;
    }

    bool TryGetPlugInIdFromFileName(string fileName, out Guid plugInId, out bool isPlugIn, out bool isWindowsPositions)
    {
      plugInId = Guid.Empty;
      isPlugIn = false;
      isWindowsPositions = false;
      try
      {
        if (String.IsNullOrEmpty(fileName))
          return false;
        isWindowsPositions = fileName.IndexOf("window_positions", StringComparison.OrdinalIgnoreCase) >= 0;
        var startIndex = fileName.IndexOf($"Plug-ins{System.IO.Path.DirectorySeparatorChar}", StringComparison.OrdinalIgnoreCase);
        isPlugIn = startIndex >= 0;
        if (isPlugIn)
        {
          startIndex += "Plug-ins".Length + 1;
          var startOfGuid = fileName.IndexOf('(', startIndex);
          var endOfGuid = startOfGuid < 0 ? startOfGuid : fileName.IndexOf(')', startOfGuid + 1);
          if (endOfGuid <= startOfGuid)
            return false;
          plugInId = new Guid(fileName.Substring(startOfGuid + 1, endOfGuid - startOfGuid - 1));
        }
        else
          plugInId = Rhino.RhinoApp.CurrentRhinoId;

        return true;
      }
      catch
      {
        return false;
      }
    }
    private Dictionary<string, string> TryGetSettingsRemap()
    {
      var returnValue = new Dictionary<string, string>();
      try
      {
        using (var stream = this.GetType().Assembly.GetManifestResourceStream("RhinoMac.Resources.settings_remap.txt"))
        using (var reader = new System.IO.StreamReader(stream))
        {
          string textline = null;
          while ((textline = reader.ReadLine()) != null)
          {
            textline = textline.Trim();
            if (string.IsNullOrEmpty(textline) || !textline.StartsWith("\"", StringComparison.Ordinal))
              continue;
            textline = textline.Trim('"');
            var items = textline.Split('"');
            if (items == null || items.Length < 3)
              continue;
            returnValue.Add(items[0], items[2]);
          }
        }
        return returnValue;
      }
      catch
      {
        return returnValue;
      }
    }

    public void DeleteItem(Rhino.PersistentSettings persistentSettings, string key)
    {
      NSUserDefaults userDefaults = null;
      try
      {
        userDefaults = RhinoUserDefaults;
        var prefix = PlistKeyFromPersistentSettings(persistentSettings).TrimEnd('.') + ".";
        var removeKey = prefix + key;
        userDefaults.RemoveObject(removeKey);
        userDefaults.Synchronize();
      }
      catch (Exception)
      {
      }
      finally
      {
        if (UseDefaultsPlist)
          userDefaults?.Dispose();
      }
    }

    public void DeleteChild(Rhino.PersistentSettings persistentSettings, string key)
    {
      var userDefaults = RhinoUserDefaults;
      try
      {
        var keys = KeysForPlugIn(persistentSettings.Parent.PlugInId, null);
        var removeKeyPrefix = PlistKeyFromPersistentSettings(persistentSettings).TrimEnd('.') + "." + key + ".";
        var count = 0;
        foreach (var plistKey in keys)
        {
          if (!plistKey.StartsWith(removeKeyPrefix, StringComparison.Ordinal))
            continue;
          userDefaults.RemoveObject(plistKey);
          count++;
        }
        if (count > 0)
          userDefaults.Synchronize();
      }
      catch (Exception)
      {
      }
      finally
      {
        if (UseDefaultsPlist)
          userDefaults?.Dispose();
      }
    }

    void DeletePlugInKeys(Guid plugInId)
    {
      var userDefaults = RhinoUserDefaults;
      try
      {
        var keys = KeysForPlugIn(plugInId, null);
        foreach (var key in keys)
        {
          if (key.Contains("window-positions"))
            continue;
          userDefaults.RemoveObject(key);
        }
        if (keys.Count > 0)
          userDefaults.Synchronize();
      }
      catch (Exception)
      {
      }
      finally
      {
        if (UseDefaultsPlist)
          userDefaults?.Dispose();
      }
    }

    public void DeleteSettingsFile(string fileName)
    {
      if( TryGetPlugInIdFromFileName(fileName, out Guid plugInId, out bool isPlugIn, out bool isWindowsPositions))
      {
        if (!isWindowsPositions)
          DeletePlugInKeys(plugInId);
      }
      var key = KeyFromFileName(fileName);
      if (string.IsNullOrEmpty(key))
        return;
      NSUserDefaults.StandardUserDefaults.RemoveObject(key);
      NSUserDefaults.StandardUserDefaults?.Synchronize();
    }
  }
}
