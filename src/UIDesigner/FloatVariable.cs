/*
 * Serializable float variable whose constructor can set its starting value.
 */
using System;
using UnityEngine;
using Object = System.Object;

namespace UIDesigner
{
  [Serializable]
  public class FloatVariable : SettableSingleVariable<float>
  {
    public FloatVariable()
    {
    }
    
    public FloatVariable(float defaultValue)
    {
      // Sets the inherited backing field directly.
      _value = defaultValue;
    }
  }
}
