// Stand-in for the game (its own assembly): mod loading, logging, settings, localization and the
// small helpers the mod calls. Only the members the mod uses, doing the game's plain work.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Keeps the game calls the mod makes as in-memory state: log lines go to the console with a level
/// prefix, prefs and translations live in static dictionaries, held keys live in a static set, and
/// a tooltip is appended to the player's tooltips list.
/// </summary>
public interface IModApi
{
    void InitMod(Mod _modInstance);
}

/// <summary>A loaded mod: its name and folder.</summary>
public class Mod
{
    public string Name;
    public string Path;
}

public static class Log
{
    public static void Out(string _s) => Console.WriteLine("INF " + _s);
    public static void Warning(string _s) => Console.WriteLine("WRN " + _s);
    public static void Error(string _s) => Console.WriteLine("ERR " + _s);
}

public static class GameIO
{
    /// <summary>The user's game data folder; the host may point it elsewhere.</summary>
    public static string UserGameDataDir = System.IO.Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GameData");

    public static string GetUserGameDataDir() => UserGameDataDir;
}

public static class Localization
{
    public static readonly Dictionary<string, string> dictionary = new Dictionary<string, string>();

    public static bool Exists(string _key, bool _caseInsensitive = false) =>
        _key != null && dictionary.ContainsKey(_key);

    // A key without a translation shows as the key itself.
    public static string Get(string _key, bool _caseInsensitive = false) =>
        _key != null && dictionary.TryGetValue(_key, out string text) ? text : _key;
}

public static class StringParsers
{
    public static bool TryParseBool(string _input, out bool _result) => bool.TryParse(_input?.Trim(), out _result);

    public static float ParseFloat(string _input) => float.Parse(_input, NumberStyles.Float, CultureInfo.InvariantCulture);
}

public static class StringExtensions
{
    public static bool EqualsCaseInsensitive(this string _s, string _other) =>
        string.Equals(_s, _other, StringComparison.OrdinalIgnoreCase);
}

public enum EnumGamePrefs
{
    LootRespawnDays
}

public static class GamePrefs
{
    static readonly Dictionary<EnumGamePrefs, int> ints = new Dictionary<EnumGamePrefs, int>();

    public static int GetInt(EnumGamePrefs _pref) => ints.TryGetValue(_pref, out int v) ? v : 0;

    public static void Set(EnumGamePrefs _pref, int _value) => ints[_pref] = _value;
}

/// <summary>World time runs 1000 ticks per in-game hour; days are numbered from 1.</summary>
public static class GameUtils
{
    public static int WorldTimeToHours(ulong _worldTime) => (int)(_worldTime / 1000UL % 24UL);

    public static int WorldTimeToDays(ulong _worldTime) => (int)(_worldTime / 24000UL) + 1;
}

public class CachedStringFormatter<T>
{
    readonly Func<T, string> formatter;
    bool hasValue;
    T lastValue;
    string lastText;

    public CachedStringFormatter(Func<T, string> _formatter)
    {
        formatter = _formatter;
    }

    public string Format(T _value)
    {
        if (!hasValue || !EqualityComparer<T>.Default.Equals(_value, lastValue))
        {
            lastValue = _value;
            lastText = formatter(_value);
            hasValue = true;
        }
        return lastText;
    }
}

public class CachedStringFormatterXuiRgbaColor
{
}

public enum PassiveEffects
{
    SmeltingSpeed
}

public class TagGroup
{
    public class Global
    {
    }
}

public struct FastTags<T>
{
    public string[] Names;

    public static FastTags<T> Parse(string _tags) =>
        new FastTags<T> { Names = (_tags ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) };
}

public class DataItem<T>
{
    public T Value;

    public DataItem(T _value)
    {
        Value = _value;
    }
}

/// <summary>NGUI's input camera: which keys are held down.</summary>
public static class UICamera
{
    public static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();

    public static bool GetKey(KeyCode _key) => heldKeys.Contains(_key);
}

public class GameManager
{
    public static GameManager Instance;

    public World World;

    public static void ShowTooltip(EntityPlayerLocal _player, string _text, string _alertSound = "", string _sound = null)
    {
        _player?.tooltips.Add(_text);
    }
}

public class GameStateManager
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void StartGame(bool _offline)
    {
    }
}
