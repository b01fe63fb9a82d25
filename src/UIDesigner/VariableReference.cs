/*
 * Finds a named variable of type T, either in a fixed collection or in one supplied by a context
 * provider. It keeps a subscription to that variable and forwards its changes to the reference's
 * own listeners.
 */
using UnityEngine;

namespace UIDesigner
{
	public abstract class VariableReference<T> : VariableReference where T : Variable
	{
		protected T _variable
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}

				return _cachedVariable;
			}
		}
		
		private T _cachedVariable;
		
		protected sealed override void RefreshVariable()
		{
			// Once a variable is cached, a fixed collection is not searched again; only a context
			// provider forces a re-lookup.
			if (_contextProvider == null && _cachedVariable != null)
			{
				return;
			}

			VariableCollection context;

			if (_contextProvider != null)
			{
				context = _contextProvider.value;
			}
			else
			{
				context = _variableCollection;
			}

			VariableTypeCollection<T> variableCollection = GetGenericVariableTypeCollection(context);

			if (variableCollection != null)
			{
				T newVariable = variableCollection[_name];

				if (_cachedVariable != newVariable)
				{
					if (_cachedVariable != null)
					{
						_cachedVariable.RemoveValueChangeListener(OnVariableUpdated);
					}

					_cachedVariable = newVariable;

					if (_cachedVariable != null)
					{
						// Subscribing with the default execute flag runs OnVariableUpdated at
						// once; a variable that disappears is announced explicitly instead.
						_cachedVariable.AddValueChangeListener(OnVariableUpdated);
					}
					else
					{
						OnVariableUpdated();
					}
				}
			}
			else if (_cachedVariable != null)
			{
				// The context has no collection for T, so the old variable is dropped and
				// listeners are told.
				_cachedVariable.RemoveValueChangeListener(OnVariableUpdated);
				_cachedVariable = null;
				OnVariableUpdated();
			}
		}
		
		protected virtual void OnVariableUpdated()
		{
			NotifyListeners();
		}

		public override void Destroy()
		{
			base.Destroy();

			if (_cachedVariable != null)
			{
				_cachedVariable.RemoveValueChangeListener(OnVariableUpdated);
			}
		}

		public override VariableTypeCollection GetVariableTypeCollection(VariableCollection collection)
		{
			return GetGenericVariableTypeCollection(collection);
		}

		protected abstract VariableTypeCollection<T> GetGenericVariableTypeCollection(VariableCollection variableCollection);
	}
}
