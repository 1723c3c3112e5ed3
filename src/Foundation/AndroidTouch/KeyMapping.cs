/*
 * Turns keyboard events into injected touches. A list of mapping models is split into at most one
 * joystick (Type 2) and any number of single-key touches (Type 1), all sharing the same injection
 * delegate. Every key event goes to the joystick and to every key touch, and each of them ignores
 * keys it does not own. Loading always clears first, and clearing resets, so any touch still held
 * is lifted before its owner is discarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ZalveLix.Models;

namespace ZalveLix.Foundation.AndroidTouch;

public class KeyMapping
{
    /// <summary>
    /// Passed unchanged to every service; each call gives action, x, y, width, height and touch ID,
    /// and the delegate returns whether the injection succeeded.
    /// </summary>
    private readonly Func<int, int, int, int, int, int, bool> _injectMultiTouchEvent;
    private VirtualJoystick _joystickService;
    private readonly List<KeyTouch> _keyServices;

    public KeyMapping(Func<int, int, int, int, int, int, bool> injectMultiTouchEvent)
    {
        _injectMultiTouchEvent = injectMultiTouchEvent ??
                                 throw new ArgumentNullException(nameof(injectMultiTouchEvent));
        _keyServices = new List<KeyTouch>();
    }

    /// <summary>
    /// keyMappings is keyed by position among the Type 1 models only, not in the whole list: with
    /// models [joystick, A, B], A is index 0 and B is index 1. Models without an entry are skipped
    /// with a warning, as are all of them when keyMappings is null. A null models list throws on
    /// Count.
    /// </summary>
    public void LoadFromModels(List<KeyMappingModel> models, Dictionary<int, Key> keyMappings = null)
    {
        // Clearing before the empty check means an empty list still drops the previous mappings.
        Clear();

        if (models.Count == 0)
        {
            Serilog.Log.Warning("No key mapping models to load");
            return;
        }

        // Only the first Type 2 model becomes the joystick; any others are ignored after the
        // warning.
        var joystickModels = models.Where(m => m.Type == 2).ToList();
        if (joystickModels.Count > 1)
        {
            Serilog.Log.Warning("Multiple joystick models found, only the first one will be used");
        }

        if (joystickModels.Count > 0)
        {
            _joystickService = new VirtualJoystick(joystickModels[0], _injectMultiTouchEvent);
            Serilog.Log.Information(
                "Joystick service loaded with keys: Up={Up}, Down={Down}, Left={Left}, Right={Right}",
                _joystickService.KeyConfig.UpKey,
                _joystickService.KeyConfig.DownKey,
                _joystickService.KeyConfig.LeftKey,
                _joystickService.KeyConfig.RightKey);
        }

        var keyModels = models.Where(m => m.Type == 1).ToList();
        for (var i = 0; i < keyModels.Count; i++)
        {
            var model = keyModels[i];

            if (keyMappings == null || !keyMappings.TryGetValue(i, out var key))
            {
                Serilog.Log.Warning("No key mapping provided for key model at index {Index}, skipping", i);
                continue;
            }

            _keyServices.Add(new KeyTouch(model, key, _injectMultiTouchEvent));
        }

        Serilog.Log.Information("KeyMappingService loaded: Joystick={HasJoystick}, Keys={KeyCount}",
            _joystickService != null, _keyServices.Count);
    }


    /// <summary>
    /// Same load, except that each key comes from the model's own MappedKey, so no index table is
    /// needed and no Type 1 model is skipped.
    /// </summary>
    public void LoadFromModelsWithKeyInfo(List<KeyMappingModel> models)
    {
        Clear();

        if (models.Count == 0)
        {
            Serilog.Log.Warning("No key mapping models to load");
            return;
        }

        var joystickModels = models.Where(m => m.Type == 2).ToList();
        if (joystickModels.Count > 1)
        {
            Serilog.Log.Warning("Multiple joystick models found, only the first one will be used");
        }

        if (joystickModels.Count > 0)
        {
            _joystickService = new VirtualJoystick(joystickModels[0], _injectMultiTouchEvent);
            Serilog.Log.Information(
                "Joystick service loaded with keys: Up={Up}, Down={Down}, Left={Left}, Right={Right}",
                _joystickService.KeyConfig.UpKey,
                _joystickService.KeyConfig.DownKey,
                _joystickService.KeyConfig.LeftKey,
                _joystickService.KeyConfig.RightKey);
        }

        // As in LoadFromModels, the ArgumentException KeyTouch throws for a null CenterPosition is
        // not caught, so one bad model aborts the load after the old mappings are cleared.
        _keyServices.AddRange(
            from model in models.Where(m => m.Type == 1).ToList()
            select
                new KeyTouch(model, model.MappedKey, _injectMultiTouchEvent));

        Serilog.Log.Information("KeyMappingService loaded: Joystick={HasJoystick}, Keys={KeyCount}",
            _joystickService != null, _keyServices.Count);
    }

    public void HandleKeyDown(Key key)
    {
        // A key that is both a joystick direction and some KeyTouch's key drives both, because the
        // loop below runs whatever the joystick branch did.
        if (_joystickService != null && _joystickService.IsJoystickKey(key))
        {
            _joystickService.HandleKeyDown(key);
        }

        foreach (var service in _keyServices)
        {
            service.HandleKeyDown(key);
        }
    }

    public void HandleKeyUp(Key key)
    {
        if (_joystickService != null && _joystickService.IsJoystickKey(key))
        {
            _joystickService.HandleKeyUp(key);
        }

        foreach (var service in _keyServices)
        {
            service.HandleKeyUp(key);
        }
    }

    /// <summary>
    /// Lifts every held touch and returns its ID but keeps the loaded services, so mapping works
    /// again on the next key press.
    /// </summary>
    public void Reset()
    {
        _joystickService?.Reset();

        foreach (var service in _keyServices)
        {
            service.Reset();
        }

        Serilog.Log.Information("All key mapping services reset");
    }

    /// <summary>
    /// Reset has to run before the services are dropped, or their touches would stay down with no
    /// owner left to send ACTION_UP.
    /// </summary>
    public void Clear()
    {
        Reset();
        _joystickService = null;
        _keyServices.Clear();

        Serilog.Log.Information("All key mapping services cleared");
    }

    public VirtualJoystick JoystickService => _joystickService;
    /// <summary>
    /// AsReadOnly wraps the live list, so later loads and clears show through a wrapper obtained
    /// earlier.
    /// </summary>
    public IReadOnlyList<KeyTouch> KeyServices => _keyServices.AsReadOnly();
    public bool HasJoystick => _joystickService != null;
    public int KeyCount => _keyServices.Count;
}
