/*
 * Collects keyed rows of up to fifteen string values into a list, kept in the order Add is called.
 */
using System;
using System.Collections.Generic;

namespace Velderen.Common.LogParser
{
    public class GenericData_Record
    {
        public String key;
        public String v1, v2, v3, v4, v5, v6, v7, v8, v9, v10, v11, v12, v13, v14, v15;
    }
    public class GenericData
    {
        public List<GenericData_Record> Content = new List<GenericData_Record>();

        /// <summary>
        /// Copies values by position into v1 to v15. A call with three values fills v1 to v3 and
        /// leaves v4 to v15 null; any value past the fifteenth is dropped. The key is not checked,
        /// so repeated keys give separate records.
        /// </summary>
        public void Add(String key, params String[] v)
        {
            GenericData_Record record = new GenericData_Record();
            record.key = key;
            if (v.Length > 0) record.v1 = v[0];
            if (v.Length > 1) record.v2 = v[1];
            if (v.Length > 2) record.v3 = v[2];
            if (v.Length > 3) record.v4 = v[3];
            if (v.Length > 4) record.v5 = v[4];
            if (v.Length > 5) record.v6 = v[5];
            if (v.Length > 6) record.v7 = v[6];
            if (v.Length > 7) record.v8 = v[7];
            if (v.Length > 8) record.v9 = v[8];
            if (v.Length > 9) record.v10 = v[9];
            if (v.Length > 10) record.v11 = v[10];
            if (v.Length > 11) record.v12 = v[11];
            if (v.Length > 12) record.v13 = v[12];
            if (v.Length > 13) record.v14 = v[13];
            if (v.Length > 14) record.v15 = v[14];
            Content.Add(record);
        }
    }
}
