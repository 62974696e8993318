/*
 * Turns raw DirectInput keyboard and mouse buffers into keybind begin and end events, and captures
 * a single key or button when learning a new binding. EnsureMonitoring acquires both devices and
 * starts one polling thread for each. Each thread feeds every buffered update through
 * ProcessMatches, which matches it against ActiveKeybinds and routes hits through
 * HandleToggledKeyUp. toggleDictionary keeps each keybind's current on/off state by KeybindID and
 * is shared by both threads under togLock. Dispose clears IsEnabled, which ends both polling
 * loops, and then unacquires the devices.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Common.Threading;
using Dratavo.Logging;
using Dratavo.Radium.Desktop.Laguna;
using Dratavo.Radium.Desktop.Models.Keybind;
using SharpDX.DirectInput;

namespace Dratavo.Radium.Voice
{
    [MirroredSingleton]
    public class InputManager : BaseSingleton<InputManager>, IDisposable
    {
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Backing array for ActiveKeybinds. ProcessMatches reads it from both polling threads, and
        /// the setter may replace it at any time.
        /// </summary>
        private LagunaKeybind[] disabledKeybinds = new LagunaKeybind[0];
        public LagunaKeybind[] ActiveKeybinds
        {
            get
            {
                return disabledKeybinds;
            }
            set
            {
                // A null assignment becomes an empty array, so matching sees no bindings instead
                // of a null array.
                disabledKeybinds = value ?? new LagunaKeybind[0];
            }
        }

        /// <summary>
        /// Written by the UI call in ToggleLearning and by both polling threads, so it is volatile
        /// to keep every thread reading the latest value.
        /// </summary>
        private volatile bool isLearning = false;

        [MirroredProperty]
        private bool IsLearning
        {
            get
            {
                return isLearning;
            }
            set
            {
                isLearning = value;
            }
        }

        public event KeyBindingHandler KeyBindingBegin;
        public event KeyBindingHandler KeyBindingEnd;
        public event KeyBindingHandler KeyLearned;
        /// <summary>
        /// Maps KeybindID to its current active state. Non-toggle binds mirror whether they are
        /// held, and toggle binds hold their latched state.
        /// </summary>
        private readonly ConcurrentDictionary<int, bool> toggleDictionary = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Running set of held modifiers. It is updated only by the keyboard thread and also read
        /// when ProcessMatches looks for combos to release.
        /// </summary>
        private LagunaInputModifier modifierKeys = LagunaInputModifier.None;
        private Keyboard keyboardDevice;
        private Mouse mouseDevice;


        private string AppCode = null;

        /// <summary>
        /// Ensures keyboard and mouse monitoring is running and switches key learning on or off.
        /// </summary>
        [MirroredMethod]
        public void ToggleLearning(bool startLearning)
        {
            // Monitoring must already be running for learning to see any input, so it is started
            // before the flag is set.
            EnsureMonitoring();
            IsLearning = startLearning;
        }

        [MirroredMethod]
        [HandleProcessCorruptedStateExceptions]
        public void EnsureMonitoring()
        {
            // Repeated calls return here once monitoring has started.
            if (IsEnabled)
            {
                return;
            }
            try
            {
                // The flag is set before any device work. If acquisition throws, the error is
                // logged, the flag stays true, and later calls still return early.
                IsEnabled = true;
                DirectInput directInput = new DirectInput();

                Logger.Info("Registering Radium KeyboardManager listener");

                keyboardDevice = new Keyboard(directInput);
                // With 128 buffered entries, GetBufferedData can return every change since the
                // last poll, not just the current state.
                keyboardDevice.Properties.BufferSize = 128;
                keyboardDevice.Acquire();

                // The thread runs while IsEnabled stays true, so the flag must be set before the
                // thread starts.
                keyboardThread = ThreadEx.TryRun("Radium Keyboard Polling", OnKeyboardMonitorTick, ThreadPriority.Normal);

                Logger.Info("Registering Radium MouseManager listener");

                mouseDevice = new Mouse(directInput);
                mouseDevice.Properties.BufferSize = 128;
                mouseDevice.Acquire();

                mouseThread = ThreadEx.TryRun("Radium Mouse Polling", OnMouseMonitorTick, ThreadPriority.Normal);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public bool IsPTTToggleActive { get; set; }
        private readonly SmartLock togLock = new SmartLock(nameof(togLock), -1);
        /// <summary>
        /// Applies one press or release to a matched keybind under togLock, so keyboard and mouse
        /// threads cannot interleave the read and write of a toggle state.
        /// </summary>
        private void HandleToggledKeyUp(LagunaKeybind kb, bool pressed)
        {
            using (togLock.Enter(nameof(HandleToggledKeyUp), 830))
            {
                // A non-toggle bind follows the key directly: press begins it and release ends it.
                if (!kb.IsToggle)
                {
                    SetKeybindState(kb, pressed);
                    DispatchKeyState(kb, pressed);
                    return;
                }

                // Toggle binds ignore presses and flip only on release. For example, the first
                // release turns the state from false (the default) to true and raises Begin, and
                // the second release turns it back and raises End.
                if (pressed)
                {
                    return;
                }

                bool state = GetKeybindState(kb);
                SetKeybindState(kb, !state);
                DispatchKeyState(kb, !state);
            }
        }

        private bool GetKeybindState(LagunaKeybind kb)
        {
            // A keybind never seen before reads as false, meaning inactive.
            return toggleDictionary.GetValueOrDefault(kb.KeybindID);
        }

        private void SetKeybindState(LagunaKeybind kb, bool val)
        {
            toggleDictionary[kb.KeybindID] = val;
        }

        /// <summary>
        /// Raises the local event, then the Keybind notification. The Keybind call is made only
        /// when a handler is attached to the matching event.
        /// </summary>
        private void DispatchKeyState(LagunaKeybind kb, bool pressed)
        {
            if (pressed)
            {
                var handler = KeyBindingBegin;
                if (handler != null)
                {
                    handler(kb);
                    Keybind.RaiseKeyDown(kb.KeybindID);
                }
            }
            else
            {
                var handler = KeyBindingEnd;
                if (handler != null)
                {
                    handler(kb);
                    Keybind.RaiseKeyUp(kb.KeybindID);
                }
            }
        }

        [HandleProcessCorruptedStateExceptions]
        private void OnKeyboardMonitorTick()
        {
            Logger.Info("Running Radium KeyboardManager listener");
            // Dispose, whether called externally or from the catch below, clears IsEnabled and
            // ends this loop.
            while (IsEnabled)
            {
                try
                {
                    Thread.Sleep(1);

                    // The field is copied to a local so that Dispose setting it to null cannot
                    // affect the device mid-iteration.
                    var keyboard = keyboardDevice;
                    if (keyboard == null)
                    {
                        continue;
                    }

                    keyboard.Poll();
                    KeyboardUpdate[] data = keyboard.GetBufferedData();

                    foreach (KeyboardUpdate update in data)
                    {
                        // This is None for ordinary keys, so the two bit operations below change
                        // modifierKeys only for Ctrl, Alt, Shift and Windows keys.
                        var tmp = ConvertModifier(update.Key);
                        if (update.IsPressed)
                        {
                            modifierKeys |= tmp;
                        }
                        else
                        {
                            modifierKeys &= ~tmp;
                        }

                        // A modifier key is matched with no modifiers, and any other key with the
                        // held set. For example, after Ctrl goes down, a K press is checked with
                        // Control, and so it matches a binding for K that requires Control.
                        ProcessMatches(InputTypes.Keyboard, (int)update.Key, update.IsPressed, ConvertModifier(update.Key) != LagunaInputModifier.None ? LagunaInputModifier.None : modifierKeys);

                        if (IsLearning)
                        {
                            // Learning finishes on any release, or on a press of a non-modifier
                            // key. Holding Shift and pressing F learns F with Shift on the press.
                            // Pressing Shift alone waits for its release and then learns Shift
                            // with no modifiers.
                            if (update.IsReleased || tmp == LagunaInputModifier.None) //Key Up
                            {
                                IsLearning = false;
                                var keyName = update.Key.ToString();
                                var humanFriendlyKeyName = keyName.FormatSpaces();
                                var key = (int)update.Key;
                                OnKeyLearned(new KeyBinding
                                {
                                    InputType = InputTypes.Keyboard,
                                    Key = key,
                                    KeyName = humanFriendlyKeyName,
                                    KeyMods = ConvertModifier(update.Key) == LagunaInputModifier.None ? modifierKeys : LagunaInputModifier.None
                                });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error reading Keyboard data");
                    // A read failure shuts down both devices. Clearing IsEnabled also stops the
                    // other polling loop.
                    this.Dispose();
                    break;
                }
            }
            Logger.Info("Shutting down Radium KeyboardManager listener");
        }

        /// <summary>
        /// Left and right variants collapse to the same flag, so a binding cannot tell them apart.
        /// </summary>
        private LagunaInputModifier ConvertModifier(Key keyCode)
        {
            switch (keyCode)
            {
                case Key.LeftControl:
                case Key.RightControl:
                    return LagunaInputModifier.Control;
                case Key.LeftAlt:
                case Key.RightAlt:
                    return LagunaInputModifier.Alt;
                case Key.LeftShift:
                case Key.RightShift:
                    return LagunaInputModifier.Shift;
                case Key.LeftWindowsKey:
                case Key.RightWindowsKey:
                    return LagunaInputModifier.Meta;
                default: return LagunaInputModifier.None;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        private void OnMouseMonitorTick()
        {
            Logger.Info("Running Radium MouseManager listener");
            while (IsEnabled)
            {
                try
                {
                    Thread.Sleep(1);

                    var mouse = mouseDevice;
                    if (mouse == null)
                    {
                        continue;
                    }

                    mouse.Poll();
                    MouseUpdate[] data = mouse.GetBufferedData();

                    foreach (MouseUpdate update in data)
                    {
                        if (update.IsButton)
                        {
                            ProcessMatches(InputTypes.Mouse, (int)update.Offset, update.Value != 0, LagunaInputModifier.None);
                            // Learning reacts only to button releases, and Buttons0 and Buttons1
                            // are never learned. Motion and wheel updates are skipped by the
                            // IsButton check above.
                            if (IsLearning && (int)update.Value == 0 && update.Offset != MouseOffset.Buttons0 && update.Offset != MouseOffset.Buttons1) //Key Up
                            {
                                OnKeyLearned(new KeyBinding
                                {
                                    InputType = InputTypes.Mouse,
                                    Key = (int)update.Offset,
                                    KeyName = update.Offset.ToString().FormatSpaces()
                                });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error reading Mouse data");
                    this.Dispose();
                    break;
                }
            }
            Logger.Info("Shutting down Radium MouseManager listener");
        }

        private void ProcessMatches(InputTypes inputType, int key, bool pressed, LagunaInputModifier mods)
        {
            // Selects bindings whose first input event has this input type and code, and whose
            // required modifiers are all held. Bindings with no required modifiers match
            // regardless of modifiers.
            var kbs = disabledKeybinds?.Where(kb =>
            {
                var bindingEvent = kb.Binding.FirstOrDefault();
                if (bindingEvent == null)
                {
                    return false;
                }

                // The keybind with ID 1 is matched even when its IsEnabled flag is false.
                if (kb.IsEnabled || kb.KeybindID == 1)
                {
                    if (bindingEvent.InputType == (int)inputType && bindingEvent.InputCode == key)
                    {
                        // The subset test lets extra modifiers be held. A Ctrl+K binding still
                        // fires with Ctrl+Shift+K.
                        return (int)bindingEvent.InputModifiers == 0 ||
                               (mods & bindingEvent.InputModifiers) == bindingEvent.InputModifiers;
                    }
                }
                return false;
            });

            if (kbs != null)
            {
                foreach (var kb in kbs)
                {
                    HandleToggledKeyUp(kb, pressed);
                }
            }

            // Releasing a modifier can break a held combo whose own key is still down. This block
            // ends such non-toggle binds.
            if (!pressed && ConvertModifier((Key)key) != LagunaInputModifier.None)
            {
                // Keeps active entries whose non-toggle binding has this input type and requires
                // modifiers that are no longer all held. For example, with Ctrl+K active,
                // releasing Ctrl removes Control from modifierKeys, so the binding is selected and
                // ends even though K remains down.
                var possibleUnsets = toggleDictionary?
                    .Where(pair =>
                {
                    if (!pair.Value)
                    {
                        return false;
                    }
                    LagunaKeybind tmpKb = disabledKeybinds.FirstOrDefault(kb => kb.KeybindID == pair.Key && !kb.IsToggle);
                    if (tmpKb != null)
                    {
                        LagunaInputEventConfig bindingEvent = tmpKb.Binding.FirstOrDefault();
                        if (bindingEvent != null)
                        {
                            return bindingEvent.InputType == (int)inputType &&
                                   (int)bindingEvent.InputModifiers != 0 &&
                                   !((modifierKeys & bindingEvent.InputModifiers) == bindingEvent.InputModifiers);
                        }
                    }
                    return false;
                });

                if (possibleUnsets != null)
                {
                    foreach (var unsetMatch in possibleUnsets)
                    {
                        // Passing false ends the non-toggle binding and sets its dictionary state
                        // back to inactive.
                        HandleToggledKeyUp(disabledKeybinds.FirstOrDefault(kb => kb.KeybindID == unsetMatch.Key), false);
                    }
                }
            }
        }

        private void OnKeyLearned(KeyBinding args)
        {
            // The flag is cleared here too, so the mouse path, which does not clear it itself,
            // also ends learning after one capture.
            IsLearning = false;

            Keybind.RaiseKeyBound(args.KeyName, args.Key, args.InputType == InputTypes.Mouse, args.KeyMods);
        }

        private Thread keyboardThread;
        private Thread mouseThread;
		
        /// <summary>
        /// Each device is released in its own try block, so a keyboard shutdown error does not stop
        /// mouse cleanup.
        /// </summary>
        public void Dispose()
        {
            // Cleared first so both polling loops exit at their next check.
            IsEnabled = false;
            try
            {
                if (keyboardThread != null)
                {
                    Logger.Info("Shutting down the keyboardThread");
                    keyboardThread.Join(0);
                }

                if (keyboardDevice != null)
                {
                    Logger.Info("Unacquiring keyboardDevice");
                    try
                    {
                        keyboardDevice.Unacquire();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                    // The field is set to null even when Unacquire fails. A polling thread still
                    // running then skips the device instead of polling it.
                    keyboardDevice = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to shutdown KeyboardManager");
            }

            try
            {
                if (mouseThread != null)
                {
                    Logger.Info("Shutting down the mouseThread");
                    mouseThread.Join(0);
                }

                if (mouseDevice != null)
                {
                    Logger.Info("Unacquiring mouseDevice");
                    try
                    {
                        mouseDevice.Unacquire();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                    mouseDevice = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to shutdown MouseManager");
            }
        }
    }
}
