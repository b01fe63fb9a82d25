/*
 * Adds lookup by text key on top of the cell grid: column 0 of each row after the first names that
 * row, and row 0 of each column after the first names that column. OnAfterDeserialize rebuilds
 * both key-to-index maps from the cells. The constructor calls it, Unity calls it after
 * deserializing, and the string indexer calls it if the maps are still null. Blank keys are
 * skipped, and for a repeated key the first occurrence wins.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class KeyedSpreadsheet : Spreadsheet, ISerializationCallbackReceiver
{
    public string this[string row, string column]
    {
        get
        {
            // Unity does not serialize Dictionary fields, so after loading, the maps may be absent
            // until they are rebuilt here.
            if (_rowKeys == null || _columnKeys == null)
            {
                OnAfterDeserialize();
            }
            // An unknown row or column key returns null instead of throwing.
            if (!_rowKeys.ContainsKey(row) || !_columnKeys.ContainsKey(column))
            {
                return null;
            }
            int rowKeyIndex = _rowKeys[row];
            int columnKeyIndex = _columnKeys[column];
            return this[rowKeyIndex, columnKeyIndex];
        }
    }

    public List<string> rowKeys
    {
        get
        {
            // Returns a new list on each call, so editing it does not change the key map.
            return new List<string>(_rowKeys.Keys);
        }
    }

    public List<string> columnKeys
    {
        get
        {
            return new List<string>(_columnKeys.Keys);
        }
    }

    protected Dictionary<string, int> _rowKeys;
    protected Dictionary<string, int> _columnKeys;

    public KeyedSpreadsheet(string data) : base(data)
    {
        OnAfterDeserialize();
    }

    public bool ContainsRowKey(string key)
    {
        return _rowKeys.ContainsKey(key);
    }

    public bool ContainsColumnKey(string key)
    {
        return _columnKeys.ContainsKey(key);
    }

    public void OnBeforeSerialize()
    {
        
    }

    public void OnAfterDeserialize()
    {
        _rowKeys = new Dictionary<string, int>(_rows);
        _columnKeys = new Dictionary<string, int>(_columns);

        // Both loops start at 1 because cell (0,0) is the header corner and belongs to neither key
        // set.
        for (int i = 1; i < _rows; i++)
        {
            // This is column 0 of row i: with 3 columns, the key for row 2 is read from index 6.
            string key = _cells[i * _columns];
            if (!string.IsNullOrEmpty(key) && !_rowKeys.ContainsKey(key))
            {
                _rowKeys.Add(key, i);
            }
        }
        for (int i = 1; i < _columns; i++)
        {
            string key = _cells[i];
            if (!string.IsNullOrEmpty(key) && !_columnKeys.ContainsKey(key))
            {
                _columnKeys.Add(key, i);
            }
        }
    }
}
