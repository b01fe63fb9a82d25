/*
 * Holds a grid of string cells in a flat row-major array that Unity serializes, and converts it to
 * and from CSV. FromCSV is a single-pass parser that handles quoted fields, doubled quotes and
 * CRLF line ends. The grid is as wide as the longest row, and cells past a shorter row's end stay
 * null. The dictionary constructor builds a two-column grid of keys and values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

[Serializable]
public class Spreadsheet
{
    public int rows
    {
        get
        {
            return _rows;
        }
    }

    public int columns
    {
        get
        {
            return _columns;
        }
    }

    public string this[int row, int column]
    {
        get
        {
            if (row < 0 || row >= _rows || column < 0 || column >= _columns)
            {
                return null;
            }
            // Row-major layout: with 4 columns, cell (2,1) is at index 9.
            return _cells[row * _columns + column];
        }
    }

    [HideInInspector]
    [SerializeField]
    protected string[] _cells;
    [HideInInspector]
    [SerializeField]
    protected int _rows;
    [HideInInspector]
    [SerializeField]
    protected int _columns;

    public Spreadsheet(string data)
    {
        FromCSV(data);
    }

    public Spreadsheet(Dictionary<string, string> data)
    {
        FromDictionary(data);
    }

    public string ToCSV()
    {
        StringBuilder builder = new StringBuilder();
        for (int i = 0; i < _rows; i++)
        {
            for (int j = 0; j < _columns; j++)
            {
                // Every cell is written quoted, and null padding cells come out as an empty quoted
                // pair.
                builder.Append(PrepareCellForCSV(this[i, j]));
                if (j < _columns - 1)
                {
                    builder.Append(',');
                }
            }
            if (i < _rows - 1)
            {
                // Rows are separated by Environment.NewLine, with no newline after the last row.
                builder.Append(Environment.NewLine);
            }
        }
        return builder.ToString();
    }

    public void SaveCSV(string path)
    {
        string dataToSave = ToCSV();

        using (StreamWriter outfile = new StreamWriter(path))
        {
            outfile.Write(dataToSave);
            outfile.Close();
        }
    }

    protected void FromCSV(string data)
    {
        bool quotes = false;
        bool lastCharacterQuote = false;
        int quoteCount = 0;
        List<string> row = new List<string>(100);
        List<string[]> spreadsheet = new List<string[]>(100);
        StringBuilder builder = new StringBuilder(100);
        int maximumRowLength = 0;

        // Runs one step past the end so the final pass flushes the last cell and row. Empty input
        // therefore yields one row holding one empty cell, and a trailing newline adds one such
        // row.
        for (int i = 0; i <= data.Length; i++)
        {
            // lastCharacterQuote is false at the start of each field. Here the field's first
            // character is checked for an opening quote, which is consumed and counted as 1.
            if (!lastCharacterQuote && i < data.Length)
            {
                quotes = data[i] == '"';
                lastCharacterQuote = true;

                quoteCount = 0;
                if (quotes)
                {
                    quoteCount++;
                    continue;
                }
            }

            bool lineReturn, newEntry;
            if (i == data.Length)
            {
                lineReturn = newEntry = true;
            }
            else
            {
                lineReturn = data[i] == '\n';
                newEntry = lineReturn || data[i] == ',';
                if (quotes)
                {
                    // Inside a quoted field, a comma or newline ends the field only when the quote
                    // count is even, that is, after the closing quote.
                    bool quotesClosed = quoteCount % 2 == 0;
                    lineReturn &= quotesClosed;
                    newEntry &= quotesClosed;
                }
            }

            if (newEntry)
            {
                row.Add(builder.ToString());
                if (lineReturn)
                {
                    spreadsheet.Add(row.ToArray());
                    maximumRowLength = Mathf.Max(row.Count, maximumRowLength);
                    row.Clear();
                }
                builder.Length = 0;
                lastCharacterQuote = false;
            }
            else
            {
                // Each quote raises the count, and a quote that makes the count even is dropped.
                // For example, "a""b" yields a"b: the second and fourth quotes are dropped and the
                // third is kept.
                if (data[i] == '"')
                {
                    quoteCount++;
                    if (quoteCount % 2 == 0)
                    {
                        continue;
                    }
                }

                // A carriage return is dropped anywhere, so CRLF line ends parse like LF.
                if (data[i] == '\r')
                {
                    continue;
                }
                builder.Append(data[i]);
            }
        }

        _rows = spreadsheet.Count;
        _columns = maximumRowLength;
        // Cells past the end of a shorter row stay null.
        _cells = new string[_rows * _columns];

        for (int i = 0; i < _rows; i++)
        {
            int index = i * _columns;
            string[] rowData = spreadsheet[i];
            for (int j = 0; j < rowData.Length; j++)
            {
                _cells[index + j] = rowData[j];
            }
        }
    }

    protected void FromDictionary(Dictionary<string, string> data)
    {
        _rows = data.Count;
        // Each entry becomes one row, key then value, in the dictionary's enumeration order, with
        // no header row.
        _columns = 2;
        _cells = new string[_rows * _columns];

        int index = 0;
        foreach (KeyValuePair<string, string> keyValuePair in data)
        {
            _cells[index] = keyValuePair.Key;
            index++;
            _cells[index] = keyValuePair.Value;
            index++;
        }
    }

    protected string PrepareCellForCSV(string cell)
    {
        StringBuilder builder = new StringBuilder(cell);
        for (int i = 0; i < builder.Length; i++)
        {
            if (builder[i] == '"')
            {
                // Doubles each quote, and the extra step moves past the original so it is not
                // doubled again. For example, a"b becomes a""b before the outer quotes are added,
                // which FromCSV reads back as a"b.
                builder.Insert(i, '"');
                i++;
            }
        }

        // Surround string in quotes regardless
        builder.Insert(0, '"');
        builder.Append('"');
        return builder.ToString();
    }
}
