/*
 * Holds inspector references to two objects with their old and new parents. Deparent, the context
 * menu entry, and the two private methods have empty bodies, so calling them leaves the hierarchy
 * unchanged.
 */
using UnityEngine;

public class ReparentGameObject : MonoBehaviour
{
    [SerializeField]
    private GameObject toBeReparented;
    [SerializeField]
    private GameObject newParent;
    [SerializeField]
    private GameObject toBeReparented2;
    [SerializeField]
    private GameObject newParent2;
    [SerializeField]
    private GameObject oldParent;
    [SerializeField]
    private GameObject oldParent2;

    private void ReparentObject()
    {

    }
    private void ReparentObjectHead()
    {

    }

    [ContextMenu("ReparentGameObjects")]
    public void Deparent()
    {
    }




}
