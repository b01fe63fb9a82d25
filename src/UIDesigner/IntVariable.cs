/*
 * Serializable int variable whose constructor can set its starting value.
 */
using System;
using UnityEngine;
using Object = System.Object;

namespace UIDesigner
{
  [Serializable]
  public class IntVariable : SettableSingleVariable<int>
  {
    public IntVariable()
    {
    }
    
    public IntVariable(int defaultValue)
    {
      // Sets the inherited backing field directly.
      _value = defaultValue;
    }
  }
}
