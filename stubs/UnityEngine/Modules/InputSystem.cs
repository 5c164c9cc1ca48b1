// Stand-in for Unity's Input System (UnityEngine.InputSystem): written for this project, only the members its scripts call.
// One pointer device, a mouse, which the host drives (Move, Press, Release, Scroll). Unity queues device events and
// processes them at the start of the next frame; here the enabled actions' callbacks run at once, inside the host's
// call, and the event counts for the next frame's WasPressedThisFrame and delta. No touch device: Touchscreen.current is null.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public class InputAction : IDisposable
    {
        const float pressPoint = 0.5f, tapTime = 0.2f; // Unity's default button press point and tap time

        public struct CallbackContext
        {
            readonly object value;
            internal CallbackContext(InputAction action, object value) { this.action = action; phase = action.phase; this.value = value; }
            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public TValue ReadValue<TValue>() where TValue : struct => action.Cast<TValue>(value);
        }

        static readonly List<InputAction> enabledActions = new List<InputAction>();
        readonly string control;       // the pointer control bound: press, position, delta, scroll or scroll/y
        readonly bool tap;
        bool actuated;
        float pressTime;
        int pressedFrame = -1;

        public string name { get; }
        public InputActionType type { get; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public bool enabled => phase != InputActionPhase.Disabled;
        public event Action<CallbackContext> started, performed, canceled;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            if (binding != null)
            {
                int slash = binding.IndexOf('/');
                string device = slash > 0 ? binding.Substring(0, slash) : "";
                control = slash > 0 ? binding.Substring(slash + 1) : "";
                if ((device != "<Pointer>" && device != "<Mouse>") || Array.IndexOf(new[] { "press", "position", "delta", "scroll", "scroll/y" }, control) < 0
                    || (control == "scroll" || control == "scroll/y") && device != "<Mouse>")
                    throw new NotSupportedException($"Binding '{binding}' is not one of this stand-in's pointer controls.");
            }
            if (!string.IsNullOrEmpty(interactions) && interactions != "tap")
                throw new NotSupportedException($"Interactions '{interactions}': this stand-in knows only 'tap'.");
            tap = interactions == "tap";
            if (!string.IsNullOrEmpty(processors))
                throw new NotSupportedException($"Processors '{processors}' are not supported by this stand-in.");
        }

        public void Enable()
        {
            if (enabled) return;
            phase = InputActionPhase.Waiting;
            actuated = IsActuated(CurrentValue());
            enabledActions.Add(this);
        }

        // Disabling an action in progress cancels it.
        public void Disable()
        {
            if (!enabled) return;
            if (IsInProgress()) Change(InputActionPhase.Canceled, CurrentValue(), InputActionPhase.Waiting);
            enabledActions.Remove(this);
            phase = InputActionPhase.Disabled;
        }

        public void Dispose() => Disable();

        public bool IsInProgress() => phase == InputActionPhase.Started || phase == InputActionPhase.Performed;

        // True in the frame whose input held the press (see the top of the file).
        public bool WasPressedThisFrame() => enabled && pressedFrame == Time.frameCount;

        // The bound control's value; default while disabled.
        public TValue ReadValue<TValue>() where TValue : struct => enabled ? Cast<TValue>(CurrentValue()) : default;

        TValue Cast<TValue>(object value) where TValue : struct
        {
            if (value == null) return default;
            if (value is TValue v) return v;
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{name}' bound to a control of value type '{value.GetType().Name}'.");
        }

        object CurrentValue()
        {
            var mouse = Mouse.current;
            switch (control)
            {
                case "press": return mouse.press.ReadValue();
                case "position": return mouse.position.ReadValue();
                case "delta": return mouse.delta.ReadValue();
                case "scroll": return mouse.scroll.ReadValue();
                case "scroll/y": return mouse.scroll.ReadValue().y;
                default: return null;
            }
        }

        // A button counts from Unity's press point; a value whenever it is not zero.
        bool IsActuated(object value)
        {
            float magnitude = value is float f ? Math.Abs(f) : value is Vector2 v ? (float)Math.Sqrt(v.x * v.x + v.y * v.y) : 0;
            return type == InputActionType.Value && !tap ? magnitude > 0 : magnitude >= pressPoint;
        }

        void Change(InputActionPhase to, object value, InputActionPhase after)
        {
            phase = to;
            var context = new CallbackContext(this, value);
            var handlers = to == InputActionPhase.Started ? started : to == InputActionPhase.Performed ? performed : canceled;
            // Like Unity, an exception in one callback is logged and the others still run.
            foreach (Action<CallbackContext> handler in handlers?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try { handler(context); }
                catch (Exception e) { Debug.LogError($"{e.GetType().Name} while executing '{to}' callbacks of '{name}': {e.Message}\n{e.StackTrace}"); }
            }
            if (phase == to) phase = after;
        }

        // The bound control changed to `value`: run the action's interaction.
        void Drive(object value)
        {
            bool wasActuated = actuated;
            actuated = IsActuated(value);
            if (actuated && !wasActuated) pressedFrame = InputDevice.EventFrame;

            if (tap)
            {
                if (actuated && !wasActuated && phase == InputActionPhase.Waiting)
                {
                    pressTime = Time.time;
                    Change(InputActionPhase.Started, value, InputActionPhase.Started);
                }
                else if (!actuated && phase == InputActionPhase.Started)
                {
                    if (Time.time - pressTime <= tapTime) Change(InputActionPhase.Performed, value, InputActionPhase.Waiting);
                    else Change(InputActionPhase.Canceled, value, InputActionPhase.Waiting);
                }
                return;
            }
            switch (type)
            {
                case InputActionType.PassThrough:
                    Change(InputActionPhase.Performed, value, InputActionPhase.Performed);
                    break;
                case InputActionType.Button when actuated && !wasActuated:
                case InputActionType.Value when actuated:
                    if (phase == InputActionPhase.Waiting) Change(InputActionPhase.Started, value, InputActionPhase.Started);
                    if (phase == InputActionPhase.Started)
                        Change(InputActionPhase.Performed, value, type == InputActionType.Button ? InputActionPhase.Performed : InputActionPhase.Started);
                    break;
                default:
                    if (!actuated && IsInProgress()) Change(InputActionPhase.Canceled, value, InputActionPhase.Waiting);
                    break;
            }
        }

        internal static void ControlChanged(string control)
        {
            foreach (var action in enabledActions.ToArray())
                if (action.enabled && (action.control == control || control == "scroll" && action.control == "scroll/y"))
                    action.Drive(action.CurrentValue());
        }

        // A new world: the old world's actions stop without callbacks.
        internal static void DisableAll()
        {
            foreach (var action in enabledActions) action.phase = InputActionPhase.Disabled;
            enabledActions.Clear();
        }

        // Frame start: a tap held past the tap time is canceled.
        internal static void UpdateTaps()
        {
            foreach (var action in enabledActions.ToArray())
                if (action.tap && action.phase == InputActionPhase.Started && Time.time - action.pressTime > tapTime)
                    action.Change(InputActionPhase.Canceled, action.CurrentValue(), InputActionPhase.Waiting);
        }
    }

    public abstract class InputControl<TValue> where TValue : struct
    {
        internal Func<TValue> read;
        public TValue ReadValue() => read();
    }

    public abstract class InputDevice
    {
        // The frame an event arriving now belongs to: the next one to start (Unity reads input at a frame's start).
        internal static int EventFrame => Time.frameCount + 1;

        // At each frame's start: per-frame motion (delta, scroll) returns to zero, taps held too long cancel.
        internal static void Install()
        {
            PlayerLoop.earlyUpdate += () => { Mouse.current.ResetFrameMotion(); InputAction.UpdateTaps(); };
            PlayerLoop.onReset += () => { InputAction.DisableAll(); Mouse.current.Reset(); };
        }
    }

    public class Pointer : InputDevice
    {
        public static Pointer current => Mouse.current;

        Vector2 pos, motion;
        int motionFrame;
        bool pressed;

        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control delta { get; } = new Vector2Control();
        public ButtonControl press { get; } = new ButtonControl();

        protected Pointer()
        {
            position.read = () => pos;
            delta.read = () => motionFrame >= Time.frameCount ? motion : Vector2.zero;
            press.read = () => pressed ? 1f : 0f;
        }

        // Host-only: the pointer moves to a screen position (pixels).
        public void Move(Vector2 screenPosition)
        {
            if (screenPosition.x == pos.x && screenPosition.y == pos.y) return;
            var moved = motionFrame == EventFrame ? motion : Vector2.zero;
            moved = new Vector2(moved.x + screenPosition.x - pos.x, moved.y + screenPosition.y - pos.y);
            pos = screenPosition;
            motion = moved;
            motionFrame = EventFrame;
            InputAction.ControlChanged("position");
            InputAction.ControlChanged("delta");
        }

        // Host-only: the pointer's button goes down.
        public void Press()
        {
            if (pressed) return;
            pressed = true;
            InputAction.ControlChanged("press");
        }

        // Host-only: the pointer's button comes up.
        public void Release()
        {
            if (!pressed) return;
            pressed = false;
            InputAction.ControlChanged("press");
        }

        internal virtual void Reset()
        {
            pos = motion = Vector2.zero;
            motionFrame = 0;
            pressed = false;
        }

        internal virtual void ResetFrameMotion()
        {
            if (motionFrame < Time.frameCount && (motion.x != 0 || motion.y != 0))
            {
                motion = Vector2.zero;
                InputAction.ControlChanged("delta");
            }
        }
    }

    public class Mouse : Pointer
    {
        public static new Mouse current { get; } = new Mouse();

        Vector2 wheel;
        int wheelFrame;

        public Vector2Control scroll { get; } = new Vector2Control();

        Mouse() { scroll.read = () => wheelFrame >= Time.frameCount ? wheel : Vector2.zero; }

        // Host-only: the wheel turns by `y` (this frame's scroll value sums the turns).
        public void Scroll(float y)
        {
            wheel = new Vector2(0, (wheelFrame == EventFrame ? wheel.y : 0) + y);
            wheelFrame = EventFrame;
            InputAction.ControlChanged("scroll");
        }

        internal override void Reset()
        {
            base.Reset();
            wheel = Vector2.zero;
            wheelFrame = 0;
        }

        internal override void ResetFrameMotion()
        {
            base.ResetFrameMotion();
            if (wheelFrame < Time.frameCount && (wheel.x != 0 || wheel.y != 0))
            {
                wheel = Vector2.zero;
                InputAction.ControlChanged("scroll");
            }
        }
    }

    public class Touchscreen : Pointer
    {
        // No touch device here.
        public static new Touchscreen current => null;
        public TouchControl[] touches { get; } = new TouchControl[0];
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float> { }
    public class Vector2Control : InputControl<Vector2> { }

    public class TouchControl
    {
        public ButtonControl press { get; } = new ButtonControl();
        public Vector2Control startPosition { get; } = new Vector2Control();
    }
}
