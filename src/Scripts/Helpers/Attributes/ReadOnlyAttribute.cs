/*
 * An empty PropertyAttribute, used as a marker that carries no data.
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute { }
