/*
 * Two static helpers. One collects the items that occur more than once in a sequence under a given
 * comparer. The other copies a typed list into a DataTable with one column per public instance
 * property and one row per element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data;

namespace JALDATIX.Utils
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Each repeated item appears once in the result, whatever its count: for {a, b, a, a} the
        /// set holds only a.
        /// </summary>
        public static HashSet<T> FindDuplicates<T>(IEnumerable<T> list, IEqualityComparer<T> comparer)
        {
            HashSet<T> seen = new HashSet<T>(comparer);
            HashSet<T> duplicates = new HashSet<T>(comparer);
            foreach (T item in list)
            {
                // found item in seen. It means has duplicates.
                if (seen.Contains(item))
                {
                    if (!duplicates.Contains(item))
                    {
                        duplicates.Add(item);
                    }
                }
                else
                {
                    seen.Add(item);
                }
            }
            return duplicates;
        }

        /// <summary>
        /// Converts IList to DataTable
        /// </summary>
        public static DataTable ToDataTable<T>(IList<T> data)
        {
            DataTable table = new DataTable(typeof(T).Name);
            try
            {
                PropertyInfo[] prop = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

                foreach (var item in prop)
                {
                    // Nullable property types map to their underlying type, since a DataColumn
                    // cannot be typed as Nullable<T>.
                    table.Columns.Add(item.Name, Nullable.GetUnderlyingType(item.PropertyType) ?? item.PropertyType);
                }
                foreach (var item in data)
                {
                    // Values fill the array in column order, so each index lines up with its
                    // column.
                    var values = new object[prop.Length];
                    for (int i = 0; i < prop.Length; i++)
                    {
                        //inserting property values to datatable rows
                        values[i] = prop[i].GetValue(item, null);
                    }
                    table.Rows.Add(values);
                }
            }
            catch (Exception Exc)
            {
                // The message is logged, and the same exception is rethrown with its stack trace.
                Console.WriteLine(Exc.Message);
                throw;
            }
            return table;
        }
    }

}
