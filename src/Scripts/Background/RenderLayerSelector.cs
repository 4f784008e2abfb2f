/*
 * Serializable struct that stores only a sorting layer's numeric id and looks up the layer's name
 * each time it is asked, through Unity's SortingLayer.
 */
using System;
using UnityEngine;

namespace LuckyTower.LevelLayers
{
    /// <summary>
    /// A sorting layer picked in the inspector (stored by its id).
    /// </summary>
    [Serializable]
    public struct RenderLayerSelector
    {
        #region Fields
        [SerializeField] private int m_layerId;
        #endregion

        #region Public Methods
        /// <summary>
        /// Name of the selected sorting layer.
        /// </summary>
        public string GetLayerName()
        {
            // Looked up at call time, so renaming the layer in the project settings is picked up
            // without touching this value.
            return SortingLayer.IDToName(m_layerId);
        }
        #endregion
    }
}
