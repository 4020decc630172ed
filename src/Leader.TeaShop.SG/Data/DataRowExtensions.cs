namespace System.Data;

public static class DataRowExtensions
{
    /// <summary>
    /// The first of these rows, or null.
    /// </summary>
    public static DataRow AsDataRow(this IEnumerable<DataRow> rows) => rows.FirstOrDefault();

    /// <summary>
    /// Adds a row of these rows to their table: the values fill the table's last columns, and its
    /// first columns take those of these rows (a claim row takes its role's id). When none of these
    /// rows is left, the first column takes the first key of the first result (the first column of
    /// DataSet.Tables[0]) that these rows' filter takes in.
    /// </summary>
    public static DataRow AddRow(this EnumerableRowCollection<DataRow> rows, params object[] values)
    {
        // A view of the rows leaves out deleted rows, which cannot be read.
        var view = rows.AsDataView();
        var table = view.Table;
        var first = table.Columns.Count - values.Length;

        DataRow Add(Func<int, object> lead)
        {
            var row = table.NewRow();
            for (var i = 0; i < table.Columns.Count; i++)
            {
                row[i] = (i < first ? lead(i) : values[i - first]) ?? DBNull.Value;
            }
            table.Rows.Add(row);
            return row;
        }

        if (view.Count > 0)
        {
            return Add(i => view[0].Row[i]);
        }

        foreach (DataRow key in table.DataSet.Tables[0].Rows)
        {
            var row = Add(i => i == 0 ? key[0] : null);
            if (rows.AsDataView().Cast<DataRowView>().Any(e => e.Row == row))
            {
                return row;
            }
            table.Rows.Remove(row);
        }

        throw new InvalidOperationException("AddRow: no key that these rows take.");
    }
}
