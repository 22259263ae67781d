/*
 * Registers callbacks as Rewired input event delegates on the shared player and records each one,
 * so an owner can remove them all with a single UnregisterAllActions call. Every registration uses
 * the Update loop and one action ID. The finalizer removes any that remain and logs a warning, so
 * owners are expected to call UnregisterAllActions themselves.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

namespace Falcon
{
    public class RewiredInputActionList
    {
        // List of actions that this object is listening to
        private List<Action<InputActionEventData>> actions = new List<Action<InputActionEventData>>();

        /// <summary>
        /// Runs only when the garbage collector finalizes the object, which can happen well after
        /// its owner is gone; until then the delegates stay registered with Rewired.
        /// </summary>
        ~RewiredInputActionList()
        {   // Check if Scrip forgot to unregister its delegates
            if (actions.Count > 0)
            {
                Debug.LogWarning("RewiredInputActionList: ATTEMPTING AUTO UNREGISTER OF ACTIONS. REMEMBER TO MANUALLY UNREGISTER ACTIONS WHEN THE OBJECT IS DESTROYED TO PREVENT ERRORS.");
                UnregisterAllActions();
            }
        }

        public void RegisterButtonJustPressed(Action<InputActionEventData> callback, int actionId)
        {
            RewiredUtils.Player.AddInputEventDelegate(callback, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, actionId);
            actions.Add(callback);
        }

        public void RegisterButtonJustReleased(Action<InputActionEventData> callback, int actionId)
        {
            RewiredUtils.Player.AddInputEventDelegate(callback, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, actionId);
            actions.Add(callback);
        }

        public void RegisterButtonPressed(Action<InputActionEventData> callback, int actionId)
        {
            RewiredUtils.Player.AddInputEventDelegate(callback, UpdateLoopType.Update, InputActionEventType.ButtonPressed, actionId);
            actions.Add(callback);
        }

        public void RegisterButtonDoublePressed(Action<InputActionEventData> callback, int actionId)
        {
            RewiredUtils.Player.AddInputEventDelegate(callback, UpdateLoopType.Update, InputActionEventType.ButtonDoublePressed, actionId);
            actions.Add(callback);
        }

        /// <summary>
        /// Registers the same callback for both edges, so it appears twice in the list and is
        /// called on press and again on release.
        /// </summary>
        public void RegisterButtonChanged(Action<InputActionEventData> callback, int actionId)
        {
            RegisterButtonJustPressed(callback, actionId);
            RegisterButtonJustReleased(callback, actionId);
        }

        public void RegisterAxis(Action<InputActionEventData> callback, int actionId)
        {
            RewiredUtils.Player.AddInputEventDelegate(callback, UpdateLoopType.Update, InputActionEventType.AxisActiveOrJustInactive, actionId);
            actions.Add(callback);
        }

        /// <summary>
        /// Clearing the list afterwards lets the object be reused for new registrations and keeps
        /// the finalizer from removing them again.
        /// </summary>
        public void UnregisterAllActions()
        {
            foreach (var action in actions)
            {   // Remove all callbacks from the Rewired Player
                RewiredUtils.Player.RemoveInputEventDelegate(action);
            }
            actions.Clear();
        }
    }
}
