/*
 * Lets an animation event call a method by name on another component. Start looks up m_methodName,
 * public or not, on m_class's type and binds it as an Action for Execute to invoke.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Reflection;

/// <summary>
/// A rudimentary class used to access event methods from an animation
/// </summary>
public class AnimationEventHelper : MonoBehaviour
{
	[SerializeField]
	private MonoBehaviour m_class = null;
	[SerializeField]
	private string m_methodName;
	private List<MethodInfo> m_methods;
	private Action m_method;
	private BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

	private void Start()
	{
		MethodInfo methodInfo = m_class.GetType().GetMethod(m_methodName, flags);

		m_method = (Action)Delegate.CreateDelegate(typeof(Action), m_class, methodInfo);
	}

	/// <summary>
	/// call this in an animation event to execute the set method
	/// </summary>
	public void Execute()
	{
		// The null check covers an event fired before Start has built the delegate.
		m_method?.Invoke();
	}
}
