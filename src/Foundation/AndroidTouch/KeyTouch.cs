/*
 * Maps one key to a tap: while the key is down, a single touch is held at the model's center point
 * with the model's width and height. Press and release are filtered to the mapped key and to real
 * state changes, so repeated KeyDown events send only one ACTION_DOWN. Each press takes a touch ID
 * from TouchIdManager and gives it back after ACTION_UP. The constructor rejects a model that is
 * not Type 1 or has no CenterPosition.
 */
using System;
using System.Windows.Input;
using Serilog;
using ZalveLix.Models;

namespace ZalveLix.Foundation.AndroidTouch;

public class KeyTouch
{
    private readonly KeyMappingModel _model;
    private readonly Func<int, int, int, int, int, int, bool> _injectMultiTouchEvent;
    private readonly Key _mappedKey;
    /// <summary>
    /// _isPressed and _currentTouchId change together: while pressed, the ID is the one allocated;
    /// otherwise it is 0.
    /// </summary>
    private bool _isPressed;
    private static int _globalTouchIdCounter = 0;
    private static readonly object _lockObject = new();
    private int _currentTouchId;

    // 触摸动作常量
    public const int ACTION_DOWN = 0;
    /// <summary>
    /// Action codes passed as the first argument of the injection delegate; KeyTouch itself sends
    /// only DOWN and UP.
    /// </summary>
    public const int ACTION_UP = 1;
    public const int ACTION_MOVE = 2;

    public KeyTouch(KeyMappingModel model, Key mappedKey,
        Func<int, int, int, int, int, int, bool> injectMultiTouchEvent)
    {
        _model = model ?? throw new ArgumentNullException(nameof(model));
        _mappedKey = mappedKey;
        _injectMultiTouchEvent = injectMultiTouchEvent ?? throw new ArgumentNullException(nameof(injectMultiTouchEvent));
        _isPressed = false;
        _currentTouchId = 0;

        ValidateModel();
    }

    private void ValidateModel()
    {
        if (_model.Type != 1)
        {
            Log.Error("KeyMappingModel Type must be 1 (Key), but got {Type}", _model.Type);
            throw new ArgumentException("KeyMappingModel Type must be 1 (Key)", nameof(_model));
        }

        if (_model.CenterPosition == null)
        {
            Log.Error("CenterPosition cannot be null for Key type");
            throw new ArgumentException("CenterPosition cannot be null", nameof(_model));
        }

        // A non-positive size only logs a warning; it is still sent as the touch size.
        if (_model.Width <= 0 || _model.Height <= 0)
        {
            Log.Warning("Model Width or Height is invalid: Width={Width}, Height={Height}", _model.Width, _model.Height);
        }

        Log.Information("KeyTouchService initialized for Key={Key}, Width={Width}, Height={Height}",
            _mappedKey, _model.Width, _model.Height);
    }

    /// <summary>
    /// 生成全局递增的触摸ID（超过255后从1重新开始）
    /// </summary>
    private static int GenerateNewTouchId()
    {
        lock (_lockObject)
        {
            _globalTouchIdCounter++;
            if (_globalTouchIdCounter > 255)
                _globalTouchIdCounter = 1;

            return _globalTouchIdCounter;
        }
    }

    public void HandleKeyDown(Key key)
    {
        if (key != _mappedKey)
            return;

        // Holding a key produces repeated KeyDown events, and this check keeps them from sending
        // more ACTION_DOWNs or taking more IDs.
        if (_isPressed)
        {
            return;
        }

        _isPressed = true;
        // Allocate throws InvalidOperationException when all ten IDs are held.
        _currentTouchId = TouchIdManager.Allocate();

        SendTouchDown();
        Log.Debug("Key {Key} pressed, TouchID={TouchId}", _mappedKey, _currentTouchId);
    }

    public void HandleKeyUp(Key key)
    {
        if (key != _mappedKey)
            return;

        if (!_isPressed)
        {
            return;
        }

        _isPressed = false;
        // The UP is sent before the ID is released, so the ID cannot be handed out again while
        // this touch is still down.
        SendTouchUp();
        Log.Debug("Key {Key} released, TouchID={TouchId}", _mappedKey, _currentTouchId);
        TouchIdManager.Release(_currentTouchId);
        _currentTouchId = 0;
    }

    /// <summary>
    /// Lifts a held touch the same way a key release does, so a reset during a press still produces
    /// a matching ACTION_UP; when nothing is pressed it only clears state.
    /// </summary>
    public void Reset()
    {
        if (_isPressed)
        {
            Log.Information("Resetting Key[{Key}], sending final ACTION_UP with TouchID={TouchId}",
                _mappedKey, _currentTouchId);
            SendTouchUp();
            TouchIdManager.Release(_currentTouchId);
        }

        _isPressed = false;
        _currentTouchId = 0;
    }

    private void SendTouchDown()
    {
        // The casts truncate toward zero, so a center of (120.9, 340.5) is injected as (120, 340);
        // width and height are truncated the same way.
        var x = (int)_model.CenterPosition.X;
        var y = (int)_model.CenterPosition.Y;
        var touchWidth = (int)_model.Width;
        var touchHeight = (int)_model.Height;

        var result = _injectMultiTouchEvent(ACTION_DOWN, x, y, touchWidth, touchHeight, _currentTouchId);
        if (result)
        {
            Log.Information("Key[{Key}] ACTION_DOWN: TouchID={TouchId}, Position=({X}, {Y})",
                _mappedKey, _currentTouchId, x, y);
        }
        else
        {
            Log.Warning("Key[{Key}] ACTION_DOWN failed: TouchID={TouchId}, Position=({X}, {Y})",
                _mappedKey, _currentTouchId, x, y);
        }
    }

    private void SendTouchUp()
    {
        // UP uses the same center point as DOWN, so the touch lifts where it landed.
        var x = (int)_model.CenterPosition.X;
        var y = (int)_model.CenterPosition.Y;
        var touchWidth = (int)_model.Width;
        var touchHeight = (int)_model.Height;

        var result = _injectMultiTouchEvent(ACTION_UP, x, y, touchWidth, touchHeight, _currentTouchId);
        if (result)
        {
            Log.Information("Key[{Key}] ACTION_UP: TouchID={TouchId}, Position=({X}, {Y})",
                _mappedKey, _currentTouchId, x, y);
        }
        else
        {
            Log.Warning("Key[{Key}] ACTION_UP failed: TouchID={TouchId}, Position=({X}, {Y})",
                _mappedKey, _currentTouchId, x, y);
        }
    }

    public Key MappedKey => _mappedKey;
    public bool IsPressed => _isPressed;
    public int CurrentTouchId => _currentTouchId;
}
