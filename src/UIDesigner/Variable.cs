/*
 * Base for all variables, holding a change event that listeners join and that OnVariableUpdated
 * raises.
 */
using System;

namespace UIDesigner
{
	public class Variable
	{
		public void AddValueChangeListener(Action listener, bool execute = true)
		{
			if (listener == null)
			{
				return;
			}

			_listeners += listener;

			// By default the new listener runs once immediately, so it starts from the current
			// state.
			if (execute)
			{
				listener();
			}
		}

		public void RemoveValueChangeListener(Action listener)
		{
			if (listener == null)
			{
				return;
			}

			_listeners -= listener;
		}

		public virtual void Destroy()
		{
			
		}
		
		protected void OnVariableUpdated()
		{
			if (_listeners != null)
			{
				_listeners();
			}
		}

		private event Action _listeners;
	}
}
