/*
 * Wraps one function block seen on the bus, keyed by device address, FBlock ID and instance ID, as
 * a tree node whose text and colour follow the block's availability. The constructor and
 * Update_FCatDependencies get a shadow object and the catalogue short name, then build the node
 * text, the info string and the colour. MarkForUpdate, MarkForUpdateFromShadow and ResetState only
 * record a new state and set flags. The node is redrawn later, when Update runs. The node's Tag
 * points back to this object so tree handlers can find it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Vector.MOST;
using Vector.CANalyzer.MOST.FBlockMonitor.Properties;

namespace Vector.CANalyzer.MOST.FBlockMonitor.GUIDataClasses
{
    public class GDCFBlock
    {
        #region fields

        private uint mDeviceAdr;
        private uint mFBlockID;
        private uint mInstID;
        private IFBlockShadow mFBlockShadow;
        private FBlockState mFBlockState;
        private string mFBlockName;
        private string mInfoString;

        // TreeNode
        private string mTreeNodeString;
        private TreeNode mTreeNode;

        // update flags
        private bool mMarkedForUpdate;
        /// <summary>
        /// Set when the shadow's state should be compared with mFBlockState on the next Update.
        /// Update clears it and, if the two differ, raises mMarkedForUpdate so the node is redrawn.
        /// </summary>
        private bool mMarkedForUpdateFromShadow;

        #endregion

        public GDCFBlock(FBlockInfo fblockInfo)
        {
            mTreeNode           = new TreeNode();
            mTreeNode.Tag       = this;

            mDeviceAdr          = fblockInfo.DeviceAdr;
            mFBlockID           = fblockInfo.FBlockID;
            mInstID             = fblockInfo.InstID;
            
            // Must come after the ID assignments, because it builds the shadow and the node text
            // from mFBlockID and mInstID.
            Update_FCatDependencies();
            
            mMarkedForUpdate            = false;
            mMarkedForUpdateFromShadow  = false;
        }

        #region properties

        public uint DeviceAdr
        {
            get { return mDeviceAdr; }
        }

        public uint FBlockID
        {
            get { return mFBlockID; }
        }

        public uint InstID
        {
            get { return mInstID; }
        }

        public IFBlockShadow FBlockShadow
        {
            get { return mFBlockShadow; }
        }

        public FBlockState FBlockState
        {
            get { return mFBlockState; }
        }

        public string FBlockName
        {
            get { return mFBlockName; }
        }

        public string InfoString
        {
            get { return mInfoString; }
        }

        public TreeNode TreeNode
        {
            get { return mTreeNode; }
        }

        public List<GDCFunction> FunctionList
        {
            get
            {
                List<GDCFunction> gdcFunctionList = new List<GDCFunction>();
                // Built fresh on every read. Each function ID reported by the shadow is resolved
                // through the shared function cache, keyed by the shadow's own FBlock and instance
                // IDs.
                List<uint> idList = mFBlockShadow.GetFunctionList();
                foreach (uint id in idList)
                {
                    gdcFunctionList.Add(Core.Instance.FunctionCache.GetFunction(mFBlockShadow.FBlockID, mFBlockShadow.InstID, id));
                }
                return gdcFunctionList;
            }
        }

        public String StatusBarHintText
        {
            get
            {
                // For FBlock 0x31, instance 0x01 and catalogue name N, the hint reads "(31.01)
                // N.01". Without a name, the resource text for FBlock ID takes N's place.
                String functionIdString = "(" + mFBlockID.ToString("X2") + "." + mInstID.ToString("X2") + ") ";
                String functionNameOnly = Helpers.GetFBlockNameOnly(mFBlockID);
                functionIdString += functionNameOnly.Length > 0 ? functionNameOnly : Resources.FBlockID;
                functionIdString = functionIdString + "." + mInstID.ToString("X2");

                return functionIdString;
            }
        }

        #endregion

        #region methods

        public void Update_FCatDependencies()
        {
            // Recreates the shadow on each call. The name is cleared first, so a block with no
            // catalogue node shows its hex ID.
            mFBlockShadow = Core.Instance.ShadowService.CreateFBlockShadow(mFBlockID, mInstID);
            mFBlockName = string.Empty;
            IFCatNode fblockNode = Core.Instance.FCatDatabase.GetFBlockNode(mFBlockID);
            if (fblockNode != null)
            {
                fblockNode.GetAttrString(FCatAttr.FB_PRIVATE_SHORTNAME, ref mFBlockName);
            }

            // The state must be set before the node text is built, because Update_TreeNodeString
            // goes on to build the info string from mFBlockState.
            mFBlockState = mFBlockShadow.FBlockState;
            Update_TreeNodeString();
            Update_FBlockState();
        }

        public bool Equals(uint deviceAdr, uint fblockID, uint instID)
        {
            if (mDeviceAdr == deviceAdr && mFBlockID == fblockID && mInstID == instID)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only orders blocks of the same device; a different device address always returns false.
        /// Example: this 0x22.02 against info 0x22.01 on the same device gives true, and against
        /// 0x23.00 it gives false.
        /// </summary>
        public bool GreaterThan(FBlockInfo fblockInfo)
        {
            if (mDeviceAdr == fblockInfo.DeviceAdr && mFBlockID > fblockInfo.FBlockID)
            {
                return true;
            }
            if (mDeviceAdr == fblockInfo.DeviceAdr && mFBlockID == fblockInfo.FBlockID && mInstID > fblockInfo.InstID)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches on FBlock and instance ID only; the device address is not compared. Returns
        /// true, and flags the change for the next Update, only when the state really differs. A
        /// repeated state returns false and sets no flag.
        /// </summary>
        public bool MarkForUpdate(uint fblockID, uint instID, FBlockState fblockState)
        {
            // this fblock mark for update
            if (mFBlockID != fblockID || mInstID != instID)
            {
                return false;
            }

            if (mFBlockState == fblockState)
            {
                return false;
            }

            mFBlockState = fblockState;
            mMarkedForUpdate = true;
            return true;
        }

        public void MarkForUpdateFromShadow()
        {
            mMarkedForUpdateFromShadow = true;
        }

        /// <summary>
        /// Forces Unknown and flags the block, so the next Update greys the node and appends the
        /// unknown-state text.
        /// </summary>
        public void ResetState()
        {
            mFBlockState = FBlockState.Unknown;
            mMarkedForUpdate = true;
        }

        /// <summary>
        /// Applies deferred changes in two steps. First it pulls the shadow's state if
        /// MarkForUpdateFromShadow was called. Then it redraws colour and text only if a change is
        /// pending, so calls with no new marks do nothing.
        /// </summary>
        public void Update()
        {
            if (mMarkedForUpdateFromShadow)
            {
                mMarkedForUpdateFromShadow = false;
                if (mFBlockState != mFBlockShadow.FBlockState)
                {
                    mFBlockState = mFBlockShadow.FBlockState;
                    mMarkedForUpdate = true;
                }
            }

            if (mMarkedForUpdate)
            {
                mMarkedForUpdate = false;
                Update_FBlockState();
                Update_TreeNodeString();
            }
        }

        private void Update_FBlockState()
        {
            if (mFBlockState == FBlockState.Available)
            {
                mTreeNode.ForeColor = SystemColors.WindowText;
            }
            else
            {
                mTreeNode.ForeColor = SystemColors.GrayText;
            }
        }

        private void Update_TreeNodeString()
        {
            // Example: with no name, FBlock 0x31 and instance 1 give "31.01". With catalogue name
            // N the text is "N.01".
            mTreeNodeString = mFBlockName.Length > 0 ?
                          mFBlockName + "." + mInstID.ToString("X2") :
                          mFBlockID.ToString("X2") + "." + mInstID.ToString("X2");
            mTreeNode.Text = mTreeNodeString;
            Update_InfoString();
        }

        private void Update_InfoString()
        {
            // Available leaves the node text as is. NotAvailable and Unknown append " : " plus
            // their resource text. Any other state appends only " : ".
            mInfoString = mTreeNodeString;
            mInfoString += (mFBlockState == FBlockState.Available ? "" : " : ");
            mInfoString += (mFBlockState == FBlockState.NotAvailable ? Resources.FBlockState_NotAvailable : "");
            mInfoString += (mFBlockState == FBlockState.Unknown ? Resources.FBlockState_Unknown : "");
        }

        #endregion
    }
}
