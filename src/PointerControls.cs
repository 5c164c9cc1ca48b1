/*
 * Groups five pointer input actions (press, tap, position, vertical mouse scroll and movement
 * delta) under one object to enable once and dispose when finished. Enable and Dispose on the
 * outer class forward to the inner group, which loops over an array of all five that is rebuilt on
 * each call.
 */
using System;
using UnityEngine.InputSystem;

// The class the Input System generates from the project's pointer .inputactions asset.
namespace PointerControlsAssembly
{
    public class PointerControls : IDisposable
    {
        public PointerActions pointer { get; } = new PointerActions();

        public void Enable() => pointer.Enable();

        public void Dispose() => pointer.Dispose();

        public class PointerActions
        {
            public InputAction press { get; } = new InputAction("press", InputActionType.Button, "<Pointer>/press");
            /// <summary>
            /// Same binding as press, but the tap interaction makes it perform only on a short
            /// press and release.
            /// </summary>
            public InputAction tap { get; } = new InputAction("tap", InputActionType.Button, "<Pointer>/press", "tap");
            public InputAction point { get; } = new InputAction("point", InputActionType.Value, "<Pointer>/position");
            public InputAction scroll { get; } = new InputAction("scroll", InputActionType.Value, "<Mouse>/scroll/y");
            public InputAction delta { get; } = new InputAction("delta", InputActionType.Value, "<Pointer>/delta");

            InputAction[] all => new[] { press, tap, point, scroll, delta };

            public void Enable()
            {
                foreach (var action in all) action.Enable();
            }

            public void Dispose()
            {
                foreach (var action in all) action.Dispose();
            }
        }
    }
}
