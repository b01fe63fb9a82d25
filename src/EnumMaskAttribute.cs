/*
 * Marker property attribute with no data, used to tag serialized fields.
 */
using UnityEngine;

public class EnumMaskAttribute : PropertyAttribute {
	public EnumMaskAttribute() : base() { }
}
