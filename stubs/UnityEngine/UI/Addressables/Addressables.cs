// Stands in for Addressables: assets come from a registry that the start program fills (Addressables.Register); operations complete at once.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    /// <summary>A finished operation: its status, result and error.</summary>
    internal sealed class CompletedOperation
    {
        internal AsyncOperationStatus status;
        internal object result;
        internal Exception error;
        internal Task task;
        /// <summary>
        /// Release only sets this flag, so the handle's Status, Result and Task keep answering
        /// afterwards. A released Unity handle becomes invalid, and using it throws.
        /// </summary>
        internal bool released;
    }

    public struct AsyncOperationHandle
    {
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal readonly CompletedOperation m_op;
        internal AsyncOperationHandle(CompletedOperation op) { m_op = op; }
        public AsyncOperationStatus Status { get { return m_op == null ? AsyncOperationStatus.None : m_op.status; } }
        public TObject Result { get { return m_op != null && m_op.result is TObject t ? t : default(TObject); } }
        /// <summary>Already completed (the operation finished when it was started).</summary>
        public Task<TObject> Task
        {
            get
            {
                if (m_op == null) return System.Threading.Tasks.Task.FromResult(default(TObject));
                return (Task<TObject>)(m_op.task ?? (m_op.task = System.Threading.Tasks.Task.FromResult(Result)));
            }
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string InternalId { get; }
        string ProviderId { get; }
        string PrimaryKey { get; }
        Type ResourceType { get; }
        bool HasDependencies { get; }
    }

    internal sealed class RegisteredLocation : IResourceLocation
    {
        internal RegisteredLocation(string key, Type type) { PrimaryKey = key; ResourceType = type; }
        public string InternalId { get { return PrimaryKey; } }
        public string ProviderId { get { return "StandInRegistry"; } }
        public string PrimaryKey { get; }
        public Type ResourceType { get; }
        public bool HasDependencies { get { return false; } }
        public override string ToString() { return PrimaryKey; }
    }
}

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type) : base("No Location found for Key=" + key + (type == null ? "" : ", Type=" + type)) { }
    }

    /// <summary>Loads by key from the registry. An unknown key: LoadResourceLocationsAsync answers an empty list
    /// (Succeeded), LoadAssetAsync fails (Status Failed, Result null) and logs the error as Unity does.</summary>
    public static partial class Addressables
    {
        private static readonly Dictionary<string, object> s_assets = new Dictionary<string, object>(StringComparer.Ordinal);

        /// <summary>Stand-in entry point: the start program registers each asset under its address.</summary>
        public static void Register(string key, object asset) { s_assets[key] = asset; }

        private static AsyncOperationHandle<T> Done<T>(AsyncOperationStatus status, object result, Exception error = null)
        {
            return new AsyncOperationHandle<T>(new CompletedOperation { status = status, result = result, error = error });
        }

        /// <summary>
        /// Any key other than a location is matched by its ToString text. Unity's Addressables
        /// looks keys up by object equality against the catalog, so a key that is not a string can
        /// match differently here.
        /// </summary>
        private static string KeyOf(object key) { return key is IResourceLocation loc ? loc.PrimaryKey : key?.ToString(); }

        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null)
        {
            var list = new List<IResourceLocation>();
            string k = KeyOf(key);
            if (k != null && s_assets.TryGetValue(k, out object asset) && asset != null && (type == null || type.IsInstanceOfType(asset)))
                list.Add(new RegisteredLocation(k, asset.GetType()));
            return Done<IList<IResourceLocation>>(AsyncOperationStatus.Succeeded, list);
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            string k = KeyOf(key);
            if (k != null && s_assets.TryGetValue(k, out object asset) && asset is TObject)
                return Done<TObject>(AsyncOperationStatus.Succeeded, asset);
            var error = new InvalidKeyException(key, typeof(TObject));
            Debug.LogError(error.Message);
            return Done<TObject>(AsyncOperationStatus.Failed, null, error);
        }

        /// <summary>Marks the operation released; the registered asset stays available for the next load.</summary>
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) { if (handle.m_op != null) handle.m_op.released = true; }

        /// <summary>Nothing is cached on disk here: completes at once with true.</summary>
        public static AsyncOperationHandle<bool> ClearDependencyCacheAsync(object key) { return Done<bool>(AsyncOperationStatus.Succeeded, true); }
    }
}
