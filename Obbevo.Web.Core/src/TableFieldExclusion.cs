/*
 * Value object naming one field of one table, with matching equality and hashing so instances can
 * serve as dictionary keys or set members.
 */
#region

using System;

#endregion

namespace Obbevo.Web.Core
{
    public class TableFieldExclusion
    {
        private string _tableName;
        private string _fieldName;

        public TableFieldExclusion(string tableName, string fieldName)
        {
            _tableName = tableName;
            _fieldName = fieldName;
        }

        public string TableName { get { return _tableName; } }
        public string FieldName { get { return _fieldName; } }

        public override bool Equals(object obj)
        {
            var x = obj as TableFieldExclusion;

            // Null and objects of other types fall to reference equality, which returns false.
            if (x == null)
                return base.Equals(obj);

            // Names are compared with string ==, so the match is ordinal and case-sensitive.
            return x.FieldName == FieldName && x.TableName == TableName;
        }

        public override int GetHashCode()
        {
            // Null names hash to 0, and the 397 multiplier makes order matter. For example, a
            // table and field that are both null hash to 0.
            int tableHash = _tableName == null ? 0 : _tableName.GetHashCode();
            int fieldHash = _fieldName == null ? 0 : _fieldName.GetHashCode();
            return (tableHash * 397) ^ fieldHash;
        }
    }
}
