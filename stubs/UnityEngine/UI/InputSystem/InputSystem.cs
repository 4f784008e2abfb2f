// Stands in for the new Input System (UnityEngine.InputSystem): devices, users and PlayerInput. Here there is a keyboard and a mouse, no gamepad; the game's input goes through Rewired.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Users;

namespace UnityEngine.InputSystem
{
    [Serializable]
    public struct InputDeviceDescription
    {
        public string interfaceName;
        public string deviceClass;
        public string manufacturer;
        public string product;
    }

    /// <summary>Base of devices and their controls.</summary>
    public abstract partial class InputControl
    {
        internal InputDevice m_device;
        internal string m_name;
        public string name { get { return m_name; } }
        public InputDevice device { get { return m_device; } }
        public override string ToString() { return m_name; }
    }

    public partial class InputDevice : InputControl
    {
        internal InputDeviceDescription m_description;
        public InputDevice() { m_device = this; }
        public InputDeviceDescription description { get { return m_description; } }
    }

    public partial class Keyboard : InputDevice
    {
        internal static Keyboard s_current;
        public static Keyboard current { get { InputSystem.EnsureDevices(); return s_current; } }
    }

    public partial class Mouse : InputDevice
    {
        internal static Mouse s_current;
    }

    /// <summary>No gamepad is connected here.</summary>
    public partial class Gamepad : InputDevice
    {
        internal static Gamepad s_current;
        public static Gamepad current { get { InputSystem.EnsureDevices(); return s_current; } }
    }


    /// <summary>The device list: a keyboard and a mouse.</summary>
    public static partial class InputSystem
    {
        internal static readonly List<InputDevice> s_devices = new List<InputDevice>();

        static InputSystem()
        {
            Keyboard.s_current = AddDevice(new Keyboard(), "Keyboard", "");
            Mouse.s_current = AddDevice(new Mouse(), "Mouse", "");
        }

        private static T AddDevice<T>(T device, string name, string manufacturer) where T : InputDevice
        {
            device.m_name = name;
            device.m_description = new InputDeviceDescription { deviceClass = name, product = name, manufacturer = manufacturer, interfaceName = "StandIn" };
            s_devices.Add(device);
            return device;
        }


        /// <summary>Calling it runs the static constructor, which creates the devices.</summary>
        internal static void EnsureDevices() { }
    }

    /// <summary>Holds the control scheme and devices it was switched to.</summary>
    public partial class PlayerInput : MonoBehaviour
    {
        private string m_currentControlScheme;
        private InputDevice[] m_devices = Array.Empty<InputDevice>();

        public void SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            // Only records the scheme and devices; the Input System's PlayerInput also pairs the
            // devices to its InputUser and limits its actions' bindings to that scheme.
            m_currentControlScheme = controlScheme;
            m_devices = devices ?? Array.Empty<InputDevice>();
        }
    }
}

namespace UnityEngine.InputSystem.Users
{
    /// <summary>A player of the Input System with the devices paired to it. No users exist until one is paired.</summary>
    public struct InputUser : IEquatable<InputUser>
    {
        /// <summary>
        /// Nothing here ever adds a user, so all is always empty, every InputUser is invalid,
        /// pairedDevices is empty and UnpairDevice does nothing; in the Input System, pairing a
        /// device, as PlayerInput does, creates a user.
        /// </summary>
        private static readonly List<List<InputDevice>> s_users = new List<List<InputDevice>>();
        private readonly int m_index; // 1-based; 0 is the invalid user

        private InputUser(int index) { m_index = index; }

        public static ReadOnlyCollection<InputUser> all
        {
            get
            {
                var list = new List<InputUser>();
                for (int i = 0; i < s_users.Count; i++) if (s_users[i] != null) list.Add(new InputUser(i + 1));
                return list.AsReadOnly();
            }
        }

        public bool valid { get { return m_index > 0 && m_index <= s_users.Count && s_users[m_index - 1] != null; } }

        /// <summary>A snapshot of the paired devices, so unpairing while iterating is safe.</summary>
        public ReadOnlyCollection<InputDevice> pairedDevices
        {
            get { return valid ? s_users[m_index - 1].ToArray().AsReadOnlyList() : new List<InputDevice>().AsReadOnly(); }
        }

        public void UnpairDevice(InputDevice device) { if (valid) s_users[m_index - 1].Remove(device); }

        public bool Equals(InputUser other) { return m_index == other.m_index; }
        public override bool Equals(object obj) { return obj is InputUser u && Equals(u); }
        public override int GetHashCode() { return m_index; }
    }

    internal static class ReadOnlyListExtensions
    {
        internal static ReadOnlyCollection<T> AsReadOnlyList<T>(this T[] array) { return Array.AsReadOnly(array); }
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    /// <summary>A pointer to an input event; no events are produced here, so it is always null.</summary>
    public struct InputEventPtr
    {
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    /// <summary>Nothing from this namespace is used; this keeps `using UnityEngine.InputSystem.Utilities;` valid.</summary>
    internal static class UtilitiesNamespace { }
}

namespace UnityEngine.InputSystem.HID
{
    /// <summary>Nothing from this namespace is used; this keeps `using UnityEngine.InputSystem.HID;` valid.</summary>
    internal static class HidNamespace { }
}
