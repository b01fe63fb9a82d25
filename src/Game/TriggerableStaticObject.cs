using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Utilities.Networking;

namespace Game
{
	public abstract class TriggerableStaticObject : NetworkWorldStaticMonoBehaviour
	{
		public delegate float Trigger (TankPlayer.TankPlayerReference player);

		// Member Fields
		// -- We cache each unique type's triggerable method list for easy cross-instance lookups, since
		// -- the objects are on the heap and reflection is slow. We also cache the created delegates
		// -- because you can possibly have multiple instances of the same exact object valid in a scene.
		protected static Dictionary<Type, List<TriggerableStaticObjectMethod>> _typeMethods;
		/// <summary>
		/// Method id to bound delegate for this instance. Ids must be unique per type, or Add
		/// throws in Awake.
		/// </summary>
		protected Dictionary<int, Trigger> _triggerMethods;

		protected static List<TriggerableStaticObjectMethod> GetTriggerableMethods(Type type)
		{
			MethodInfo[] allMethods = type.GetMethods();
			Type methodAttributeType = typeof(TriggerableStaticObjectMethodAttribute);
			List<TriggerableStaticObjectMethod> methodList = new List<TriggerableStaticObjectMethod>(allMethods.Length);
			
			for (int m = 0; m < allMethods.Length; ++m)
			{
				TriggerableStaticObjectMethodAttribute attribute = Attribute.GetCustomAttribute(allMethods[m], methodAttributeType) as TriggerableStaticObjectMethodAttribute;
				
				if (attribute != null)
					methodList.Add(new TriggerableStaticObjectMethod(attribute, allMethods[m]));
			}
			
			return methodList;
		}

		// Unity Messages
		protected override void Awake()
		{
			base.Awake();

			Type objectType = GetType();
			
			// First Time Initialization
			if (_typeMethods == null)
				_typeMethods = new Dictionary<Type, List<TriggerableStaticObjectMethod>>();
			
			List<TriggerableStaticObjectMethod> methods;

			// Get Cached Instead of Reflecting
			if (!_typeMethods.TryGetValue(objectType, out methods))
			{
				methods = GetTriggerableMethods(objectType);
				_typeMethods.Add(objectType, methods);
			}
			
			// Create Delegates
			_triggerMethods = new Dictionary<int, Trigger>(methods.Count);
			Type delegateType = typeof(Trigger);

			for (int m = 0; m < methods.Count; ++m)
				_triggerMethods.Add(methods[m].attribute.methodId, Delegate.CreateDelegate(delegateType, this, methods[m].methodInfo) as Trigger);
		}
		
		public Trigger GetTriggerMethod(int methodId)
		{
			Trigger trigger;
			_triggerMethods.TryGetValue(methodId, out trigger);
			
			return trigger;
		}

		public List<TriggerableStaticObjectMethod> GetTriggerableMethods()
		{
			// This reflects afresh on every call and bypasses the cache.
			return GetTriggerableMethods(GetType());
		}
	}
}
