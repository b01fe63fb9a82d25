using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A provider that returns the number of items in a list variable.
	/// </summary>
	public class ListCountProvider<T, U, V> : IntProvider where T : ListVariableReference<U, V> where U : Variable where V : ListVariable<U>
	{
		/// <summary>
		/// The list variable whose element count is reported.
		/// </summary>
		[SerializeField]
		protected T _list;

		public override int value
		{
			get
			{
				return _list.count;
			}
		}
		
		protected void Awake()
		{
			// Any change to the list is reported as a change of the count.
			_list.AddValueChangeListener(OnValueChanged);
		}

		protected void OnDestroy()
		{
			_list.RemoveValueChangeListener(OnValueChanged);
		}

		/// <summary>
		/// Nothing should be setting this value; it is determined by the context.
		/// The context should be used to change this value.
		/// </summary>
		/// <param name="value">Ignored.</param>
		public override void SetValue(int value)
		{
		}
	}
}
