/*
 * Adds a computed Duration column to a project's print data and sets missing travel distance and
 * cost values to zero.
 */
using System;
using System.Data;
using System.Data.Sql;

namespace RENRAFEN
{
    // Klasse zum Zurechtbiegen der Druckdaten für die angepassten Reports

    public static class PrintWrapper
    {
        public static DataTable WrapSingleProject(DataTable _PrintData)
        {
            // Mutates and returns the same table; calling it twice on one table fails because the
            // Duration column already exists.
            _PrintData.Columns.Add("Duration");
            foreach (DataRow _Row in _PrintData.Rows)
            {
                // Parse throws if StartTime, EndTime or Rounding is empty or unparseable.
                _Row["Duration"] = TimeConverter.getDuration(DateTime.Parse(_Row["StartTime"].ToString()), DateTime.Parse(_Row["EndTime"].ToString()), int.Parse(_Row["Rounding"].ToString()));
                if (_Row["TravelDistance"] == DBNull.Value)
                    _Row["TravelDistance"] = 0;
                if (_Row["TravelCosts"] == DBNull.Value)
                    _Row["TravelCosts"] = (double) 0;
            }
            return _PrintData;
        }
    }
}
