// Stand-in for Rewired's extension points: UserDataStore (base of the game's TestStoreInput), IControllerMapStore, the ActionIdFieldInfo attribute of the generated RewiredConsts, and the controller-template interfaces the game's vendor copy (IFlightPedalsTemplate) derives from.
using System;
using UnityEngine;

namespace Rewired.Data
{
    /// <summary>Saves and loads the players' input settings. ReInput finds the scene's store on first use and initializes it
    /// (OnInitialize).</summary>
    public abstract class UserDataStore : MonoBehaviour
    {
        public abstract void Save();
        public abstract void SaveControllerData(int playerId, ControllerType controllerType, int controllerId);
        public abstract void SaveControllerData(ControllerType controllerType, int controllerId);
        public abstract void SavePlayerData(int playerId);
        public abstract void SaveInputBehavior(int playerId, int behaviorId);
        public abstract void Load();
        public abstract void LoadControllerData(int playerId, ControllerType controllerType, int controllerId);
        public abstract void LoadControllerData(ControllerType controllerType, int controllerId);
        public abstract void LoadPlayerData(int playerId);
        public abstract void LoadInputBehavior(int playerId, int behaviorId);
        protected abstract void OnInitialize();
        protected abstract void OnControllerConnected(ControllerStatusChangedEventArgs args);
        protected abstract void OnControllerDisconnected(ControllerStatusChangedEventArgs args);

        internal void StandInInitialize() { OnInitialize(); }
    }
}

namespace Rewired.Interfaces
{
    /// <summary>Marks a data store that keeps controller maps.</summary>
    public interface IControllerMapStore { }
}

namespace Rewired.Dev
{
    /// <summary>Describes an action id constant in the generated RewiredConsts (read by ReInput.mapping).</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class ActionIdFieldInfo : Attribute
    {
        public string categoryName { get; set; }
        public string friendlyName { get; set; }
    }
}

namespace Rewired
{
    public interface IControllerTemplateElement { string name { get; } }
    public interface IControllerTemplateAxis : IControllerTemplateElement { float value { get; } }
    public interface IControllerTemplate { string name { get; } Guid typeGuid { get; } }
}
