/*
 * Fills a DataTable record by record through registered columns. AddCol adds a column when it is
 * missing and registers a DBField holding its ordinal. In sequential mode the fields sit in a list
 * and each unnamed AddData fills the next one; in random-access mode they sit in a name-keyed
 * table. Callers register the columns first, then for each record call NewRecord, any AddData or
 * SkipCol calls, and NewRecordEnd, which adds the row only if a value was set.
 */
using System;
using System.Collections;
using System.Data;
using Topos.TPDataTier;

namespace DrariLix.Data
{
    public class MakeDataTbl
    {
        DataTable mDataTbl = null;
        bool      mRandomAccess;
        ArrayList mDbFields = null;
        Hashtable mRADbFields = null;

        /// <summary>
        /// Cursor into mDbFields for the current record in sequential mode; NewRecord resets it,
        /// and it stays 0 in random-access mode.
        /// </summary>
        int       mDBFieldCnt = 0;
        DataRow   mNewRow = null;
        /// <summary>
        /// Set by any AddData call; decides whether NewRecordEnd keeps the row.
        /// </summary>
        bool      mDirty = false;

        public MakeDataTbl(DataTable dataTbl)
        {
            mDataTbl = dataTbl;
            mDbFields = new ArrayList();
            mRandomAccess = false;
        }

        public MakeDataTbl(DataTable dataTbl, bool randomAccess)
        {
            mDataTbl = dataTbl;
            mRandomAccess = randomAccess;
            if (!mRandomAccess)
                mDbFields = new ArrayList();
            else
                mRADbFields = new Hashtable();
        }

        public int FieldCnt
        {
            get
            {
                return mDBFieldCnt;
            }
        }

        public bool Dirty
        {
            get { return mDirty; }
        }

        public string GetTableName
        {
            get { if (mDataTbl != null) return mDataTbl.TableName;
                  else return null;
            }
        }

        public int TotalFieldCnt
        {
            get
            {
                if (!mRandomAccess) return mDbFields.Count;
                else                return mRADbFields.Count;
            }
        }

        /// <summary>
        /// In random-access mode, a second field with the same name makes Hashtable.Add throw
        /// ArgumentException; in sequential mode duplicates are simply appended.
        /// </summary>
        void AddField(DBField field)
        {
            if (!mRandomAccess) mDbFields.Add(field);
            else                mRADbFields.Add(field.GetFieldName, field);
        }

        /// <summary>
        /// Sequential mode ignores fieldName, returns the field under the cursor and advances the
        /// cursor, throwing once all fields are used. Random-access mode looks the name up and
        /// returns null if it is absent.
        /// </summary>
        public DBField GetField(string fieldName)
        {
            if (!mRandomAccess)
            {
                DBField field = null;
                if (mDBFieldCnt < mDbFields.Count)
                {
                    field = (DBField)mDbFields[mDBFieldCnt];
                    mDBFieldCnt++;
                    return field;
                } 
                else
                    throw new DataTierException("Tried to add a data point past the number of columns supported");
            }
            else
            {
                DBField field = (DBField)mRADbFields[fieldName];
                if (field != null) return field;
                else               return null;
            }
        }

        /// <summary>
        /// Always false in sequential mode, where fields have no name lookup.
        /// </summary>
        public bool FindField(string fieldName)
        {
            bool find = false;
            
            if (mRandomAccess)
            {
                DBField field = (DBField)mRADbFields[fieldName];
                if (field != null) find = true;
                return find;
            }
            else
                return find;
        }


        /// <summary>
        /// Adds a column without registering a DBField, so no AddData call can reach it. type is
        /// resolved with Type.GetType, for example "System.Double", and a name already in the table
        /// makes Columns.Add throw.
        /// </summary>
        public void InsertCol(string colName, string type, bool allowNull)
        {
            DataColumn column = new DataColumn();
            column.DataType = System.Type.GetType(type);
            column.AllowDBNull = allowNull;
            if (allowNull)
                column.DefaultValue = null;
            column.ColumnName = colName;
            mDataTbl.Columns.Add(column);
        }

        /// <summary>
        /// Unlike InsertCol, an existing column is reused and a field is still registered at its
        /// ordinal, so the same table can be described again without creating duplicate columns.
        /// </summary>
        public void AddCol(string colName, string type, bool allowNull)
        {
            if (colName == null)
                throw new DataTierException("Can not add a column with a null column name");

            if (!mDataTbl.Columns.Contains(colName))
            {
                DataColumn column = new DataColumn();
                column.DataType = System.Type.GetType(type);
                column.AllowDBNull = allowNull;
                if (allowNull)
                    column.DefaultValue = null;
                column.ColumnName = colName;
                mDataTbl.Columns.Add(column);
            }

            int ordinal = mDataTbl.Columns.IndexOf(colName);

            DBField dbField = new DBField(ordinal,colName);
            AddField(dbField);
        }

        /// <summary>
        /// Must precede AddData for each record, since the new row exists only after this call; the
        /// row is not yet part of the table.
        /// </summary>
        public void NewRecord()
        {
            mDBFieldCnt = 0;
            mNewRow = mDataTbl.NewRow();
            mDirty = false;
        }

        /// <summary>
        /// A row with no values set is discarded. For example, with sequential fields A and B, the
        /// calls NewRecord, AddData("x"), SkipCol and NewRecordEnd add a row with A = x and B left
        /// unset.
        /// </summary>
        public void NewRecordEnd()
        {
            if (mNewRow != null && mDirty) 
            {
                mDataTbl.Rows.Add(mNewRow);
            }
            else
                mNewRow = null;
        }

        public void AddData(string data)
        {
            DBField field = GetField(null);
            if (field != null)
            {
                int iOrdinal = field.GetOrdinal;
                mNewRow[iOrdinal] = data;
                mDirty = true;
            }
            else
                throw new DataTierException("Tried to add a data point past the number of columns supported");

        }
        /// <summary>
        /// In sequential mode fieldName is ignored and the value goes to the next field in order.
        /// </summary>
        public void AddData(string fieldName, string data)
        {
            DBField field = GetField(fieldName);
            if (field != null)
            {
                int iOrdinal = field.GetOrdinal;
                mNewRow[iOrdinal] = data;
                mDirty = true;
            }
            else
                throw new DataTierException("Tried to add a data point past the number of columns supported");

        }

        public void AddData(double data)
        {
            DBField field = GetField(null);
            if (field != null) 
            {
                int iOrdinal = field.GetOrdinal;
                mNewRow[iOrdinal] = data;
                mDirty = true;
            }
            else
                throw new DataTierException("Tried to add a data point past the number of columns supported");

        }

        public void AddData(string fieldName, double data)
        {
            DBField field = GetField(fieldName);
            if (field != null)
            {
                int iOrdinal = field.GetOrdinal;
                mNewRow[iOrdinal] = data;
                mDirty = true;
            }
            else
                throw new DataTierException("Tried to add a data point past the number of columns supported");

        }


        public void AddData(object data)
        {
            DBField field = GetField(null);
            if (field != null)
            {
                int iOrdinal = field.GetOrdinal;
                mNewRow[iOrdinal] = data;
                mDirty = true;
            }
            else
                throw new DataTierException("Tried to add a data point past the number of columns supported");

        }

         public void AddData(string fieldName, object data)
        {
            DBField field = GetField(fieldName);
            if (field != null)
            {
                int iOrdinal = field.GetOrdinal;
                mNewRow[iOrdinal] = data;
                mDirty = true;
            }
            else
                throw new DataTierException("Tried to add a data point past the number of columns supported");

        }

        /// <summary>
        /// Advances the sequential cursor without writing. It stops at the last field rather than
        /// throwing, and does nothing in random-access mode, where mDbFields is null.
        /// </summary>
        public void SkipCol()
        {
            if (mDbFields != null)
            {
                if (mDBFieldCnt < mDbFields.Count)
                    mDBFieldCnt++;
            }
        }
    }

    /// <summary>
    /// Ties a column name to its ordinal in the target DataTable so that values are written by
    /// index.
    /// </summary>
    public class DBField
    {
        string mTableName = null;
        int    mOrdinal;
        string mFieldName;

        public DBField(int ordinal, string fieldName)
        {
            mTableName = null;
            mOrdinal = ordinal;
            mFieldName = fieldName;
        }

        public DBField(string tableName, int ordinal, string fieldName)
        {
            mTableName = tableName;
            mOrdinal = ordinal;
            mFieldName = fieldName;
        }

        public string TableName
        {
            get { return mTableName; }
        }

        public int GetOrdinal
        {
            get { return mOrdinal; }
        }

        public string GetFieldName
        {
            get { return mFieldName; }
        }

    }


}
