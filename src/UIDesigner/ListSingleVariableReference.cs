/*
 * Resolves a list variable, then follows the single element chosen by an int index provider. It
 * re-selects that element when the list or the index changes and relays the element's changes to
 * its own listeners.
 */
namespace UIDesigner
{
	public abstract class ListSingleVariableReference<T, U, V> : ListVariableReference<U, V>
		where U : SingleVariable<T>
		where V : ListVariable<U>
	{
		public T value
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
					
				if (_targetVariable == null)
				{
					// A missing list or an out-of-range index reads as default(T).
					return default(T);
				}

				return _targetVariable.value;
			}
		}

		[UnityEngine.SerializeField] protected IntProviderReference _index;
		
		protected U _targetVariable;

		protected override void Initialize()
		{
			base.Initialize();
			_index.AddValueChangedListener(OnIndexValueChanged, false);
		}

		/// <summary>
		/// Replaces the base notification: a list update notifies only if the element at the index
		/// is now a different object.
		/// </summary>
		protected override void OnVariableUpdated()
		{
			RefreshTargetVariable();
		}

		public override void Destroy()
		{
			base.Destroy();
			_index.RemoveValueChangedListener(OnIndexValueChanged);

			if (_targetVariable != null)
			{
				_targetVariable.RemoveValueChangeListener(NotifyListeners);
			}
		}

		protected void OnIndexValueChanged()
		{
			RefreshTargetVariable();
		}

		protected void RefreshTargetVariable()
		{
			U newVariable = _variable == null ? default(U) : _variable[_index.value];

			if (newVariable != _targetVariable)
			{
				if (_targetVariable != null)
				{
					_targetVariable.RemoveValueChangeListener(NotifyListeners);
				}

				_targetVariable = newVariable;

				if (_targetVariable != null)
				{
					// Adding with true runs NotifyListeners immediately, so listeners get the
					// newly selected element's value.
					_targetVariable.AddValueChangeListener(NotifyListeners, true);
				}
				else
				{
					// Listeners are told that the value fell back to default.
					NotifyListeners();
				}
			}
		}
	}
}
