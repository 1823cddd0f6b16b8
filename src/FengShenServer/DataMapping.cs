/*
 * Copies data between objects and ADO.NET tables by reflection over public properties. Reading
 * uses DataFieldAttribute: each marked property is set from the row column named by its FieldName.
 * Writing uses FieldDescriptionAttribute instead: TableMapping creates one column per description
 * when the table has none, then appends a single row with each described property's value and
 * accepts changes. A property needs both attributes to travel in both directions.
 */
using System;
using System.Data;
using System.Reflection;

namespace FengShenServer
{
    /// <summary>
    /// 数据与对象关系映射
    /// </summary>
    public static class DataMapping
    {
        public static T RowMapping<T>(DataRow row) where T : new()
        {
            // For a reference type default(T) is null, so the parameterless constructor supplies
            // the instance that gets filled.
            T instance = default(T);
            if (instance == null)
                instance = new T();
            RowMapping(row, instance);
            return instance;
        }
        public static void RowMapping(DataRow row, object o)
        {
            PropertyInfo[] pis = o.GetType().GetProperties();
            foreach (PropertyInfo pateItem in pis)
            {
                //检查该属性是否具备数据映射特性
                object[] attrs = pateItem.GetCustomAttributes(typeof(DataFieldAttribute), false);
                if (attrs == null || attrs.Length == 0)
                    continue;
                // Only the first DataFieldAttribute counts, and the value is assigned without
                // conversion, so the column's type must be assignable to the property's type.
                DataFieldAttribute dataField = attrs[0] as DataFieldAttribute;
                if (dataField == null)
                    continue;
                //通过判断，为该属性赋值
                object fieldValue = row[dataField.FieldName];
                // A DBNull or null column leaves the property at the value it already had.
                if ((fieldValue != System.DBNull.Value) && (fieldValue != null))
                    pateItem.SetValue(o, row[dataField.FieldName], null);
            }
        }

        public static void TableMapping(object o, DataTable table)
        {
            // Each call appends exactly one row; repeated calls with objects of one type reuse the
            // columns made on the first call.
            NewTable(o, table);
            DataRow row = table.NewRow();
            RowMapping(o, row);
            table.Rows.Add(row);
            table.AcceptChanges();
        }
        private static void NewTable(object o, DataTable table)
        {
            // A table that already has columns is used as is, so its column names must match the
            // descriptions or the row assignment in RowMapping throws.
            if (table.Columns.Count > 0)
                return;
            PropertyInfo[] pis = o.GetType().GetProperties();
            foreach (PropertyInfo pateItem in pis)
            {
                //检查该属性是否具备Excel表格数据映射特性
                object[] attrs = pateItem.GetCustomAttributes(typeof(FieldDescriptionAttribute), false);
                if (attrs == null || attrs.Length == 0)
                    continue;
                FieldDescriptionAttribute dataField = attrs[0] as FieldDescriptionAttribute;
                if (dataField == null)
                    continue;
                table.Columns.Add(dataField.Description);
            }

        }

        private static void RowMapping(object o, DataRow row)
        {
            PropertyInfo[] pis = o.GetType().GetProperties();
            foreach (PropertyInfo pateItem in pis)
            {
                //检查该属性是否具备Excel表格数据映射特性
                object[] attrs = pateItem.GetCustomAttributes(typeof(FieldDescriptionAttribute), false);
                if (attrs == null || attrs.Length == 0)
                    continue;
                FieldDescriptionAttribute dataField = attrs[0] as FieldDescriptionAttribute;
                if (dataField == null)
                    continue;
                //通过判断，为该属性赋值
                object fieldValue = pateItem.GetValue(o,null);
                row[dataField.Description] = fieldValue;
            }

        }
    }
}
