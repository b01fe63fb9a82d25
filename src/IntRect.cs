/*
 * Integer axis-aligned rectangle that keeps min no greater than max on each axis. The constructor
 * orders its arguments, and each bound setter swaps values when the new one would cross the
 * opposite bound, so xSize and ySize are never negative.
 */
using UnityEngine;

public struct IntRect
{
    /// <summary>
    /// Only the constructor and the setters write these fields, which keeps the ordering intact.
    /// </summary>
    int _xMin;
    int _xMax;
    int _yMin;
    int _yMax;
    
    public static bool operator == (IntRect a, IntRect b)
    {
        return a._xMin == b._xMin && a._xMax == b._xMax && a._yMin == b._yMin && a._yMax == b._yMax;
    }

    public static bool operator !=(IntRect a, IntRect b)
    {
        return a._xMin != b._xMin || a._xMax != b._xMax || a._yMin != b._yMin || a._yMax != b._yMax;
    }

    public int xMin
    {
        get
        {
            return _xMin;
        }
        set
        {
            // Setting a min above the current max moves the old max into min. With x at 0..5,
            // setting xMin = 8 gives 5..8.
            if (value > _xMax)
            {
                _xMin = _xMax;
                _xMax = value;
            }
            else
            {
                _xMin = value;
            }
        }
    }

    public int xMax
    {
        get
        {
            return _xMax;
        }
        set
        {
            // Setting a max below the current min makes that value the new min. With x at 2..5,
            // setting xMax = 1 gives 1..2.
            if (value < _xMin)
            {
                _xMax = _xMin;
                _xMin = value;
            }
            else
            {
                _xMax = value;
            }
        }
    }
    
    public int yMin
    {
        get
        {
            return _yMin;
        }
        set
        {
            if (value > _yMax)
            {
                _yMin = _yMax;
                _yMax = value;
            }
            else
            {
                _yMin = value;
            }
        }
    }

    public int yMax
    {
        get
        {
            return _yMax;
        }
        set
        {
            if (value < _yMin)
            {
                _yMax = _yMin;
                _yMin = value;
            }
            else
            {
                _yMax = value;
            }
        }
    }

    public int xSize
    {
        get
        {
            return xMax - xMin;
        }
    }

    public int ySize
    {
        get
        {
            return yMax - yMin;
        }
    }

    public IntRect(int xMin, int xMax, int yMin, int yMax)
    {
        // Arguments in either order give the same rectangle; passing 5 and 0 for x stores 0..5.
        if (xMin < xMax)
        {
            _xMin = xMin;
            _xMax = xMax;
        }
        else
        {
            _xMax = xMin;
            _xMin = xMax;
        }

        if (yMin < yMax)
        {
            _yMin = yMin;
            _yMax = yMax;
        }
        else
        {
            _yMax = yMin;
            _yMin = yMax;
        }
    }

    public override bool Equals(object obj)
    {
        // A failed unboxing cast, from null or from another type, is caught and reported as
        // unequal.
        try
        {
            return (IntRect)obj == this;
        }
        catch
        {
            return false;
        }
    }

    public override int GetHashCode()
    {
        // Uses the default value-type hash.
        return base.GetHashCode();
    }
}
