/*
 * Converts between ADO.NET data objects and plain entities by reflection, and reads table and
 * column names from a SQLite database. Row-to-entity methods match columns to public instance
 * properties by name and skip DBNull cells; ChangeDataRowToEntry also fills fields and turns 0/1
 * integers into bools. Entity-to-table and entity-to-dictionary methods go the other way, writing
 * bools as 1/0 and dates as formatted text. ChangeDataSetToList calls ChangeDataTableToList, which
 * calls ChangeDataRowToEntry once per row. The four schema methods parse each table's create
 * script from SqliteHelper.GetTableCommand and fall back to SqliteHelper.GetTableField when the
 * parse finds no column names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Web;

namespace TaldeRa.BaseCommon.Data
{
    /// <summary>
    /// Holds only static methods and no fields, so no state is kept between calls and the methods
    /// can be called in any order.
    /// </summary>
    public class DataObjectConverter
    {
        /// <summary>
        /// 根据数据行转化成对象
        /// </summary>
        /// <param name="dataRow"></param>
        /// <param name="typeOfObject"></param>
        /// <returns></returns>
        public static object FillDataRowToObject(DataRow dataRow, Type typeOfObject)
        {
            // A null row gives null rather than an empty object.
            if (dataRow == null) return null;
            // typeOfObject must have a public parameterless constructor; GetConstructor returns
            // null otherwise and the Invoke call throws.
            object rstObject = typeOfObject.GetConstructor(Type.EmptyTypes).Invoke(null);
            // Every column of the row's table is offered to the object; columns with no matching
            // property are skipped inside FillDataRowValueToOjbect.
            foreach (DataColumn column in dataRow.Table.Columns)
            {
                FillDataRowValueToOjbect(dataRow, column, rstObject);
            }
            return rstObject;
        }

        /// <summary>
        /// 根据数据行和列名生成对象
        /// </summary>
        /// <param name="dataRow"></param>
        /// <param name="column"></param>
        /// <param name="rstObject"></param>
        public static void FillDataRowValueToOjbect(DataRow dataRow, DataColumn column, object rstObject)
        {
            // The property is looked up by column name ignoring case, so a column "NAME" fills a
            // property Name.
            PropertyInfo propInfo = rstObject.GetType().GetProperty(column.ColumnName, BindingFlags.Public
                 | BindingFlags.Instance | BindingFlags.IgnoreCase);
            // A column without a matching public instance property is ignored, and a DBNull cell
            // leaves the property at whatever the constructor set.
            if (propInfo == null) return;
            if (dataRow.IsNull(column.ColumnName)) return;
            // The cell is assigned as stored, with no conversion, so the column's data type must
            // be assignable to the property type or SetValue throws.
            propInfo.SetValue(rstObject, dataRow[column.ColumnName], null);

        }

        /// <summary>
        /// 对象克隆方法，其中实体类应该有[Serializable]
        /// </summary>
        /// <param name="RealObject">实体对象</param>
        public static object Clone(object RealObject)
        {
            // The in-memory stream holds the serialized graph only for the length of this call and
            // is disposed on return.
            using (Stream objectStream = new MemoryStream())
            {
                //利用 System.Runtime.Serialization序列化与反序列化完成引用对象的复制   
                IFormatter formatter = new BinaryFormatter();
                // Every object reachable from RealObject must be serializable, or Serialize
                // throws.
                formatter.Serialize(objectStream, RealObject);
                // Serialize leaves the position at the end of the data; rewinding to 0 lets
                // Deserialize read the copy back from the start.
                objectStream.Seek(0, SeekOrigin.Begin);
                // The result is a newly built graph, so later changes to the copy's members do not
                // reach RealObject and the reverse.
                return formatter.Deserialize(objectStream);
            }
        }

        /// <summary>
        ///  对象克隆方法，其中实体类应该有[Serializable]
        ///  将带Id列的某个实体深度复制，之后再修改该属性就会赋成-1
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="RealObject">实体对象</param>
        /// <param name="iscloneprimarykey">False克隆时会给主键赋成-1，反之不变</param>
        public static T Clone<T>(T RealObject, bool iscloneprimarykey)
        {
            // Holds the deserialized copy past the using block so the Id reset below can run after
            // the stream is disposed.
            T retObj;
            using (Stream objectStream = new MemoryStream())
            {
                //利用 System.Runtime.Serialization序列化与反序列化完成引用对象的复制   
                IFormatter formatter = new BinaryFormatter();
                // Same serialize, rewind and deserialize round trip as Clone(object), with the
                // result cast back to T.
                formatter.Serialize(objectStream, RealObject);
                objectStream.Seek(0, SeekOrigin.Begin);
                retObj = (T)formatter.Deserialize(objectStream);
            }
            // Any failure while resetting the key is swallowed and the copy is returned with its
            // Id unchanged. An Id property that -1 cannot be converted to is one such case.
            try
            {
                // The reset runs only when a copy exists and iscloneprimarykey is false; with true
                // the copy keeps the source's Id.
                if (retObj != null && iscloneprimarykey == false)
                {
                    //原来的深度复制代码会把主键Id给带出来，修改后会影响源数据，现赋成-1
                    PropertyInfo[] props = retObj.GetType().GetProperties(BindingFlags.Public
                                            | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (props.Length > 0)
                    {
                        foreach (PropertyInfo prop in props)
                        {
                            // Only the first property named "id" in any case gets the value; the
                            // loop stops there. -1 is converted to the property's own type.
                            if (prop.Name.ToLower() == "id")
                            {
                                prop.SetValue(retObj, Convert.ChangeType(-1, prop.PropertyType), null);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // With iscloneprimarykey false and an int Id of 42 on the source, the copy comes back
            // with Id -1 while the source still has 42.
            return retObj;
        }




        /// <summary>
        /// 将行转为实体对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dataRow"></param>
        /// <returns></returns>
        public static T ChangeDataRowToEntry<T>(DataRow dataRow)
        {
            T result = default(T);
            // The instance is created before the null check, so a null row yields a freshly
            // constructed T, not null; T needs a public parameterless constructor.
            result = Activator.CreateInstance<T>();
            if (dataRow == null) return result;
            //数据中存在，实在的实体中也存在的属性进行赋值
            PropertyInfo[] props = result.GetType().GetProperties(BindingFlags.Public
                                     | BindingFlags.Instance | BindingFlags.IgnoreCase);
            // Only properties whose names appear as columns are written; all others keep their
            // constructed values.
            foreach (PropertyInfo prop in props)
            {
                if (!dataRow.Table.Columns.Contains(prop.Name)) continue;
                // DBNull cells are skipped, so the property keeps its constructed value.
                if (dataRow[prop.Name] == DBNull.Value) continue;
                // The type's short name is lowercased; for bool it is "boolean", which starts with
                // "bool". A bool? property has the name "Nullable`1" and does not take the bool
                // path.
                var editorType = prop.PropertyType.Name.ToLower();
                //bool类型特殊处理一下
                if ((editorType.StartsWith("bool") || editorType.StartsWith("boolean")) && (Convert.ToInt32(dataRow[prop.Name]) == 1 || Convert.ToInt32(dataRow[prop.Name]) == 0))
                {
                    bool boolValue = false;
                    if (dataRow[prop.Name] != null) boolValue = (Convert.ToInt32(dataRow[prop.Name]) == 0 ? false : true);
                    prop.SetValue(result, boolValue, null);
                }
                else
                    prop.SetValue(result, dataRow[prop.Name], null);
            }

            // Public instance fields are matched and filled by the same rules as properties, so an
            // entity can hold its data in either.
            FieldInfo[] fileds = result.GetType().GetFields(BindingFlags.Public
                                     | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (fileds.Length > 0)
            {
                foreach (FieldInfo filed in fileds)
                {
                    if (dataRow.Table.Columns.Contains(filed.Name))
                    {
                        if (dataRow[filed.Name] == DBNull.Value) continue;
                        var editorType = filed.FieldType.Name.ToLower();
                        //bool类型特殊处理一下
                        if ((editorType.StartsWith("bool") || editorType.StartsWith("boolean")) && (Convert.ToInt32(dataRow[filed.Name]) == 1 || Convert.ToInt32(dataRow[filed.Name]) == 0))
                        {
                            bool boolValue = false;
                            if (dataRow[filed.Name] != null) boolValue = (Convert.ToInt32(dataRow[filed.Name]) == 0 ? false : true);
                            filed.SetValue(result, boolValue);
                        }
                        else
                            filed.SetValue(result, dataRow[filed.Name]);
                    }

                }
            }
            return result;
        }

        /// <summary>
        /// 将数据表转为列表对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        public static List<T> ChangeDataTableToList<T>(DataTable dataTable)
        {
            List<T> result = new List<T>();
            // A null table gives null, while a table with no rows gives an empty list, so callers
            // must tell the two apart.
            if (dataTable == null)
                return null;
            foreach (DataRow dr in dataTable.Rows)
            {
                // Each row is mapped on its own through ChangeDataRowToEntry, so every element is
                // a new instance, in row order.
                T t = ChangeDataRowToEntry<T>(dr);
                result.Add(t);
            }
            return result;
        }

        /// <summary>
        /// 将数据集转为列表对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ds"></param>
        /// <returns></returns>
        public static List<T> ChangeDataSetToList<T>(DataSet ds)
        {
            List<T> result = new List<T>();
            // A null set or a set without tables returns null; otherwise only the first table is
            // converted and any later tables are ignored.
            if (ds == null || ds.Tables.Count <= 0)
                return null;
            result = ChangeDataTableToList<T>(ds.Tables[0]);
            return result;
        }


        /// <summary>        
        /// 将泛型集合类转换成DataTable        
        /// </summary>        
        /// <typeparam name="T">集合项类型</typeparam>        
        /// <param name="list">集合</param>        
        /// <returns>转换后的Table</returns>         
        public static DataTable ToDataTable<T>(List<T> list)
        {
            // Stays null for a null or empty list, so an empty table with columns is never
            // returned.
            DataTable result = null;
            if (list != null && list.Count > 0)
            {
                result = new DataTable();
                // Columns come from the runtime type of the first element, and that element's
                // property list is used to read every element.
                PropertyInfo[] propertys = list[0].GetType().GetProperties(BindingFlags.Public
                                    | BindingFlags.Instance | BindingFlags.IgnoreCase);
                Type filedType = null;//字段类型
                foreach (PropertyInfo pi in propertys)
                {
                    filedType = pi.PropertyType;
                    // DataColumn cannot take a Nullable<T> type, so an int? property, for example,
                    // becomes an int column.
                    if (filedType.IsGenericType && filedType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        filedType = filedType.GetGenericArguments()[0];
                    }
                    // bool columns are created as int, matching the 1/0 values written for bool
                    // properties below.
                    if (filedType.Equals(typeof(bool)) || filedType.Equals(typeof(bool)))
                        filedType = typeof(int);
                    result.Columns.Add(pi.Name, filedType);
                }

                ArrayList tempList = new ArrayList();
                object val = null;
                for (int i = 0; i < list.Count; i++)
                {
                    // The same ArrayList is reused for each row and cleared first, so it carries
                    // exactly one value per property, in column order.
                    tempList.Clear();
                    foreach (PropertyInfo pi in propertys)
                    {
                        val = pi.GetValue(list[i], null);
                        if (pi.PropertyType.Equals(typeof(bool)) || pi.PropertyType.Equals(typeof(bool)))
                            val = val == null ? 0 : (Convert.ToBoolean(val) ? 1 : 0);
                        tempList.Add(val);
                    }
                    // LoadDataRow with true adds the row and accepts it, so every row ends up in
                    // the Unchanged state rather than Added.
                    result.LoadDataRow(tempList.ToArray(), true);
                }
            }
            return result;
        }

        /// <summary>
        /// 将对象转为哈希列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <returns></returns>
        public static Dictionary<string, object> GetProperties<T>(T t)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            // A null object gives an empty dictionary, not null.
            if (t == null) return result;

            PropertyInfo[] props = t.GetType().GetProperties(BindingFlags.Public
                        | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (props.Length <= 0) return result;
            foreach (PropertyInfo prop in props)
            {
                string key = prop.Name;
                object val = prop.GetValue(t, null);
                // Type names are lowercased for matching: "Boolean" starts with "bool" and
                // "DateTime" with "date"; Nullable wrappers, named "Nullable`1", match neither and
                // are stored unchanged.
                var editorType = prop.PropertyType.Name.ToLower();
                if ((editorType.StartsWith("bool") || editorType.StartsWith("boolean")))
                {
                    // bool values become 1 or 0.
                    val = val == null ? 0 : Convert.ToBoolean(val) ? 1 : 0;
                }
                else if ((editorType.StartsWith("datetime") || editorType.StartsWith("date")))
                {
                    // DateTime.MinValue and DateTime.MaxValue are stored as the four-letter string
                    // "null", not as a null reference.
                    if (((DateTime)prop.GetValue(t, null)).Equals(DateTime.MinValue) || ((DateTime)prop.GetValue(t, null)).Equals(DateTime.MaxValue))
                    {
                        val = "null";
                    }
                    else
                    {
                        // Other dates become text in the form yyyy-MM-dd HH:mm:ss.fff, down to the
                        // millisecond.
                        val = Convert.ToDateTime(val).ToString("yyyy-MM-dd HH:mm:ss.fff");
                    }
                }
                // When a name repeats, the first value added keeps the key.
                if (!result.ContainsKey(key))
                    result.Add(key, val);
            }
            return result;
        }

        /// <summary>
        /// 将对象转为哈希列表(属性和字段)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <returns></returns>
        public static Dictionary<string, object> GetPropertiesAndFileds<T>(T t)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            if (t == null) return result;

            PropertyInfo[] props = t.GetType().GetProperties(BindingFlags.Public
                        | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (props.Length > 0)
            {
                foreach (PropertyInfo prop in props)
                {
                    string key = prop.Name;
                    object val = prop.GetValue(t, null);
                    var editorType = prop.PropertyType.Name.ToLower();
                    if ((editorType.StartsWith("bool") || editorType.StartsWith("boolean")))
                    {
                        val = val == null ? 0 : Convert.ToBoolean(val) ? 1 : 0;
                    }
                    else if ((editorType.StartsWith("datetime") || editorType.StartsWith("date")))
                    {
                        if (((DateTime)prop.GetValue(t, null)).Equals(DateTime.MinValue) || ((DateTime)prop.GetValue(t, null)).Equals(DateTime.MaxValue))
                        {
                            val = "null";
                        }
                        else
                        {
                            val = Convert.ToDateTime(val).ToString("yyyy-MM-dd HH:mm:ss.fff");
                        }
                    }
                    if (!result.ContainsKey(key))
                        result.Add(key, val);
                }
            }

            // Fields are read after properties with the same bool and date rules, so a field whose
            // name is already a key is dropped.
            FieldInfo[] fileds = t.GetType().GetFields(BindingFlags.Public
                        | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (fileds.Length > 0)
            {
                foreach (FieldInfo filed in fileds)
                {
                    string key = filed.Name;
                    object val = filed.GetValue(t);
                    var editorType = filed.FieldType.Name.ToLower();
                    if ((editorType.StartsWith("bool") || editorType.StartsWith("boolean")))
                    {
                        val = val == null ? 0 : Convert.ToBoolean(val) ? 1 : 0;
                    }
                    else if ((editorType.StartsWith("datetime") || editorType.StartsWith("date")))
                    {
                        if (((DateTime)filed.GetValue(t)).Equals(DateTime.MinValue) || ((DateTime)filed.GetValue(t)).Equals(DateTime.MaxValue))
                        {
                            val = "null";
                        }
                        else
                        {
                            val = Convert.ToDateTime(val).ToString("yyyy-MM-dd HH:mm:ss.fff");
                        }
                    }
                    if (!result.ContainsKey(key))
                        result.Add(key, val);
                }
            }
            return result;
        }

        /// <summary>
        /// 创建数据库，获取数据表及对应字段
        /// </summary>
        /// <param name="StrCon"></param>
        /// <returns></returns>
        public static Dictionary<string, ArrayList> GetArrTabAndField(string StrCon) {
            // Any failure, including in SqliteHelper or in the parsing below, is logged and makes
            // the whole result null rather than a partial dictionary.
            try {
                // The returned table must have table_name and table_definition columns; each
                // definition is parsed as a CREATE TABLE script.
                DataTable tbtable = SqliteHelper.GetTableCommand(StrCon);//获取数据表

                // Matches runs of whitespace; it is used both to strip all whitespace and to turn
                // runs into commas.
                Regex regex = new Regex(@"\s+");
                Dictionary<string, ArrayList> dictable = new Dictionary<string, ArrayList>();

                foreach (DataRow dr in tbtable.Rows) {
                    string tbname = dr["table_name"].ToString();//表名
                    string tbdefinition = dr["table_definition"].ToString();//表创建脚本
                    // sqlite_sequence is SQLite's own table for AUTOINCREMENT counters and is left
                    // out, as are rows with no script.
                    if (tbname != "sqlite_sequence" && !string.IsNullOrEmpty(tbdefinition)) {
                        // Keeps the script from its first "(" to the end, dropping the CREATE
                        // TABLE words and name; a script with no "(" makes Substring throw, and
                        // the catch returns null.
                        tbdefinition = tbdefinition.Substring(tbdefinition.IndexOf("("), tbdefinition.Length - tbdefinition.IndexOf("("));
                        ArrayList arrfiled = new ArrayList();
                        // Each comma-separated piece is treated as one column definition; the
                        // first piece still starts with "(".
                        string[] strfileds = Regex.Split(tbdefinition, ",", RegexOptions.IgnoreCase);
                        if (strfileds != null && strfileds.Length > 0) {
                            foreach (string _strfiled in strfileds) {
                                // All whitespace and every "(" are removed to test for a bracketed
                                // name, so "( [Name] TEXT" becomes "[Name]TEXT".
                                string _strPrimaryKey = regex.Replace(_strfiled, "");
                                _strPrimaryKey = _strPrimaryKey.Replace("(", "");
                                // A piece counts as bracketed only when "[" is its first
                                // character; the length IndexOf("]") - 1 relies on that, so
                                // "[Name]TEXT" with "]" at 5 gives Substring(1, 4), "Name".
                                if (_strPrimaryKey.IndexOf("[") == 0 && _strPrimaryKey.IndexOf("]") >= 0) {
                                    //主键
                                    if (_strPrimaryKey.Substring(_strPrimaryKey.IndexOf("[") + 1, _strPrimaryKey.IndexOf("]") - 1).ToUpper() != "ID") { arrfiled.Add(_strPrimaryKey.Substring(_strPrimaryKey.IndexOf("[") + 1, _strPrimaryKey.IndexOf("]") - 1)); }
                                } else {
                                    // Unbracketed form: the piece is trimmed, whitespace runs become
                                    // commas and one leads, so "(Name TEXT NOT NULL" or " Name TEXT
                                    // NOT NULL" becomes ",Name,TEXT,NOT,NULL". Index 1 is then the
                                    // first word, the column name.
                                    _strPrimaryKey = "," + regex.Replace(_strfiled.Replace("(", " ").Trim(), ",");
                                    _strPrimaryKey = _strPrimaryKey.Replace("(", "");
                                    if (!string.IsNullOrEmpty(_strPrimaryKey)) {
                                        string[] primarykeys = _strPrimaryKey.Split(',');
                                        // Only index 1 is ever tested; the loop breaks once that
                                        // word is accepted and otherwise runs to the end without
                                        // adding anything.
                                        for (int j = 0; j < primarykeys.Length; j++) {
                                            string _kv = primarykeys[j];
                                            if (j == 1 && !string.IsNullOrEmpty(_kv)) {
                                                // The first word is kept only if it is letters alone
                                                // and not NULL, NOT, CONSTRAINT or DEFAULT in any
                                                // case; a name with digits or underscores, such as
                                                // Col1, adds nothing.
                                                if (System.Text.RegularExpressions.Regex.IsMatch(_kv, "^[a-zA-Z]+$") && _kv.ToLower() != "null" && _kv.ToLower() != "not" && _kv.ToLower() != "constraint" && _kv.ToLower() != "default")
                                                {
                                                    // A column named ID in any case is left out of this
                                                    // list; GetArrTabAndAllField keeps it.
                                                    if (_kv.ToUpper() != "ID")
                                                        arrfiled.Add(_kv);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                        // When parsing found no names, the list comes from
                        // SqliteHelper.GetTableField: a result with commas is split into one entry
                        // per name, and any other result is added as a single entry.
                        if (arrfiled.Count == 0) {
                            string strfileds1 = SqliteHelper.GetTableField(StrCon, tbname);
                            if (strfileds1.Contains(",")) {
                                strfileds = Regex.Split(strfileds1, ",", RegexOptions.IgnoreCase);
                                if (strfileds != null && strfileds.Length > 0) {
                                    foreach (string _strfiled in strfileds) { arrfiled.Add(_strfiled); }
                                }
                            } else { arrfiled.Add(strfileds1); }
                        }
                        // A table name already present keeps its first list.
                        if (!dictable.ContainsKey(tbname)) { dictable.Add(tbname, arrfiled); }
                    }
                }
                return dictable;
            } catch (Exception Ex) {
                // The exception text is logged after the method-name prefix; callers see only
                // null.
                Logs.Write(string.Format("{0}_{1}", "DataObjectConverter类GetArrTabAndField方法出现异常", Ex));
                return null;
            }
        }

        /// <summary>
        /// 创建数据库，获取数据表及对应所有字段
        /// </summary>
        /// <param name="StrCon"></param>
        /// <returns></returns>
        public static Dictionary<string, ArrayList> GetArrTabAndAllField(string StrCon) {
            // Same steps as GetArrTabAndField; the one difference is that a column named ID is
            // kept, in both the bracketed and unbracketed paths.
            try {
                DataTable tbtable = SqliteHelper.GetTableCommand(StrCon);//获取数据表

                Regex regex = new Regex(@"\s+");
                Dictionary<string, ArrayList> dictable = new Dictionary<string, ArrayList>();

                foreach (DataRow dr in tbtable.Rows) {
                    string tbname = dr["table_name"].ToString();//表名
                    string tbdefinition = dr["table_definition"].ToString();//表创建脚本
                    if (tbname != "sqlite_sequence" && !string.IsNullOrEmpty(tbdefinition)) {
                        tbdefinition = tbdefinition.Substring(tbdefinition.IndexOf("("), tbdefinition.Length - tbdefinition.IndexOf("("));
                        ArrayList arrfiled = new ArrayList();
                        string[] strfileds = Regex.Split(tbdefinition, ",", RegexOptions.IgnoreCase);
                        if (strfileds != null && strfileds.Length > 0) {
                            foreach (string _strfiled in strfileds) {
                                string _strPrimaryKey = regex.Replace(_strfiled, "");
                                _strPrimaryKey = _strPrimaryKey.Replace("(", "");
                                if (_strPrimaryKey.IndexOf("[") == 0 && _strPrimaryKey.IndexOf("]") >= 0) {
                                    //主键
                                    arrfiled.Add(_strPrimaryKey.Substring(_strPrimaryKey.IndexOf("[") + 1, _strPrimaryKey.IndexOf("]") - 1));
                                } else {
                                    _strPrimaryKey = "," + regex.Replace(_strfiled.Replace("(", " ").Trim(), ",");
                                    _strPrimaryKey = _strPrimaryKey.Replace("(", "");
                                    if (!string.IsNullOrEmpty(_strPrimaryKey)) {
                                        string[] primarykeys = _strPrimaryKey.Split(',');
                                        for (int j = 0; j < primarykeys.Length; j++) {
                                            string _kv = primarykeys[j];
                                            if (j == 1 && !string.IsNullOrEmpty(_kv)) {
                                                if (System.Text.RegularExpressions.Regex.IsMatch(_kv, "^[a-zA-Z]+$") && _kv.ToLower() != "null" && _kv.ToLower() != "not" && _kv.ToLower() != "constraint" && _kv.ToLower() != "default")
                                                {
                                                    arrfiled.Add(_kv);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                        if (arrfiled.Count == 0) {
                            string strfileds1 = SqliteHelper.GetTableField(StrCon, tbname);
                            if (strfileds1.Contains(",")) {
                                strfileds = Regex.Split(strfileds1, ",", RegexOptions.IgnoreCase);
                                if (strfileds != null && strfileds.Length > 0) {
                                    foreach (string _strfiled in strfileds) { arrfiled.Add(_strfiled); }
                                }
                            } else { arrfiled.Add(strfileds1); }
                        }
                        // A table name already present keeps its first list.
                        if (!dictable.ContainsKey(tbname)) { dictable.Add(tbname, arrfiled); }
                    }
                }
                return dictable;
            } catch (Exception Ex) {
                Logs.Write(string.Format("{0}_{1}", "DataObjectConverter类GetArrTabAndAllField方法出现异常", Ex));
                return null;
            }
        }

        /// <summary>
        /// 创建数据库，获取数据表及对应字段，字段以逗号隔开
        /// </summary>
        /// <param name="StrCon"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetStrTabAndField(string StrCon) {
            // Same parse as GetArrTabAndField, with ID columns left out, but the names are joined
            // into one comma-separated string per table.
            try {
                DataTable tbtable = SqliteHelper.GetTableCommand(StrCon);//获取数据表

                Regex regex = new Regex(@"\s+");
                Dictionary<string, string> dictable = new Dictionary<string, string>();

                foreach (DataRow dr in tbtable.Rows) {
                    string tbname = dr["table_name"].ToString();//表名
                    string tbdefinition = dr["table_definition"].ToString();//表创建脚本
                    if (tbname != "sqlite_sequence" && !string.IsNullOrEmpty(tbdefinition)) {
                        tbdefinition = tbdefinition.Substring(tbdefinition.IndexOf("("), tbdefinition.Length - tbdefinition.IndexOf("("));
                        string arrfiled = "";
                        string[] strfileds = Regex.Split(tbdefinition, ",", RegexOptions.IgnoreCase);
                        if (strfileds != null && strfileds.Length > 0) {
                            foreach (string _strfiled in strfileds) {
                                string _strPrimaryKey = regex.Replace(_strfiled, "");
                                _strPrimaryKey = _strPrimaryKey.Replace("(", "");
                                if (_strPrimaryKey.IndexOf("[") == 0 && _strPrimaryKey.IndexOf("]") >= 0) {
                                    //主键
                                    string _key = _strPrimaryKey.Substring(_strPrimaryKey.IndexOf("[") + 1, _strPrimaryKey.IndexOf("]") - 1);
                                    // Each kept name is appended with a trailing comma, as in
                                    // "Name,Age,"; the comma after the last name is trimmed below.
                                    if (_key.ToUpper() != "ID") { arrfiled += _key + ","; }
                                } else {
                                    _strPrimaryKey = "," + regex.Replace(_strfiled.Replace("(", " ").Trim(), ",");
                                    _strPrimaryKey = _strPrimaryKey.Replace("(", "");
                                    if (!string.IsNullOrEmpty(_strPrimaryKey)) {
                                        string[] primarykeys = _strPrimaryKey.Split(',');
                                        for (int j = 0; j < primarykeys.Length; j++) {
                                            string _kv = primarykeys[j];
                                            if (j == 1 && !string.IsNullOrEmpty(_kv)) {
                                                if (System.Text.RegularExpressions.Regex.IsMatch(_kv, "^[a-zA-Z]+$") && _kv.ToLower() != "null" && _kv.ToLower() != "not" && _kv.ToLower() != "constraint" && _kv.ToLower() != "default")
                                                {
                                                    if (_kv.ToUpper() != "ID")
                                                        arrfiled += _kv + ",";
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                        // When no names were parsed, the string from SqliteHelper.GetTableField is
                        // used as it stands.
                        if (string.IsNullOrEmpty(arrfiled)) {
                            arrfiled = SqliteHelper.GetTableField(StrCon, tbname);
                        }
                        // Removes trailing commas, so "Name,Age," becomes "Name,Age"; an empty
                        // string stays empty.
                        arrfiled = arrfiled.TrimEnd(',');
                        if (!dictable.ContainsKey(tbname)) { dictable.Add(tbname, arrfiled); }
                    }
                }
                return dictable;
            } catch (Exception Ex) {
                Logs.Write(string.Format("{0}_{1}", "DataObjectConverter类GetStrTabAndField方法出现异常", Ex));
                return null;
            }
        }

        /// <summary>
        /// 创建数据库，获取数据表及对应字段，字段以逗号隔开
        /// </summary>
        /// <param name="StrCon"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetStrTabAndAllField(string StrCon) {
            // Same as GetStrTabAndField, except that ID columns are kept.
            try {
                DataTable tbtable = SqliteHelper.GetTableCommand(StrCon);//获取数据表

                Regex regex = new Regex(@"\s+");
                Dictionary<string, string> dictable = new Dictionary<string, string>();

                foreach (DataRow dr in tbtable.Rows) {
                    string tbname = dr["table_name"].ToString();//表名
                    string tbdefinition = dr["table_definition"].ToString();//表创建脚本
                    if (tbname != "sqlite_sequence" && !string.IsNullOrEmpty(tbdefinition)) {
                        tbdefinition = tbdefinition.Substring(tbdefinition.IndexOf("("), tbdefinition.Length - tbdefinition.IndexOf("("));
                        string arrfiled = "";
                        string[] strfileds = Regex.Split(tbdefinition, ",", RegexOptions.IgnoreCase);
                        if (strfileds != null && strfileds.Length > 0) {
                            foreach (string _strfiled in strfileds) {
                                string _strPrimaryKey = regex.Replace(_strfiled, "");
                                _strPrimaryKey = _strPrimaryKey.Replace("(", "");
                                if (_strPrimaryKey.IndexOf("[") == 0 && _strPrimaryKey.IndexOf("]") >= 0) {
                                    //主键
                                    string _key = _strPrimaryKey.Substring(_strPrimaryKey.IndexOf("[") + 1, _strPrimaryKey.IndexOf("]") - 1);
                                    arrfiled += _key + ",";
                                } else {
                                    _strPrimaryKey = "," + regex.Replace(_strfiled.Replace("(", " ").Trim(), ",");
                                    _strPrimaryKey = _strPrimaryKey.Replace("(", "");
                                    if (!string.IsNullOrEmpty(_strPrimaryKey)) {
                                        string[] primarykeys = _strPrimaryKey.Split(',');
                                        for (int j = 0; j < primarykeys.Length; j++) {
                                            string _kv = primarykeys[j];
                                            if (j == 1 && !string.IsNullOrEmpty(_kv)) {
                                                if (System.Text.RegularExpressions.Regex.IsMatch(_kv, "^[a-zA-Z]+$") && _kv.ToLower() != "null" && _kv.ToLower() != "not" && _kv.ToLower() != "constraint" && _kv.ToLower() != "default")
                                                {
                                                    arrfiled += _kv + ",";
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                        if (string.IsNullOrEmpty(arrfiled)) {
                            arrfiled = SqliteHelper.GetTableField(StrCon, tbname);
                        }
                        arrfiled = arrfiled.TrimEnd(',');
                        if (!dictable.ContainsKey(tbname)) { dictable.Add(tbname, arrfiled); }
                    }
                }
                return dictable;
            } catch (Exception Ex) {
                Logs.Write(string.Format("{0}_{1}", "DataObjectConverter类GetStrTabAndAllField方法出现异常", Ex));
                return null;
            }
        }

        /// <summary>
        /// 获取数据库数据表
        /// </summary>
        /// <param name="StrCon"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetDataBaseTables(string StrCon) {
            // Each table name maps to itself. There is no script parsing and no try/catch here, so
            // an exception from SqliteHelper reaches the caller.
            Dictionary<string, string> dictables = new Dictionary<string, string>();
            DataTable tables = SqliteHelper.GetTableCommand(StrCon);
            // A null or empty table list yields an empty dictionary.
            if (tables != null && tables.Rows.Count > 0) {
                foreach (DataRow dr in tables.Rows) {
                    string tbname = dr["TABLE_NAME"].ToString();//表名
                    // Leaves out sqlite_sequence and repeated names, as the other schema methods
                    // do.
                    if (tbname != "sqlite_sequence") {
                        if (!dictables.ContainsKey(tbname)) { dictables.Add(tbname, tbname); }
                    }
                }
            }
            return dictables;
        }

        /// <summary>
        /// 根据字段和值，设置实体的值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="dicfiledval"></param>
        public static void SetEntryValue<T>(ref T t, Dictionary<string, object> dicfiledval)
        {
            // A null t leaves nothing to set; the dictionary is only read, never changed.
            if (t == null) return;
            PropertyInfo[] props = t.GetType().GetProperties(BindingFlags.Public
                        | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (props.Length > 0)
            {
                foreach (PropertyInfo prop in props)
                {
                    // Keys are matched to property names with the dictionary's own comparer, so
                    // case matters unless the caller built it case-insensitive.
                    string fd = prop.Name;//字段
                    var editorType = prop.PropertyType.Name.ToLower();
                    if (dicfiledval.ContainsKey(fd))
                    {
                        // Types are matched by substring of the lowercased short name in the order
                        // int, string, decimal, double, bool, datetime, and the value is
                        // converted, so "12" becomes 12 for an Int32. A property of any other
                        // type, Nullable`1 included, is not set.
                        object val = dicfiledval[fd];//值
                        // The checks run in this order, and "int" is found in "int32", "int64" and
                        // "uint16", so each integer property gets the value in its own type.
                        if (editorType.IndexOf("int") >= 0)
                            prop.SetValue(t, Convert.ChangeType(val, prop.PropertyType), null);
                        else if (editorType.IndexOf("string") >= 0)
                            prop.SetValue(t, Convert.ToString(val), null);
                        else if (editorType.IndexOf("decimal") >= 0)
                            prop.SetValue(t, Convert.ToDecimal(val), null);
                        else if (editorType.IndexOf("double") >= 0)
                            prop.SetValue(t, Convert.ToDouble(val), null);
                        else if (editorType.IndexOf("bool") >= 0)
                            prop.SetValue(t, Convert.ToBoolean(val), null);
                        else if (editorType.IndexOf("datetime") >= 0)
                            prop.SetValue(t, Convert.ToDateTime(val), null);
                    }
                }
            }

            // Fields get the dictionary value with no conversion, so it must already be of the
            // field's type or SetValue throws.
            FieldInfo[] fileds = t.GetType().GetFields(BindingFlags.Public
                                     | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (fileds.Length > 0)
            {
                foreach (FieldInfo filed in fileds)
                {
                    string fd = filed.Name;
                    if (dicfiledval.ContainsKey(fd))
                    {
                        object val = dicfiledval[fd];
                        filed.SetValue(t, val);
                    }
                }
            }
        }
    }
}
