/*
 * Copies a sequence of objects into an in-memory table and serves it as an IDataReader, so
 * reader-based consumers can take plain objects. The constructor builds one column per public
 * property of T, one row per item, and a reader over the result. Every later member forwards to
 * that reader, which is forward-only and starts before the first row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace RCWebViewDBLibrary.Routing
{
    /// <summary>
    /// Reads a list of objects as rows whose columns are the objects' public properties.
    /// </summary>
    public class ObjectDataReader<T> : IDataReader
    {
        private readonly DataTableReader reader;

        public ObjectDataReader(IEnumerable<T> items)
        {
            // This one array fixes both the column order and each row's value order, so columns
            // and values line up by index.
            PropertyInfo[] properties = typeof(T).GetProperties();
            DataTable table = new DataTable(typeof(T).Name);

            // A DataTable column cannot be typed as Nullable, so an int? property becomes an int
            // column whose missing values are DBNull.
            foreach (PropertyInfo property in properties)
                table.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);

            // The items are enumerated once, here, so later changes to the source are not seen; a
            // null property value is stored as DBNull.Value.
            foreach (T item in items)
                table.Rows.Add(properties.Select(property => property.GetValue(item) ?? DBNull.Value).ToArray());

            // Column names equal property names, so values can also be read by name through
            // this[string].
            reader = table.CreateDataReader();
        }

        public int Depth => reader.Depth;
        public int FieldCount => reader.FieldCount;
        public bool IsClosed => reader.IsClosed;
        public int RecordsAffected => reader.RecordsAffected;
        public object this[int i] => reader[i];
        public object this[string name] => reader[name];

        public void Close() => reader.Close();
        public void Dispose() => reader.Dispose();
        public bool GetBoolean(int i) => reader.GetBoolean(i);
        public byte GetByte(int i) => reader.GetByte(i);
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
        public char GetChar(int i) => reader.GetChar(i);
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => reader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
        public IDataReader GetData(int i) => reader.GetData(i);
        public string GetDataTypeName(int i) => reader.GetDataTypeName(i);
        public DateTime GetDateTime(int i) => reader.GetDateTime(i);
        public decimal GetDecimal(int i) => reader.GetDecimal(i);
        public double GetDouble(int i) => reader.GetDouble(i);
        public Type GetFieldType(int i) => reader.GetFieldType(i);
        public float GetFloat(int i) => reader.GetFloat(i);
        public Guid GetGuid(int i) => reader.GetGuid(i);
        public short GetInt16(int i) => reader.GetInt16(i);
        public int GetInt32(int i) => reader.GetInt32(i);
        public long GetInt64(int i) => reader.GetInt64(i);
        public string GetName(int i) => reader.GetName(i);
        public int GetOrdinal(string name) => reader.GetOrdinal(name);
        public DataTable GetSchemaTable() => reader.GetSchemaTable();
        public string GetString(int i) => reader.GetString(i);
        public object GetValue(int i) => reader.GetValue(i);
        public int GetValues(object[] values) => reader.GetValues(values);
        public bool IsDBNull(int i) => reader.IsDBNull(i);
        public bool NextResult() => reader.NextResult();
        public bool Read() => reader.Read();
    }
}
