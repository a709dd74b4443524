/*
 * Wraps one function, identified by FBlockID, InstID and FunctionID, so it can be shown and
 * supervised as a grid row. Its identity comes either from an IFunctionShadow or from serialized
 * data, which holds only the three IDs and the supervise flag; a shadow must be attached with
 * SetFunctionShadow before any row can be built. Reading GridRow builds a fresh top-level row from
 * the shadow's parameter list, and adds a nested grid of parameter rows when there is more than
 * one parameter. MarkForUpdate followed by Update refreshes that row in place, walking the
 * parameter list in the same depth-first order used to build it. Supervision changes, from the
 * property or from the row's check box, go to the shared ShadowService.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Text;
using Divelements.SandGrid;
using Vector.MOST;
using Vector.CANalyzer;
using Vector.CANalyzer.ExtendedSandGrid;
using Vector.CANalyzer.Serialization;
using Vector.CANalyzer.MOST.FBlockMonitor.Properties;

namespace Vector.CANalyzer.MOST.FBlockMonitor.GUIDataClasses
{
    /// <summary>
    /// GetObjectData writes only the three IDs and the supervise flag. The shadow, the row and the
    /// evaluable flag are not persisted, so a deserialized instance has none of them until a shadow
    /// is set.
    /// </summary>
    [Serializable]
    [Versionable(1, 0, 0)]
    public class GDCFunction : ISerializable
    {
        #region Variables (private)
        /// <summary>
        /// Upper bound passed as the third argument of GetParamList, both when building the row and
        /// when refreshing it.
        /// </summary>
        const uint kMaxParams = 1000;

        /// <summary>
        /// The identity of the function. It is copied from the shadow whenever a non-null one is
        /// assigned, and both Equals overloads compare only these three values.
        /// </summary>
        uint mFBlockID;
        uint mInstID;
        uint mFunctionID;
        /// <summary>
        /// Requested supervision state. It is persisted under the key NotificationActive and
        /// mirrored in the row's check box when the row has one.
        /// </summary>
        bool mSupervise;
        /// <summary>
        /// Decides whether the row gets a supervise check box (evaluable) or an empty cell and an
        /// italic font (not evaluable). It stays false after deserialization until a shadow is set.
        /// </summary>
        bool mIsEvaluableProperty;

        /// <summary>
        /// Owned by this instance: CleanupFunctionShadow disposes it, and SetFunctionShadow
        /// disposes the previous one before storing the new one. While it is null, no row is built
        /// or refreshed.
        /// </summary>
        IFunctionShadow mFunctionShadow;
        /// <summary>
        /// The last row built by CreateGridRow. It is replaced on every read of GridRow, and Update
        /// refreshes whichever row was built last.
        /// </summary>
        GridRow mGridRow;

        /// <summary>
        /// Parameter count seen at the last build or refresh. When the count differs, UpdateGridRow
        /// discards and rebuilds the nested grid.
        /// </summary>
        int mParamListLength;

        /// <summary>
        /// Set by MarkForUpdate and cleared by Update, so several marks between two Update calls
        /// lead to a single refresh.
        /// </summary>
        bool mMarkedForUpdate;
        #endregion

        #region Contructors
        /// <summary>
        /// A null shadow leaves the IDs at zero, the function not evaluable and supervision off.
        /// SetFunctionShadow can attach a shadow later.
        /// </summary>
        public GDCFunction(IFunctionShadow functionShadow)
        {
            mFunctionShadow = functionShadow;
            if (mFunctionShadow != null)
            {
                mFBlockID = mFunctionShadow.FBlockID;
                mInstID = mFunctionShadow.InstID;
                mFunctionID = mFunctionShadow.FunctionID;

                mIsEvaluableProperty = mFunctionShadow.IsEvaluableProperty;
            }
        }
        #endregion

        #region Constructors (serialization)
        public GDCFunction(SerializationInfo info, StreamingContext context)
        {
            // The version entry is read first. The 1.0.0 fields are read only when the stored
            // version is at least 1.0.0; otherwise every field keeps its default and the shadow
            // stays null.
            SerializationVersion version = (SerializationVersion)info.GetValue("SerializationVersion", typeof(Vector.CANalyzer.Serialization.SerializationVersion));
            // Version 1.0.0
            if (version.IsGreaterOrEqualTo(1,0,0))
            {
                mFBlockID = info.GetUInt32("FBlockID");
                mInstID = info.GetUInt32("InstID");
                mFunctionID = info.GetUInt32("FunctionID");
                // The supervise flag is stored under NotificationActive, the same key
                // GetObjectData writes.
                mSupervise = info.GetBoolean("NotificationActive");
            }
        }

        /// <summary>
        /// Writes the same keys the deserializing constructor reads. Renaming a key on one side
        /// breaks reading on the other.
        /// </summary>
        public void GetObjectData (SerializationInfo info, StreamingContext context)
        {
            // Version 1.0.0
            info.AddValue("FBlockID", mFBlockID);
            info.AddValue("InstID", mInstID);
            info.AddValue("FunctionID", mFunctionID);
            info.AddValue("NotificationActive", mSupervise);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the FBlockID (Immutable)
        /// </summary>
        public uint FBlockID
        {
            get { return mFBlockID; }
        }

        /// <summary>
        /// Returns the InstID (Immutable)
        /// </summary>
        public uint InstID
        {
            get { return mInstID; }
        }

        /// <summary>
        /// Returns the FunctionID (Immutable)
        /// </summary>
        public uint FunctionID
        {
            get { return mFunctionID; }
        }

        /// <summary>
        /// Returns the FunctionShadow
        /// </summary>
        public IFunctionShadow FunctionShadow
        {
            get { return mFunctionShadow; }
        }

        /// <summary>
        /// Returns the GridRow
        /// </summary>
        public GridRow GridRow
        {
            get 
            {
                // Every read with a shadow set builds a new GridRow and attaches handlers to its
                // new cells, so callers should keep the returned row instead of reading the
                // property repeatedly. Without a shadow, the previous row (or null) is returned.
                CreateGridRow();
                return mGridRow;
            }
        }

        /// <summary>
        /// The setter does not compare with the old value. Each assignment writes the check box, if
        /// there is one, and sends the supervision request again through PerformeSupervise.
        /// </summary>
        public bool Supervise
        {
            get { return mSupervise; }
            set
            {
                mSupervise = value;
                // Non-evaluable functions have a plain cell at this index, hence the type check
                // before the cast.
                if (mGridRow != null &&
                    mGridRow.Cells[MainWindow.PVC_Supervise] is GridCheckBoxCell)
                {
                    ((GridCheckBoxCell)mGridRow.Cells[MainWindow.PVC_Supervise]).Value = value;
                }
                PerformeSupervise();
            }
        }

        /// <summary>
        /// Returns a value indicating if this function is an evaluable property.
        /// </summary>
        public bool IsEvaluableProperty
        {
            get { return mIsEvaluableProperty; }
        }

        /// <summary>
        /// Returns the hint message for the status line of the MainWindow.
        /// </summary>
        public string StatusBarHintText
        {
            get
            {
                // Example: FBlockID 0x22, InstID 1 and FunctionID 0x101 give the prefix
                // "(22.01.101) ". X2 and X3 set minimum widths only; larger values print in full.
                string text = "(" + mFBlockID.ToString("X2") + "." + mInstID.ToString("X2") + "." + mFunctionID.ToString("X3") + ") ";
                string fBlockName = Helpers.GetFBlockNameOnly(mFBlockID);
                string functionName = Helpers.GetFunctionNameOnly(mFBlockID, mInstID, mFunctionID);
                // Each name lookup that returns an empty string is replaced by its resource text,
                // while the instance is always shown in hex.
                text +=
                ((fBlockName.Length > 0) ? fBlockName : Resources.FBlockID) + "." +
                mInstID.ToString("X2") + "." +
                ((functionName.Length > 0) ? functionName : Resources.FunctionID);
                return text;
            }
        }
        #endregion

        #region Methods (public)
        /// <summary>
        /// After this call GridRow returns the old row without rebuilding it, and Update does
        /// nothing, until a new shadow is set.
        /// </summary>
        public void CleanupFunctionShadow()
        {
            if (mFunctionShadow != null)
            {
                mFunctionShadow.Dispose();
                mFunctionShadow = null;
            }
        }

        /// <summary>
        /// The previous shadow is disposed first. A null argument detaches the shadow but leaves
        /// the IDs and the evaluable flag as they were.
        /// </summary>
        public void SetFunctionShadow(IFunctionShadow functionShadow)
        {
            this.CleanupFunctionShadow();

            mFunctionShadow = functionShadow;
            if (mFunctionShadow != null)
            {
                mFBlockID = mFunctionShadow.FBlockID;
                mInstID = mFunctionShadow.InstID;
                mFunctionID = mFunctionShadow.FunctionID;

                mIsEvaluableProperty = mFunctionShadow.IsEvaluableProperty;
            }
        }

        /// <summary>
        /// Compares this instance of a GDCFunction with the specified FBlockID, InstID and FunctionID.
        /// </summary>
        /// <param name="fblockID">The FBlockID to compare this instance with.</param>
        /// <param name="instID">The InstID to compare this instance with.</param>
        /// <param name="functinoID">The FunctionID to compare this instance with.</param>
        public bool Equals(uint fblockID, uint instID, uint functinoID)
        {
            // Matches on all three IDs only; the shadow and the supervise flag play no part.
            if (mFBlockID == fblockID && mInstID == instID && mFunctionID == functinoID)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Compares this instance of a GDCFunction with the passed one.
        /// </summary>
        /// <param name="other">An object to compare this instance with.</param>
        public bool Equals(GDCFunction other)
        {
            // A null argument gives false instead of throwing.
            if ( other == null )
                return false;

            return Equals(other.FBlockID, other.InstID, other.FunctionID);
        }

        public void MarkForUpdate()
        {
            mMarkedForUpdate = true;
        }

        /// <summary>
        /// The mark is cleared before the refresh, so a mark set while UpdateGridRow runs survives
        /// until the next Update.
        /// </summary>
        public void Update()
        {
            if (!mMarkedForUpdate)
                return;

            mMarkedForUpdate = false;

            // Update the GridRow
            UpdateGridRow();
        }

        /// <summary>
        /// Updates all properties that may affect the inner(nested) grid.
        /// </summary>
        public void Update_NestedGridColumnProperties()
        {
            // If we have a nested grid
            if (mGridRow == null ||
                mGridRow.NestedRows == null ||
                mGridRow.NestedRows.Count < 1 ||
                ((bool)mGridRow.NestedRows[0].Tag) == false)
                return;

            // The check above guarantees that the first nested row was made by CreateNestedGrid:
            // that is the only place that tags a row true and places it there. This makes the cast
            // to NestedGridRow hold.
            InnerGrid nestedGrid = ((NestedGridRow)mGridRow.NestedRows[0]).NestedGrid;
            List<GDCColumnConfig> colConfigs = Core.Instance.ColumnConfigs;
            // The supervise, get, state, FBlock and timestamp columns are always hidden in the
            // nested grid. The other columns follow the user's column configuration at the same
            // index, which relies on the nested columns being in the same order as the outer row's
            // cells.
            foreach (GridColumn c in nestedGrid.Columns)
            {
                // Common options for all columns
                if (c.Index == MainWindow.PVC_Supervise ||
                    c.Index == MainWindow.PVC_Get ||
                    c.Index == MainWindow.PVC_State ||
                    c.Index == MainWindow.PVC_FBlock ||
                    c.Index == MainWindow.PVC_TimeStamp)
                    c.Visible = false;
                else
                    c.Visible = colConfigs[c.Index].Visible;

                // Options for all columns
                c.Width = NestedGridColumnWidth(c.Index);
            }
        }

        /// <summary>
        /// Updates the GridRow according to the send state
        /// </summary>
        public void Update_SendState()
        {
            if (mGridRow == null)
                return;

            // The cell count is checked before indexing because CreateGridRow calls this method
            // when only the first two cells exist.
            if (mGridRow.Cells.Count > MainWindow.PVC_Supervise &&
                mGridRow.Cells[MainWindow.PVC_Supervise] is GridCheckBoxCell)
            {
                GridCheckBoxCell cell = (GridCheckBoxCell)mGridRow.Cells[MainWindow.PVC_Supervise];
                // The check box can be toggled only when messages can be sent. The Get button also
                // needs a running measurement.
                cell.Enabled = Core.Instance.CanSendMessages;
            }
            if (mGridRow.Cells.Count > MainWindow.PVC_Get &&
                mGridRow.Cells[MainWindow.PVC_Get] is GridButtonCell)
            {
                GridButtonCell cell = (GridButtonCell)mGridRow.Cells[MainWindow.PVC_Get];
                cell.Enabled = Core.Instance.CanSendMessages && Core.Instance.MeasurementIsRunning;
            }
        }

        /// <summary>
        /// In any measurement phase other than Init or Running, the flag stays in mSupervise and no
        /// request is sent.
        /// </summary>
        public void PerformeSupervise()
        {
            // Ignore supervisions while we are not ready .. (Measurement not running, shadow service is dead etc.)
            if (Core.Instance.MeasurementPhase != MeasurementPhase.Init &&
                Core.Instance.MeasurementPhase != MeasurementPhase.Running)
                    return;

            // SuperviseProperty
            Core.Instance.ShadowService.SuperviseProperty(mSupervise, mFBlockID, mInstID, mFunctionID);

            // SuperviseFBlock
            // Either we supervise or no other function is supervised. IF SO, supervise this block.
            // else unsuperv..
            if (mSupervise ||
                Core.Instance.FunctionCache.NumberOfSupervisedFunctions(mFBlockID, mInstID) == 0)
            {
                // Supervising a function always supervises its block as well. Unsupervising
                // reaches the block only when the cache reports 0 supervised functions for this
                // FBlockID and InstID; for example, with another function of the block still
                // supervised, the block is left alone.
                Core.Instance.ShadowService.SuperviseFBlock(mSupervise, mFBlockID, mInstID);
            }
        }

        /// <summary>
        /// Checks if this instance of GDCFunctino is a member of any user view other than the
        /// selected one.
        /// </summary>
        public bool IsContainedInOtherUserViewThanSelected()
        {
            // Views are compared by reference. Without a main window or a selected view, every
            // view counts as other.
            foreach (GDCUserView view in Core.Instance.UserViews)
            {
                // Don't compare to selected user view
                if (Core.Instance.MainWindow == null ||
                    Core.Instance.MainWindow.UserViews_SelectedView == null ||
                    view != Core.Instance.MainWindow.UserViews_SelectedView)
                {
                    foreach (GDCFunction function in view.FunctionList)
                    {
                        // Matching uses the IDs rather than object identity, so a separate
                        // GDCFunction object with the same three IDs counts as contained.
                        if( Equals( function.FBlockID, function.InstID, function.FunctionID ) )
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if a function is contained in any user view.
        /// </summary>
        public bool IsContainedInAnyUserView()
        {
            // Also compares by IDs, and includes the selected view, unlike
            // IsContainedInOtherUserViewThanSelected.
            foreach (GDCUserView view in Core.Instance.UserViews)
            {
                foreach (GDCFunction function in view.FunctionList)
                {
                    if (Equals(function.FBlockID, function.InstID, function.FunctionID))
                        return true;
                }
            }
            return false;
        }
        #endregion

        #region Methods (private, helper)
        /// <summary>
        /// Returns the widht of the column 'col' in the nested grid.
        /// </summary>
        private int NestedGridColumnWidth(int col)
        {
            if (col < 0 || col > MainWindow.PVC_Count)
                throw new IndexOutOfRangeException();

            // Example: a function column configured 200 pixels wide gets 179 in the nested grid.
            if (col == MainWindow.PVC_Function)
            {
                // Compensate the size of the nested grid's tree buttons (21)
                return Core.Instance.ColumnConfigs[col].Width - 21;
            }
            else
                return Core.Instance.ColumnConfigs[col].Width;
        }

        /// <summary>
        /// Builds a new row and adds cells strictly in column order, because each cell is read back
        /// by its PVC_ index right after being added. The previous row's Expanded state is carried
        /// over; event handlers are attached only to the new cells.
        /// </summary>
        private void CreateGridRow()
        {
            // Without a shadow the previous row, or null, stays in place.
            if (mFunctionShadow == null)
                return;

            // Cache some function properties that would be otherwise called
            // several times unnecessary.
            bool isEvaluableProperty = IsEvaluableProperty;
            
            uint maxParams = 0;
            List<IParamShadow> paramList = null;
            // maxParams is passed by value and stays 0, so the timestamp shown later is the one at
            // history index 0. GetParamList fills paramList through ref.
            mFunctionShadow.GetParamList ( maxParams, ref paramList, kMaxParams );
            // The stored count lets UpdateGridRow detect when the number of parameters changes.
            mParamListLength = paramList.Count;
            
            // Get the FCAT node attribute that tells us the type
            int paramType = 0;
            GetAttrInt(mFunctionShadow.FCatNode, FCatAttr.FCAT_ATTR_TYPE, out paramType);

            // Cache the GridRow.Expanded property as the mFunctionShadow.ParamList
            // property has to been excuted twice times on an expanded row than on a
            // non-expanded row
            bool expanded = false;
            // Carrying Expanded over keeps an opened row open after the rebuild.
            if (mGridRow != null)
                expanded = mGridRow.Expanded;

            mGridRow = new GridRow();
            mGridRow.Expanded = expanded;
            mGridRow.Tag = this;

            // The italic font marks a function that is not an evaluable property.
            if ( !isEvaluableProperty )
                mGridRow.Font = new Font(Core.Instance.Font, FontStyle.Italic);

            // Row height is the font height plus 6 pixels. Sub-parameter rows use the same height.
            mGridRow.Height = Core.Instance.Font.Height + 6;

            if (isEvaluableProperty)
            {
                // The check box starts from mSupervise, and toggling it reaches PerformeSupervise
                // through Supervise_CheckedChanged.
                mGridRow.Cells.Add(new GridCheckBoxCell());
                GridCheckBoxCell checkBoxCell = (GridCheckBoxCell)mGridRow.Cells[MainWindow.PVC_Supervise];
                checkBoxCell.Value = mSupervise;
                checkBoxCell.CheckedChanged += new EventHandler(Supervise_CheckedChanged);
            }
            else
            {
                mGridRow.Cells.Add(new GridExtendedCell());
                mGridRow.Cells[MainWindow.PVC_Supervise].Text = "";
            }

            
            // Functions whose values cannot be requested get an empty cell instead of a Get
            // button; Update_SendState's type check then skips that cell.
            if (mFunctionShadow.CanRequestParamValues)
            {
                GridButtonCell buttonCell = new GridButtonCell();
                mGridRow.Cells.Add(buttonCell);
                buttonCell.Text = "Get";
                buttonCell.Click += new EventHandler(Get_Click);
            }
            else
            {
                mGridRow.Cells.Add(new GridExtendedCell());
                mGridRow.Cells[MainWindow.PVC_Get].Text = "";
            }

            // Runs once the supervise and get cells exist, so their enabled state is correct as
            // soon as the row is built.
            Update_SendState();

            // FunctionState
            mGridRow.Cells.Add(new GridExtendedCell());
            GridExtendedCell functionStateCell = (GridExtendedCell)mGridRow.Cells[MainWindow.PVC_State];
            functionStateCell.Text = "";
            // SetFunctionState puts the state bitmap into the cell added just above, so that cell
            // must exist before the call.
            SetFunctionState();


            // FBlock
            mGridRow.Cells.Add(new GridExtendedCell());
            mGridRow.Cells[MainWindow.PVC_FBlock].Text =
                Helpers.GetFBlockName(mFBlockID) + "." +
                mInstID.ToString("X2");

            // Function
            mGridRow.Cells.Add(new GridExtendedCell());
            mGridRow.Cells[MainWindow.PVC_Function].Text =
                Helpers.GetFunctionName(mFBlockID, mInstID, mFunctionID);

            // FktGenPropType, Value, Unit, RawValue
            mGridRow.Cells.Add(new GridExtendedCell()); // making room for the column in the nested grid
            mGridRow.Cells.Add(new GridExtendedCell()); // making room for the column in the nested grid
            mGridRow.Cells.Add(new GridExtendedCell()); // making room for the column in the nested grid
            mGridRow.Cells.Add(new GridExtendedCell()); // making room for the column in the nested grid

            // The four cells added above reserve the class/type, value, unit and raw value
            // columns. Only the class text is set here; the other three are filled below according
            // to the parameter count.
            mGridRow.Cells[MainWindow.PVC_FktClassPropType].Text =
                Helpers.GetFunctionClass(mFBlockID, mInstID, mFunctionID);

            // Timestamp (making room for the column in the nested grid)
            mGridRow.Cells.Add(new GridExtendedCell());
            // Uses history index 0, since maxParams is still 0.
            mGridRow.Cells[MainWindow.PVC_TimeStamp].Text = GetTimeStampString(maxParams).ToString();

            // With no parameters, all three value cells are empty and no nested grid is created.
            if (paramList.Count == 0)
            {
                mGridRow.Cells[MainWindow.PVC_Value].Text = "";
                mGridRow.Cells[MainWindow.PVC_Unit].Text = "";
                mGridRow.Cells[MainWindow.PVC_RawValue].Text = "";
            }
            else if (paramList.Count == 1)
            {
                // A single parameter is shown inline in the main row, with no nested grid. All
                // cells already exist, so the early return on an unreadable type still leaves a
                // complete row, with question marks in the value and unit cells.
                paramType = 0;
                if (!GetAttrInt( paramList[0].FCatNode, FCatAttr.FCAT_ATTR_PARAMTYPE, out paramType))
                {
                    SetFCatNodeErrorValues(mGridRow, paramList[0]);
                    return;
                }
                // An array shows its element count, taken from ValueInt, instead of a value.
                if (paramType == (int)ParameterType.PARAMTYPE_ARRAY)
                {
                    mGridRow.Cells[MainWindow.PVC_Value].Text = paramList[0].ValueInt + " " + Resources.Function_Elements;
                    mGridRow.Cells[MainWindow.PVC_Unit].Text = "";
                    mGridRow.Cells[MainWindow.PVC_RawValue].Text = "";
                }
                else
                {
                    mGridRow.Cells[MainWindow.PVC_Value].Text = GetValue(paramList[0], (ParameterType)paramType);
                    mGridRow.Cells[MainWindow.PVC_Unit].Text = GetUnit(paramList[0], (ParameterType)paramType);
                    mGridRow.Cells[MainWindow.PVC_RawValue].Text = GetRawValue(paramList[0], (ParameterType)paramType);
                }
            }
            else
            {
                // With several parameters, the first entry's type decides the summary shown in the
                // main row, and the full list goes into a nested grid. If that type cannot be
                // read, the method returns before a nested grid is created.
                paramType = 0;
                if (!GetAttrInt(paramList[0].FCatNode, FCatAttr.FCAT_ATTR_PARAMTYPE, out paramType))
                {
                    SetFCatNodeErrorValues(mGridRow, paramList[0]);
                    return;
                }
                if (paramType == (int)ParameterType.PARAMTYPE_ARRAY)
                {
                    mGridRow.Cells[MainWindow.PVC_Value].Text = paramList[0].ValueInt + " Elements";
                }
                else if (paramType == (int)ParameterType.PARAMTYPE_STRUCT)
                {
                    // Structs and unions show their bytes folded into one unsigned number; other
                    // non-array types leave the value empty.
                    mGridRow.Cells[MainWindow.PVC_Value].Text = GetValue(paramList[0], ParameterType.PARAMTYPE_STRUCT);
                }
                else if (paramType == (int)ParameterType.PARAMTYPE_UNION)
                {
                    mGridRow.Cells[MainWindow.PVC_Value].Text = GetValue(paramList[0], ParameterType.PARAMTYPE_UNION);
                }
                else
                {
                    mGridRow.Cells[MainWindow.PVC_Value].Text = "";
                }

                mGridRow.Cells[MainWindow.PVC_Unit].Text = "";

                if (paramType == (int)ParameterType.PARAMTYPE_STRUCT)
                {
                    mGridRow.Cells[MainWindow.PVC_RawValue].Text = GetRawValue(paramList[0], ParameterType.PARAMTYPE_STRUCT);
                }
                else if (paramType == (int)ParameterType.PARAMTYPE_UNION)
                {
                    mGridRow.Cells[MainWindow.PVC_RawValue].Text = GetRawValue(paramList[0], ParameterType.PARAMTYPE_UNION);
                }
                else
                {
                    mGridRow.Cells[MainWindow.PVC_RawValue].Text = "";

                }

                // mGridRow must already be the new row here, because CreateNestedGrid calls
                // Update_NestedGridColumnProperties, which reads mGridRow.
                CreateNestedGrid(mGridRow, paramList);
            }
        }


        /// <summary>
        /// Refreshes the existing row in place, keeping its cells, handlers and nested rows. The
        /// summary logic for zero, one and several parameters matches CreateGridRow's.
        /// </summary>
        private void UpdateGridRow()
        {
            if (mFunctionShadow == null || mGridRow == null)
                return;

            uint maxParams = 0;
            List<IParamShadow> paramList = null;
            mFunctionShadow.GetParamList(maxParams, ref paramList, kMaxParams);

            bool isInit = false;

            // If the number of params has changed (e.g. after SetTimerFormat), we need to recreate the
            // nested grid.
            if (mParamListLength != paramList.Count)
            {
                mParamListLength = paramList.Count;
                mGridRow.NestedRows.Clear();
                isInit = true;
            }

            // Brings the check box back in line with mSupervise, which the setter or a
            // deserialized value may have changed.
            if (mGridRow.Cells[MainWindow.PVC_Supervise] is GridCheckBoxCell)
            {
                ((GridCheckBoxCell)mGridRow.Cells[MainWindow.PVC_Supervise]).Value = mSupervise;
            }

            Update_SendState();
            SetFunctionState();

            // Timestamp at history index 0, as in CreateGridRow.
            mGridRow.Cells[MainWindow.PVC_TimeStamp].Text = GetTimeStampString(maxParams);

            if (paramList.Count == 0)
            {
                mGridRow.Cells[MainWindow.PVC_Value].Text = "";
                mGridRow.Cells[MainWindow.PVC_Unit].Text = "";
                mGridRow.Cells[MainWindow.PVC_RawValue].Text = "";
            }
            else if (paramList.Count == 1)
            {
                int paramType = 0;
                // An unreadable type ends the refresh here, so the nested parameter rows keep
                // their old values.
                if (!GetAttrInt( paramList[0].FCatNode, FCatAttr.FCAT_ATTR_PARAMTYPE, out paramType))
                {
                    SetFCatNodeErrorValues(mGridRow, paramList[0]);
                    return;
                }
                if (paramType == (int)ParameterType.PARAMTYPE_ARRAY)
                {
                    mGridRow.Cells[MainWindow.PVC_Value].Text = paramList[0].ValueInt + " Elements";
                    mGridRow.Cells[MainWindow.PVC_Unit].Text = "";
                    mGridRow.Cells[MainWindow.PVC_RawValue].Text = "";
                }
                else
                {
                    mGridRow.Cells[MainWindow.PVC_Value].Text = GetValue(paramList[0], (ParameterType)paramType);
                    mGridRow.Cells[MainWindow.PVC_Unit].Text = GetUnit(paramList[0], (ParameterType)paramType);
                    mGridRow.Cells[MainWindow.PVC_RawValue].Text = GetRawValue(paramList[0], (ParameterType)paramType);
                }
            }
            else
            {
                int paramType = 0;
                if (!GetAttrInt(paramList[0].FCatNode, FCatAttr.FCAT_ATTR_PARAMTYPE, out paramType))
                {
                    SetFCatNodeErrorValues(mGridRow, paramList[0]);
                    return;
                }
                if (paramType == (int)ParameterType.PARAMTYPE_ARRAY)
                {
                    mGridRow.Cells[MainWindow.PVC_Value].Text = paramList[0].ValueInt + " " + Resources.Function_Elements;
                }
                else if (paramType == (int)ParameterType.PARAMTYPE_STRUCT)
                {
                    mGridRow.Cells[MainWindow.PVC_Value].Text = GetValue(paramList[0], ParameterType.PARAMTYPE_STRUCT);
                }
                else if (paramType == (int)ParameterType.PARAMTYPE_UNION)
                {
                    mGridRow.Cells[MainWindow.PVC_Value].Text = GetValue(paramList[0], ParameterType.PARAMTYPE_UNION);
                }
                else
                {
                    mGridRow.Cells[MainWindow.PVC_Value].Text = "";
                }

                mGridRow.Cells[MainWindow.PVC_Unit].Text = "";

                if (paramType == (int)ParameterType.PARAMTYPE_STRUCT)
                {
                    mGridRow.Cells[MainWindow.PVC_RawValue].Text = GetRawValue(paramList[0], ParameterType.PARAMTYPE_STRUCT);
                }
                else if (paramType == (int)ParameterType.PARAMTYPE_UNION)
                {
                    mGridRow.Cells[MainWindow.PVC_RawValue].Text = GetRawValue(paramList[0], ParameterType.PARAMTYPE_UNION);
                }
                else
                {
                    mGridRow.Cells[MainWindow.PVC_RawValue].Text = "";

                }
            }
            // Without a count change, nested rows are updated in place, starting at index 0 and
            // following the order in which CreateSubParamRows consumed the list. With 0 or 1
            // parameter there are no nested rows, so the walk does nothing.
            if (!isInit)
            {
                int paramIndex = 0;
                UpdateSubParamRows(mGridRow.NestedRows, paramList, ref paramIndex);
            }
            else if (paramList.Count > 1)
                CreateNestedGrid(mGridRow, paramList);
        }

        /// <summary>
        /// Handler of the Get button. It only triggers the request and does not refresh the row.
        /// </summary>
        private void Get_Click(Object sender, EventArgs e)
        {
            mFunctionShadow.RequestParamValues();
        }

        /// <summary>
        /// Reads the new check state back from the cell and forwards it. Unlike the Supervise
        /// setter, it does not write the cell.
        /// </summary>
        private void Supervise_CheckedChanged(Object sender, EventArgs e)
        {
            if (mGridRow.Cells[MainWindow.PVC_Supervise] is GridCheckBoxCell)
            {
                mSupervise = ((GridCheckBoxCell)mGridRow.Cells[MainWindow.PVC_Supervise]).Value;
                PerformeSupervise();
            }
        }

        private void SetFunctionState()
        {
            // Both row builders add a GridExtendedCell at PVC_State, so this cast holds for rows
            // they built.
            GridExtendedCell gridStateCell = (GridExtendedCell)mGridRow.Cells[MainWindow.PVC_State];
            gridStateCell.Image = Core.Instance.GetFunctionStateBitmap(mFunctionShadow.FunctionState);
        }

        /// <summary>
        /// Adds one NestedGridRow whose inner grid has ten columns in the same order as the outer
        /// row's ten cells, so the PVC_ indexes address matching data in both.
        /// </summary>
        private void CreateNestedGrid(GridRow parentRow, List<IParamShadow> paramList)
        {
            NestedGridRow nestedGridRow = new NestedGridRow();
            nestedGridRow.Tag = true;
            // Tag true tells update code that this is a nested grid row; parameter rows carry
            // false. Update_NestedGridColumnProperties looks only at NestedRows[0], and both
            // callers pass a parent with no nested rows yet.
            parentRow.NestedRows.Add(nestedGridRow);

            InnerGrid nestedGrid = nestedGridRow.NestedGrid;
            nestedGrid.Columns.Add(new GridCheckBoxColumn());
            nestedGrid.Columns.Add(new GridButtonColumn());
            nestedGrid.Columns.Add(new GridExtendedColumn());
            nestedGrid.Columns.Add(new GridExtendedColumn());
            nestedGrid.Columns.Add(new GridExtendedColumn(Resources.GridCol_ParameterName));
            nestedGrid.Columns.Add(new GridExtendedColumn(Resources.GridCol_Value));
            nestedGrid.Columns.Add(new GridExtendedColumn(Resources.GridCol_Unit));
            nestedGrid.Columns.Add(new GridExtendedColumn(Resources.GridCol_RawValue));
            nestedGrid.Columns.Add(new GridExtendedColumn(Resources.GridCol_ParameterType));
            nestedGrid.Columns.Add(new GridExtendedColumn());
            nestedGrid.ShowTreeButtons = true;
            nestedGrid.ShowTreeLines = true;
            // The tree buttons sit in the function column, which holds parameter names;
            // NestedGridColumnWidth narrows this column by 21 to make room for them.
            nestedGrid.PrimaryColumn = nestedGrid.Columns[MainWindow.PVC_Function];
            nestedGrid.ShowRowHeaders = false;
            nestedGrid.GridLines = GridLinesDisplayType.Both;
            nestedGrid.RowHighlightType = RowHighlightType.Native;
            nestedGrid.LiveResize = true;
            foreach (GridColumn gridColumn in nestedGrid.Columns)
            {
                gridColumn.Clickable = false;
                gridColumn.AllowReorder = false;
                gridColumn.AllowWrap = false;
                // Minimum width comes from the column configuration at the same index.
                gridColumn.MinimumWidth = Core.Instance.ColumnConfigs[gridColumn.Index].MinWidth;
                gridColumn.ResizeBehavior = ElementResizeBehavior.Interactive;
                gridColumn.AllowReorder = false;
            }

            // Apply column properties to proper columns that exist only in the nested grid
            // but not in the 'normal' grid.
            this.Update_NestedGridColumnProperties();

            // Rows are built after the column setup, with paramIndex starting at 0 so the whole
            // list is consumed depth-first.
            int paramIndex = 0;
            CreateSubParamRows(nestedGrid.Rows, paramList, ref paramIndex);
            

            // A lone top-level parameter row is expanded at once, so the rows nested under it are
            // visible without a click.
            if (nestedGrid.Rows.Count == 1)
                nestedGrid.Rows[0].Expanded = true;
        }

        /// <summary>
        /// Consumes paramList from index and adds one row per entry while the level equals the
        /// level of the first entry. A deeper level recurses into the NestedRows of the last added
        /// row; a shallower level returns with index on that entry. Example with levels 1,2,2,1:
        /// rows A and D go into this collection, B and C go under A, and index ends at 4.
        /// </summary>
        private void CreateSubParamRows(GridRowCollection rowCollection, List<IParamShadow> paramList, ref int index)
        {
            // Check if the paramList is empty (this can happen for example, when
            // a timer function is reconfigured to a different format)
            if (index >= paramList.Count)
                return;

            int paramLevel = 0;
            // The first entry's level sets the level of this call. If it cannot be read, nothing
            // is built and index is not advanced.
            if (!GetAttrInt(paramList[index].FCatNode, FCatAttr.FCAT_ATTR_LEVEL, out paramLevel))
                return;

            GridRow lastRow = null;
            ParameterType paramType = ParameterType.PARAMTYPE_FLOAT;
            int intType = 0;
            while (index < paramList.Count)
            {
                int paramParentLevel = 0;
                // Entries whose level cannot be read are skipped and get no row.
                if (!GetAttrInt(paramList[index].FCatNode, FCatAttr.FCAT_ATTR_LEVEL, out paramParentLevel)) {index++; continue;}
                if (paramParentLevel > paramLevel)
                {
                    CreateSubParamRows(lastRow.NestedRows, paramList, ref index);
                    if (index >= paramList.Count)
                        return;
                    if (!GetAttrInt(paramList[index].FCatNode, FCatAttr.FCAT_ATTR_LEVEL, out paramParentLevel)) {index++; continue;}
                }
                
                // A shallower entry belongs to an outer call, which continues from this same
                // index.
                if (paramParentLevel < paramLevel)
                    return;

                // Entries whose type cannot be read also get no row but still advance index. In
                // that case lastRow keeps pointing at the previous row.
                if (index < paramList.Count && GetAttrInt(paramList[index].FCatNode, FCatAttr.FCAT_ATTR_PARAMTYPE, out intType))
                {
                    paramType = (ParameterType)intType;

                    lastRow = new GridRow();
                    lastRow.Cells.Add(new GridCheckBoxCell());
                    lastRow.Cells.Add(new GridButtonCell());
                    lastRow.Cells.Add(new GridExtendedCell());
                    lastRow.Cells.Add(new GridExtendedCell());
                    // The first four cells fall in columns the nested grid hides. The remaining
                    // cells give the name, value, unit, raw value and type.
                    lastRow.Cells.Add(new GridExtendedCell(GetParameterName(paramList[index])));
                    lastRow.Cells.Add(new GridExtendedCell(GetValue(paramList[index], paramType)));
                    lastRow.Cells.Add(new GridExtendedCell(GetUnit(paramList[index], paramType)));
                    lastRow.Cells.Add(new GridExtendedCell(GetRawValue(paramList[index], paramType)));
                    lastRow.Cells.Add(new GridExtendedCell(GetParameterType(paramList[index])));
                    rowCollection.Add(lastRow);
                    // Tag false marks a plain parameter row for UpdateSubParamRows.
                    lastRow.Tag = false;
                    lastRow.Height = Core.Instance.Font.Height + 6;
                }
                index++;
            }
        }

        /// <summary>
        /// Walks the existing rows in the same depth-first order CreateSubParamRows used, advancing
        /// index once per parameter row, so it stays aligned only while the list keeps the shape
        /// the rows were built from. Rows tagged true consume no index themselves; they pass their
        /// inner rows either to UpdateArray, when the entry at index is an array, or to this method
        /// again.
        /// </summary>
        private void UpdateSubParamRows(GridRowCollection rowCollection, List<IParamShadow> paramList, ref int index)
        {
            foreach (GridRow gridRow in rowCollection)
            {
                if ((bool)gridRow.Tag == false)
                {
                    int iParamType = 0;
                    if (!GetAttrInt(paramList[index].FCatNode, FCatAttr.FCAT_ATTR_PARAMTYPE, out iParamType))
                    {
                        // Marks this row with question marks and stops the whole walk, so later
                        // rows keep their old values.
                        SetFCatNodeErrorValues(gridRow, paramList[index]);
                        return;
                    }
                    gridRow.Cells[MainWindow.PVC_Value].Text = GetValue(paramList[index], (ParameterType)iParamType);
                    gridRow.Cells[MainWindow.PVC_Unit].Text = GetUnit(paramList[index], (ParameterType)iParamType);
                    gridRow.Cells[MainWindow.PVC_RawValue].Text = GetRawValue(paramList[index], (ParameterType)iParamType);
                    index++;
                    // A row's children follow it directly in the list, so they are updated next
                    // with the advanced index.
                    if (gridRow.NestedRows.Count > 0)
                        UpdateSubParamRows(gridRow.NestedRows, paramList, ref index);
                }
                else
                {
                    int iParamType = 0;
                    if (!GetAttrInt(paramList[index].FCatNode, FCatAttr.FCAT_ATTR_PARAMTYPE, out iParamType))
                    {
                        SetFCatNodeErrorValues(gridRow, paramList[index]);
                        return;
                    }

                    // Arrays go through UpdateArray, which can also grow or shrink the element
                    // rows.
                    if (iParamType == (int)ParameterType.PARAMTYPE_ARRAY)
                        UpdateArray(((NestedGridRow)gridRow).NestedGrid.Rows, paramList, ref index);
                    else
                        UpdateSubParamRows(((NestedGridRow)gridRow).NestedGrid.Rows, paramList, ref index);
                }
            }
        }

        /// <summary>
        /// Updates an array. This is used to optimise the behaviour of nested grids so that a new
        /// nested grid is created only when the number of elements is different.
        /// </summary>
        private void UpdateArray(GridRowCollection rowCollection, List<IParamShadow> paramList, ref int index)
        {
            // rowCollection[0] is the array's row. Its cells are refreshed from the array entry;
            // then the deeper entries that follow update existing element rows or append new ones,
            // and leftover element rows from currentRowIndex on are removed.
            if (rowCollection.Count == 0)
                return;

            // The array's own level; entries deeper than it are its elements.
            int paramLevel = 0;
            if (!GetAttrInt(paramList[index].FCatNode, FCatAttr.FCAT_ATTR_LEVEL, out paramLevel))
                return;

            rowCollection[0].Cells[MainWindow.PVC_Value].Text = GetValue(paramList[index], ParameterType.PARAMTYPE_ARRAY);
            rowCollection[0].Cells[MainWindow.PVC_Unit].Text = GetUnit(paramList[index], ParameterType.PARAMTYPE_ARRAY);
            rowCollection[0].Cells[MainWindow.PVC_RawValue].Text = GetRawValue(paramList[index], ParameterType.PARAMTYPE_ARRAY);
            index++;

            int paramParentLevel = 0;
            int currentRowIndex = 0;
            // An array that is the last entry has no element after it; its level stays 0, so the
            // loop is skipped and the rows below remove all its element rows.
            if (index < paramList.Count && !GetAttrInt(paramList[index].FCatNode, FCatAttr.FCAT_ATTR_LEVEL, out paramParentLevel))
                return;
            
            // Example: an array row with 3 childless element rows and a list that now holds 5
            // elements. The first pass updates the 3 rows and sets currentRowIndex to 3. The
            // second pass finds no row at index 3, so CreateSubParamRows appends the remaining 2,
            // and currentRowIndex becomes 5.
            while (paramParentLevel > paramLevel)
            {
                if (rowCollection[0].NestedRows.Count > currentRowIndex)
                {
                    this.UpdateSubParamRows(rowCollection[0].NestedRows, paramList, ref index);
                    currentRowIndex += rowCollection[0].NestedRows.Count;
                }
                else
                {
                    currentRowIndex -= rowCollection[0].NestedRows.Count;
                    this.CreateSubParamRows(rowCollection[0].NestedRows, paramList, ref index);
                    currentRowIndex += rowCollection[0].NestedRows.Count;
                }
                // Returning at the end of the list skips the removal loop below.
                if (index >= paramList.Count)
                    return;

                if (!GetAttrInt(paramList[index].FCatNode, FCatAttr.FCAT_ATTR_LEVEL, out paramParentLevel))
                    return;
            }

            // Remove unnecessary rows
            while (rowCollection[0].NestedRows.Count > currentRowIndex)
            {
                // Removal always happens at the same index because each removal shifts the later
                // rows down. Example: 5 rows with currentRowIndex 2 remove at index 2 three times.
                rowCollection[0].NestedRows.Remove(rowCollection[0].NestedRows[currentRowIndex]);
            }
        }

        /// <summary>
        /// Both the type and name attributes must be readable; otherwise the unknown-error text is
        /// returned. Example: name Speed with Index 3 gives "[3] Speed", while Index 0 shows the
        /// bare name.
        /// </summary>
        private string GetParameterName(IParamShadow paramShadow)
        {
            int paramType;
            if (!GetAttrInt(paramShadow.FCatNode, FCatAttr.FCAT_ATTR_PARAMTYPE, out paramType))
                return Resources.Error_Unknown;

            string name = String.Empty;

            if (!GetAttrString(paramShadow.FCatNode, FCatAttr.FCAT_ATTR_NAME, out name))
                return Resources.Error_Unknown;

            if (paramShadow.Index > 0)
                return "[" + paramShadow.Index.ToString() + "] " + name;
            else
                return name;
        }

        /// <summary>
        /// Shows the enum member name. A number with no matching member prints as the number
        /// itself.
        /// </summary>
        private string GetParameterType(IParamShadow paramShadow)
        {
            int paramType;
            if (!GetAttrInt(paramShadow.FCatNode, FCatAttr.FCAT_ATTR_PARAMTYPE, out paramType))
                return Resources.Error_Unknown;

            ParameterType type = (ParameterType) paramType;
            return type.ToString();
        }

        /// <summary>
        /// Returns an empty string for parameters that were not transmitted and for any type not
        /// handled below, including arrays.
        /// </summary>
        private string GetValue(IParamShadow paramShadow, ParameterType paramType)
        {
            // Is a value transmitted?
            if (!paramShadow.Transmitted)
                return string.Empty;

            switch (paramType)
            {
                case ParameterType.PARAMTYPE_FLOAT:
                {
                    int scale = 0;
                    GetAttrInt(paramShadow.FCatNode, FCatAttr.FCAT_ATTR_CONVSCALE, out scale);
                    // Example: ValueDouble 123 with scale -2 gives 1.23. A scale of 0, or an
                    // unreadable attribute, shows the double unchanged.
                    if (scale == 0)
                        return paramShadow.ValueDouble.ToString();
                    else
                    {
                        double physValue = paramShadow.ValueDouble * Math.Pow(10, scale);
                        return physValue.ToString();
                    }
                }
                case ParameterType.PARAMTYPE_UNSIGNED:
                {
                    int precision = 0;
                    GetAttrInt(paramShadow.FCatNode, FCatAttr.FCAT_ATTR_PRECISION, out precision);
                    // A precision above 48 gives an empty cell; otherwise the value is printed
                    // from its double form.
                    if (precision > 48)
                        return string.Empty;
                    return paramShadow.ValueDouble.ToString();
                }
                case ParameterType.PARAMTYPE_STRUCT:
                case ParameterType.PARAMTYPE_UNION:
                {
                    // Folds up to 8 bytes big-endian into one unsigned value; for example, bytes
                    // 01 02 give 258. An empty dump or one longer than 8 bytes gives an empty
                    // string.
                    byte[] byteArray = paramShadow.ValueDump;
                    if (byteArray.Length <= 0 || byteArray.Length > 8)
                        return string.Empty;
                    else
                    {
                        ulong value = 0;
                        for (int i = 0; i < byteArray.Length; i++)
                        {
                            value <<= 8;
                            value += byteArray[i];
                        }
                        return value.ToString();
                    }
                }
                case ParameterType.PARAMTYPE_ENUM:
                case ParameterType.PARAMTYPE_BOOLEAN:
                    // Enums and booleans use the shadow's own text form.
                    return paramShadow.ValueString;
                case ParameterType.PARAMTYPE_BITSET:
                case ParameterType.PARAMTYPE_STRING:
                    return Helpers.GetString(paramShadow);
                default:
                    return string.Empty;
            }
        }

        private string GetUnit(IParamShadow paramShadow, ParameterType paramType)
        {
            // Only float parameters have a unit, taken from the conversion unit attribute. A
            // missing attribute gives an empty string.
            if (paramType == ParameterType.PARAMTYPE_FLOAT)
            {
                string unit = String.Empty;
                if (!GetAttrString(paramShadow.FCatNode, FCatAttr.FCAT_ATTR_CONVUNIT, out unit))
                    unit = String.Empty;

                return unit;
            }
            else
                return String.Empty;
        }

        /// <summary>
        /// Hex dump of ValueDump separated by single spaces; for example, bytes 0x0A and 0xFF give
        /// "0A FF". The trailing space is removed, and an empty dump gives an empty string.
        /// </summary>
        private string GetRawValue(IParamShadow paramShadow, ParameterType paramType)
        {
            // Is a value transmitted?
            if (!paramShadow.Transmitted)
                return string.Empty;

            switch (paramType)
            {
                // Arrays and strings show no raw bytes.
                case ParameterType.PARAMTYPE_ARRAY:
                case ParameterType.PARAMTYPE_STRING:
                    // Nothing is displayed
                    return string.Empty;

                default:
                    string res = string.Empty;
                    foreach (byte b in paramShadow.ValueDump)
                        res += b.ToString("X2") + " ";
                    if (res.Length > 0)
                        res = res.Substring(0, res.Length - 1);
                    return res;
            }
        }

        /// <summary>
        /// "Wrapper" for IFCatNode.GetAttrInt
        /// </summary>
        private bool GetAttrInt( IFCatNode fcatNode, FCatAttr fcatAttr, out int intValue)
        {
            // A null node returns false with the out value 0.
            intValue = 0;
            if (fcatNode != null && fcatNode.GetAttrInt(fcatAttr, ref intValue) == FCatResult.FCAT_RC_OK)
                return true;
            return false;
        }

        /// <summary>
        /// "Wrapper" for IFCatNode.GetAttrString
        /// </summary>
        private bool GetAttrString( IFCatNode fcatNode, FCatAttr fcatAttr, out string stringValue)
        {
            // A null node returns false with an empty string.
            stringValue = string.Empty;
            if (fcatNode != null && fcatNode.GetAttrString(fcatAttr, ref stringValue) == FCatResult.FCAT_RC_OK)
                return true;
            return false;
        }

        /// <summary>
        /// Used when a type attribute is unreadable. Value and unit show the question mark
        /// resource, and the raw cell still shows the hex dump, because PARAMTYPE_FLOAT falls into
        /// GetRawValue's default branch.
        /// </summary>
        private void SetFCatNodeErrorValues(GridRow row, IParamShadow paramShadow)
        {
            row.Cells[MainWindow.PVC_Value].Text = Resources.QuestionMark;
            row.Cells[MainWindow.PVC_Unit].Text = Resources.QuestionMark;
            row.Cells[MainWindow.PVC_RawValue].Text = GetRawValue(paramShadow, ParameterType.PARAMTYPE_FLOAT);
        }

        /// <summary>
        /// Treats the value as nanoseconds and prints seconds with six digits of microseconds. A
        /// value of zero gives an empty cell.
        /// </summary>
        private string GetTimeStampString(uint historyIndex)
        {
            ulong timeStamp = GetTimeStamp(historyIndex);
            if (timeStamp == 0)
                return string.Empty;

            // Example: 12345678901 gives 12 seconds and a remainder of 345678901, which divided by
            // 1000 gives 345678, so the text is 12.345678.
            ulong timestampS = timeStamp / 1000000000;
            ulong timestampMicroS = (timeStamp - (timestampS * 1000000000)) / 1000;
            return timestampS.ToString() + "." + timestampMicroS.ToString("D6");
        }

        /// <summary>
        /// Both callers reach this only after checking that the shadow is set, and both pass
        /// history index 0.
        /// </summary>
        private ulong GetTimeStamp(uint historyIndex)
        {
            return mFunctionShadow.GetTimestampAtHistoryIndex(historyIndex);
        }
    }
        #endregion
}
