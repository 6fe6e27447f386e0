/*
 * Internal tables that hold the project status data and create their default rows on demand.
 * tbl_projectsExtension creates a tbl_projectStatus with defaults. When that table has no rows, it
 * in turn creates tbl_internalProjectStatus with defaults. Opening the extension table therefore
 * ensures that the fixed internal statuses 1 to 3 and at least one project status exist. The first
 * project status row supplies the default status given to new extension rows.
 */
using System;
using System.Linq;
using System.Data;
using RENRAFEN.Modules.Data;

namespace RENRAFEN.Modules.Billing.Internal
{
    #region Tabellen

    internal class tbl_internalProjectStatus : TelriNoTable
    {
        #region Properties

        private const string tableName = "tbl_internalProjectStatus";

        #endregion
        #region Spalten

        public const string ColumnID = "ID";
        public const string ColumnCaption = "Caption";

        private const long Active_ID = 1;
        private const long Paused_ID = 2;
        private const long Closed_ID = 3;

        #endregion Spalten
        #region Statics

        public InternalProjectStatus Active { get; internal set; }
        public InternalProjectStatus Paused { get; internal set; }
        public InternalProjectStatus Closed { get; internal set; }

        #endregion Statics

        public tbl_internalProjectStatus(bool IsInsertingDefaults = false)
            : base(tableName, true, ColumnID)
        {
            // Each fixed ID is looked up separately and only missing rows are inserted and saved,
            // so running this with defaults again adds nothing new.
            if (IsInsertingDefaults)
            {
                DataRow bAktive = FindByID(Active_ID);
                DataRow bPaused = FindByID(Paused_ID);
                DataRow bClosed = FindByID(Closed_ID);

                if (bAktive == null)
                {
                    AddInternalProjectStatusRow(1, "Aktiv");
                }

                if (bPaused == null)
                {
                    AddInternalProjectStatusRow(2, "Pausiert");
                }

                if (bClosed == null)
                {
                    AddInternalProjectStatusRow(3, "Abgeschlossen");
                }
            }

            // The three status objects are built for their fixed IDs whether or not defaults were
            // inserted.
            Active = new InternalProjectStatus(this, Active_ID);
            Paused = new InternalProjectStatus(this, Paused_ID);
            Closed = new InternalProjectStatus(this, Closed_ID);
        }

        public DataRow AddInternalProjectStatusRow(long ID, string Caption)
        {
            DataRow tR = NewRow();
            tR[ColumnID] = ID;
            tR[ColumnCaption] = Caption;

            Rows.Add(tR);
            Save(tR);

            return tR;
        }
    }

    internal class tbl_projectsExtension : TelriNoTable
    {
        #region Properties

        private const string tableName = "tbl_projectsExtension";

        #endregion
        #region Spalten

        public const string ColumnID = "ID";
        public const string ColumnProjectID = "Project_ID";
        public const string ColumnValue = "Value";
        public const string ColumnStatus_ID = "Status_ID";

        #endregion Spalten

        /// <summary>
        /// Field initializers run before the base constructor, so the project status table and its
        /// default row exist before this table loads.
        /// </summary>
        tbl_projectStatus Status = new tbl_projectStatus(true);

        public tbl_projectsExtension()
            : base(tableName, true, ColumnID)
        {
        }

        public DataRow ProjectExtensionRow(long ProjectID)
        {
            // ProjectID -1 gets a detached placeholder row that is never added to Rows.
            if (ProjectID == -1)
            {
                return DummyRow;
            }

            DataRow[] bTemp = FindByColumn(ColumnProjectID, ProjectID);

            if (bTemp != null && bTemp.Count() > 0)
            {
                return bTemp[0];
            }
            else
            {
                // When the project has no row yet, a new row with value 0 and the default status
                // is added to Rows and returned. Unlike AddprojectExtensionRow, it does not call
                // Save.
                DataRow tR = NewRow();
                tR[ColumnProjectID] = ProjectID;
                tR[ColumnValue] = 0;
                tR[ColumnStatus_ID] = Status.DefaultStatusID;

                Rows.Add(tR);

                return tR;
            }
        }

        /// <summary>
        /// Each read builds a new detached row, so two reads return different objects.
        /// </summary>
        public DataRow DummyRow
        {
            get
            {
                DataRow tR = NewRow();
                tR[ColumnProjectID] = -1;
                tR[ColumnValue] = 0;
                tR[ColumnStatus_ID] = Status.DefaultStatusID;
                return tR;
            }
        }

        public DataRow AddprojectExtensionRow(long ProjectID, double Value, long StatusID)
        {
            DataRow tR = NewRow();
            tR[ColumnProjectID] = ProjectID;
            tR[ColumnValue] = Value;
            tR[ColumnStatus_ID] = StatusID;

            Rows.Add(tR);
            Save(tR);

            return tR;
        }
    }

    internal class tbl_projectStatus : TelriNoTable
    {
        #region Properties

        private const string tableName = "tbl_projectStatus";

        #endregion
        #region Spalten

        public const string ColumnID = "ID";
        public const string ColumnCaption = "Caption";
        public const string ColumnDescription = "Description";
        public const string ColumnInternalStatusID = "InternalStatus_ID";

        #endregion Spalten
        #region Statics

        public long DefaultStatusID;

        #endregion Statics



        public tbl_projectStatus(bool IsInsertingDefaults = false)
            : base(tableName, true, ColumnID)
        {
            // Defaults are inserted only into an empty table. The internal status table is created
            // with defaults first so that the ID of its Active status is available for the new
            // row.
            if (IsInsertingDefaults && Rows.Count < 1)
            {
                tbl_internalProjectStatus InternaleStatus = new tbl_internalProjectStatus(IsInsertingDefaults);

                AddprojectStatusRow("Aktiv", "Dieses Projekt wird von telriNo mit den internen Projektstatus \"Aktiv\" behandelt.", InternaleStatus.Active.ID);
            }

            // The ID of the first row becomes the default status, so the table must hold at least
            // one row at this point.
            DefaultStatusID = (long)Rows[0][ColumnID];
        }

        #region Methoden

        public DataRow AddprojectStatusRow(string Caption, string Description, long StatusID)
        {
            DataRow tR = NewRow();
            tR[ColumnCaption] = Caption;
            tR[ColumnDescription] = Description;
            tR[ColumnInternalStatusID] = StatusID;

            Rows.Add(tR);
            Save(tR);

            return tR;
        }

        #endregion Methoden
    }

    #endregion Tabellen
}
