/*
 * Marks methods on triggerable static objects that switches may call, each identified by an
 * integer id and a display name. It also pairs each found attribute with its reflected MethodInfo
 * for the reflection scan in TriggerableStaticObject.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Game
{
	public class TriggerableStaticObjectMethod
	{
		public TriggerableStaticObjectMethodAttribute attribute { get; protected set; }
		public MethodInfo methodInfo { get; protected set; }

		public TriggerableStaticObjectMethod(TriggerableStaticObjectMethodAttribute attribute, MethodInfo methodInfo)
		{
			this.attribute = attribute;
			this.methodInfo = methodInfo;
		}
	}

	/// <summary>
	/// Only one attribute is allowed per method, so each method has exactly one id.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
	public class TriggerableStaticObjectMethodAttribute : Attribute
	{
		public string displayName { get; protected set; }
		/// <summary>
		/// The id is the key in each object's delegate dictionary, so two marked methods with the
		/// same id on one type make Dictionary.Add throw in Awake.
		/// </summary>
		public int methodId { get; protected set; }

		public TriggerableStaticObjectMethodAttribute(string displayName, int methodId)
		{
			this.displayName  = displayName;
			this.methodId = methodId;
		}
	}
}
