/*
 * Emulates an on-screen joystick driven by four direction keys: the set of held keys picks one of
 * nine points from the model, and a single touch is dragged between those points. The first
 * direction pressed starts a touch at the center with ACTION_DOWN and moves it straight to the
 * direction point. Each later change sends ACTION_MOVE, and releasing the last direction sends
 * ACTION_UP at the last point and returns the touch ID. The key handlers only update four flags
 * and call UpdateJoystickState when a flag actually flips, so the whole touch lifecycle lives in
 * that one method.
 */
using System;
using System.Windows.Input;
using Serilog;
using ZalveLix.Models;

namespace ZalveLix.Foundation.AndroidTouch;

public class VirtualJoystick
{
    private readonly KeyMappingModel _model;
    private readonly Func<int, int, int, int, int, int, bool> _injectMultiTouchEvent;
    /// <summary>
    /// Taken from the model, or a new JoystickKeyConfig when the model has none.
    /// </summary>
    private readonly JoystickKeyConfig _keyConfig;
    private static int _globalTouchIdCounter = 0;
    private static readonly object _lockObject = new();
    private int _currentTouchId;
    private bool _isUpPressed;
    private bool _isDownPressed;
    private bool _isLeftPressed;
    private bool _isRightPressed;
    /// <summary>
    /// _isTouching, _currentTouchId and _lastDirectionPoint describe the one live touch; they are
    /// set together when a touch starts and cleared together when it ends or on Reset.
    /// </summary>
    private bool _isTouching;
    /// <summary>
    /// Kept so that the final ACTION_UP lands where the last MOVE went rather than at the center.
    /// </summary>
    private PointEx _lastDirectionPoint;

    // 触摸动作常量
    public const int ACTION_DOWN = 0;
    /// <summary>
    /// Action codes passed as the first argument of the injection delegate.
    /// </summary>
    public const int ACTION_UP = 1;
    public const int ACTION_MOVE = 2;

    public VirtualJoystick(KeyMappingModel model, Func<int, int, int, int, int, int, bool> injectMultiTouchEvent)
    {
        _model = model ?? throw new ArgumentNullException(nameof(model));
        _injectMultiTouchEvent = injectMultiTouchEvent ?? throw new ArgumentNullException(nameof(injectMultiTouchEvent));
        _keyConfig = model.JoystickKeys ?? new JoystickKeyConfig();
        _isTouching = false;
        _currentTouchId = 0;

        ValidateModel();
        Log.Information("VirtualJoystick initialized with keys: Up={Up}, Down={Down}, Left={Left}, Right={Right}",
            _keyConfig.UpKey, _keyConfig.DownKey, _keyConfig.LeftKey, _keyConfig.RightKey);
    }

    private void ValidateModel()
    {
        if (_model.Type != 2)
        {
            Log.Error("KeyMappingModel Type must be 2 (Joystick), but got {Type}", _model.Type);
            throw new ArgumentException("KeyMappingModel Type must be 2 (Joystick)", nameof(_model));
        }

        // All nine points are required because some combination of held keys can select each of
        // them.
        if (_model.CenterPosition == null || _model.TopPosition == null || _model.BottomPosition == null ||
            _model.LeftPosition == null || _model.RightPosition == null ||
            _model.TopLeftPosition == null || _model.TopRightPosition == null ||
            _model.BottomLeftPosition == null || _model.BottomRightPosition == null)
        {
            Log.Error("All direction positions must be initialized in KeyMappingModel");
            throw new ArgumentException("All direction positions must be initialized", nameof(_model));
        }

        if (_model.Width <= 0 || _model.Height <= 0)
        {
            Log.Warning("Model Width or Height is invalid: Width={Width}, Height={Height}", _model.Width, _model.Height);
        }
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

    public bool IsJoystickKey(Key key) => _keyConfig.IsJoystickKey(key);

    /// <summary>
    /// Because of the else-if chain, a key configured for more than one direction counts only as
    /// the first match in the order Up, Down, Left, Right.
    /// </summary>
    public void HandleKeyDown(Key key)
    {
        bool stateChanged = false;

        if (key == _keyConfig.UpKey)
        {
            if (!_isUpPressed)
            {
                _isUpPressed = true;
                stateChanged = true;
            }
        }
        else if (key == _keyConfig.DownKey)
        {
            if (!_isDownPressed)
            {
                _isDownPressed = true;
                stateChanged = true;
            }
        }
        else if (key == _keyConfig.LeftKey)
        {
            if (!_isLeftPressed)
            {
                _isLeftPressed = true;
                stateChanged = true;
            }
        }
        else if (key == _keyConfig.RightKey)
        {
            if (!_isRightPressed)
            {
                _isRightPressed = true;
                stateChanged = true;
            }
        }

        // An auto-repeated KeyDown for a direction already held leaves stateChanged false, so no
        // duplicate MOVE is sent.
        if (stateChanged)
        {
            Log.Debug("Joystick key pressed: {Key}, State: Up={Up}, Down={Down}, Left={Left}, Right={Right}",
                key, _isUpPressed, _isDownPressed, _isLeftPressed, _isRightPressed);
            UpdateJoystickState();
        }
    }

    public void HandleKeyUp(Key key)
    {
        bool stateChanged = false;

        if (key == _keyConfig.UpKey)
        {
            if (_isUpPressed)
            {
                _isUpPressed = false;
                stateChanged = true;
            }
        }
        else if (key == _keyConfig.DownKey)
        {
            if (_isDownPressed)
            {
                _isDownPressed = false;
                stateChanged = true;
            }
        }
        else if (key == _keyConfig.LeftKey)
        {
            if (_isLeftPressed)
            {
                _isLeftPressed = false;
                stateChanged = true;
            }
        }
        else if (key == _keyConfig.RightKey)
        {
            if (_isRightPressed)
            {
                _isRightPressed = false;
                stateChanged = true;
            }
        }

        if (stateChanged)
        {
            Log.Debug("Joystick key released: {Key}, State: Up={Up}, Down={Down}, Left={Left}, Right={Right}",
                key, _isUpPressed, _isDownPressed, _isLeftPressed, _isRightPressed);
            UpdateJoystickState();
        }
    }

    /// <summary>
    /// Example: press Up, giving ACTION_DOWN at the center and a MOVE to Top; press Left, giving a
    /// MOVE to TopLeft; release Up, giving a MOVE to Left; release Left, giving ACTION_UP at Left
    /// and releasing the ID.
    /// </summary>
    private void UpdateJoystickState()
    {
        PointEx targetPoint = GetCurrentDirectionPoint();

        if (_isUpPressed || _isDownPressed || _isLeftPressed || _isRightPressed)
        {
            if (!_isTouching)
            {
                _currentTouchId = TouchIdManager.Allocate();
                SendTouchDown(_model.CenterPosition);
                _isTouching = true;
                Log.Debug("New touch session started with TouchID={TouchId}", _currentTouchId);
                // The touch goes down at the center and then moves, so the receiving side sees a
                // drag from the center outward rather than a tap at the edge.
                SendTouchMove(targetPoint);
            }
            else
            {
                SendTouchMove(targetPoint);
            }
            _lastDirectionPoint = targetPoint;
        }
        else
        {
            if (_isTouching)
            {
                SendTouchUp(_lastDirectionPoint);
                TouchIdManager.Release(_currentTouchId);
                Log.Debug("Touch session ended with TouchID={TouchId}", _currentTouchId);
                _isTouching = false;
                _lastDirectionPoint = null;
                _currentTouchId = 0;
            }
        }
    }

    /// <summary>
    /// Diagonals are checked before single directions, Up before Down and Left before Right. So Up
    /// plus Down gives Top, Left plus Right gives Left, and Up, Down and Left together give
    /// TopLeft. With nothing held it returns the center, which UpdateJoystickState does not use
    /// because its release branch sends UP at the last point.
    /// </summary>
    private PointEx GetCurrentDirectionPoint()
    {
        if (_isUpPressed && _isLeftPressed)
            return _model.TopLeftPosition;
        if (_isUpPressed && _isRightPressed)
            return _model.TopRightPosition;
        if (_isDownPressed && _isLeftPressed)
            return _model.BottomLeftPosition;
        if (_isDownPressed && _isRightPressed)
            return _model.BottomRightPosition;
        if (_isUpPressed)
            return _model.TopPosition;
        if (_isDownPressed)
            return _model.BottomPosition;
        if (_isLeftPressed)
            return _model.LeftPosition;
        if (_isRightPressed)
            return _model.RightPosition;

        return _model.CenterPosition;
    }

    private void SendTouchDown(PointEx point)
    {
        // The int casts truncate coordinates and the model size toward zero; for example, 99.7
        // becomes 99.
        var x = (int)point.X;
        var y = (int)point.Y;
        var touchWidth = (int)_model.Width;
        var touchHeight = (int)_model.Height;

        var result = _injectMultiTouchEvent(ACTION_DOWN, x, y, touchWidth, touchHeight, _currentTouchId);
        if (result)
        {
            Log.Information("Joystick ACTION_DOWN: TouchID={TouchId}, Center=({X}, {Y})", _currentTouchId, x, y);
        }
        else
        {
            Log.Warning("Joystick ACTION_DOWN failed: TouchID={TouchId}, Position=({X}, {Y})", _currentTouchId, x, y);
        }
    }

    private void SendTouchMove(PointEx point)
    {
        var x = (int)point.X;
        var y = (int)point.Y;
        var touchWidth = (int)_model.Width;
        var touchHeight = (int)_model.Height;

        // A MOVE result is only logged at debug level; a failed move changes no state.
        var result = _injectMultiTouchEvent(ACTION_MOVE, x, y, touchWidth, touchHeight, _currentTouchId);
        Log.Debug("Joystick ACTION_MOVE: TouchID={TouchId}, Position=({X}, {Y}), Result={Result}",
            _currentTouchId, x, y, result);
    }

    private void SendTouchUp(PointEx point)
    {
        var x = (int)point.X;
        var y = (int)point.Y;
        var touchWidth = (int)_model.Width;
        var touchHeight = (int)_model.Height;

        var result = _injectMultiTouchEvent(ACTION_UP, x, y, touchWidth, touchHeight, _currentTouchId);
        if (result)
        {
            Log.Information("Joystick ACTION_UP: TouchID={TouchId}, Position=({X}, {Y})", _currentTouchId, x, y);
        }
        else
        {
            Log.Warning("Joystick ACTION_UP failed: TouchID={TouchId}, Position=({X}, {Y})", _currentTouchId, x, y);
        }
    }

    /// <summary>
    /// Sends ACTION_UP only for a live touch, then clears every flag directly without sending MOVE
    /// events, so the next press starts a fresh touch at the center.
    /// </summary>
    public void Reset()
    {
        if (_isTouching && _lastDirectionPoint != null)
        {
            Log.Information("Resetting Joystick, sending final ACTION_UP with TouchID={TouchId}", _currentTouchId);
            SendTouchUp(_lastDirectionPoint);
            TouchIdManager.Release(_currentTouchId);
        }

        _isUpPressed = false;
        _isDownPressed = false;
        _isLeftPressed = false;
        _isRightPressed = false;
        _isTouching = false;
        _lastDirectionPoint = null;
        _currentTouchId = 0;
    }

    public int CurrentTouchId => _currentTouchId;
    public bool IsTouching => _isTouching;
    public JoystickKeyConfig KeyConfig => _keyConfig;
}
