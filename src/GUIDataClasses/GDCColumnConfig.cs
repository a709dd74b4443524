/*
 * Wraps grid column sizes and MOST catalog and device data in objects that back Windows Forms tree
 * nodes and grid rows. Each wrapper stores itself in its node's Tag, so UI handlers can get the
 * data object back from a clicked node. GDCColumnConfig keeps a column's width at or above its
 * minimum and round-trips through ISerializable. GDCDevice works out its display state and text
 * from its child fblock nodes, using a mark-then-Update cycle. GDCFCat, GDCFCatFBlock and
 * GDCFCatFunction build a catalog tree top-down, and each child's text uses names already set on
 * its parent.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Vector.CANalyzer.Serialization;

namespace Vector.CANalyzer.MOST.FBlockMonitor.GUIDataClasses
{
  #region global event type declaration
  #endregion

  [Serializable()]
  [Versionable(1, 0, 0)]
  public class GDCColumnConfig : ISerializable
  {
    #region constructor / destructor
    /// <summary>
    /// Clamps both values on construction: the minimum is at least 10 and the width is at least
    /// that minimum, so (5, 8) gives min 10 and width 10, and (30, 12) gives min 30 and width 30.
    /// </summary>
    public GDCColumnConfig( int minWidth, int width )
    {
      mVisible = true;
      mMinWidth = minWidth < 10 ? 10 : minWidth;
      mWidth = width < mMinWidth ? mMinWidth : width;
    }//constructor
    /// <summary>
    /// Reads the fields only when the stored SerializationVersion is 1.0.0 or newer; otherwise they
    /// keep their defaults (hidden, widths 0). The key names must match the ones GetObjectData
    /// writes.
    /// </summary>
    public GDCColumnConfig( SerializationInfo info, StreamingContext context )
    {
      // handle version
      if( ((SerializationVersion)info.GetValue( "SerializationVersion", typeof(SerializationVersion) )).IsGreaterOrEqualTo( 1, 0, 0 ) )
      {
        mVisible = info.GetBoolean( "Visible" );
        mMinWidth = info.GetInt32( "MinWidth" );
        mWidth = info.GetInt32( "Width" );
      }
    }//constructor
    #endregion constructor / destructor
    #region interface ISerializable
    public void GetObjectData( SerializationInfo info, StreamingContext context )
    {
      info.AddValue( "Visible", mVisible );
      info.AddValue( "MinWidth", mMinWidth );
      info.AddValue( "Width", mWidth );
    }// GetObjectData
    #endregion interface ISerializable
    #region public interface
    public bool Visible
    {
      get { return mVisible; }
      set { mVisible = value; }
    }
    public int MinWidth
    {
      get { return mMinWidth; }
      set
      {
        // This setter's floor is 20, not the constructor's 10, so setting 15 stores 20. The width
        // is then raised if it now falls below the new minimum.
        mMinWidth = value < 20 ? 20 : value;
        if( mWidth < mMinWidth )
        {
          mWidth = mMinWidth;
        }
      }
    }
    public int Width
    {
      get { return mWidth; }
      // Values below the current minimum are raised to it; with MinWidth 20, setting 15 stores 20.
      set { mWidth = value < mMinWidth ? mMinWidth : value; }
    }
    #endregion
    #region private data
    private bool mVisible;
    private int mMinWidth;
    private int mWidth;
    #endregion
  }//class GDCColumnConfig
}//namespace Vector.CANalyzer.MOST.FBlockMonitor

namespace Vector.CANalyzer.MOST.FBlockMonitor.GUIDataClasses
{
  #region global event type declaration
  #endregion

  public class GDCDevice
  {
    #region constructor / destructor
    /// <summary>
    /// The tree node is created first and tagged before the string and state helpers run, because
    /// both write to it. With no child nodes yet, Update_DeviceState leaves the state Unknown and
    /// greys out the node.
    /// </summary>
    public GDCDevice( uint deviceAdr )
    {
      mTreeNode = new System.Windows.Forms.TreeNode();
      mTreeNode.Tag = this;

      mDeviceAdr = deviceAdr;
      Update_TreeNodeString();
      Update_DeviceState();
    }//constructor
    #endregion constructor / destructor
    #region public interface
    public uint DeviceAdr { get { return mDeviceAdr; } }
    public FBlockState DeviceState { get { return mDeviceState; } }
    public bool IsServiceNode
    {
      get { return mIsServiceNode; }
      // Marks for update only when the value actually changes, so setting the same value again
      // does not cause a font refresh.
      set
      {
        if( mIsServiceNode != value )
        {
          mIsServiceNode = value;
          mMarkedForUpdate = true;
        }
      }
    }
    public string InfoString { get { return mInfoString; } }
    public System.Windows.Forms.TreeNode TreeNode { get { return mTreeNode; } }
    /// <summary>
    /// Builds a new list on every read by asking the function cache for each function ID of each
    /// child fblock. Child nodes whose Tag is not a GDCFBlock are skipped, and the list is empty
    /// when there are no children.
    /// </summary>
    public List<GDCFunction> FunctionList
    {
      get
      {
        List<GDCFunction> functionList = new List<GDCFunction>();

        if( mTreeNode != null )
        {
          foreach( System.Windows.Forms.TreeNode fblockTreeNode in mTreeNode.Nodes )
          {
            if( fblockTreeNode.Tag is GDCFBlock )
            {
              IFBlockShadow fblockShadow = (fblockTreeNode.Tag as GDCFBlock).FBlockShadow;
              List<uint> fblockFunctionIdList = fblockShadow.GetFunctionList();

              foreach( uint functionId in fblockFunctionIdList )
              {
                functionList.Add( Core.Instance.FunctionCache.GetFunction( fblockShadow.FBlockID, fblockShadow.InstID, functionId ) );
              }
            }
          }
        }

        return functionList;
      }
    }

    /// <summary>
    /// An overload that compares only the device address; it does not override object.Equals.
    /// </summary>
    public bool Equals( uint deviceAdr )
    {
      if( mDeviceAdr == deviceAdr )
      {
        return true;
      }
      return false;
    }//Equals
    /// <summary>
    /// This loop and the ones in the methods below cast each child Tag with "as" and call it
    /// directly, so every child node must carry a GDCFBlock.
    /// </summary>
    public void Update_FCatDependencies()
    {
      foreach( System.Windows.Forms.TreeNode fblockNode in mTreeNode.Nodes )
      {
        GDCFBlock fblock = fblockNode.Tag as GDCFBlock;
        fblock.Update_FCatDependencies();
      }
    }//Update_FCatDependencies
    public void MarkForUpdate()
    {
      mMarkedForUpdate = true;
    }//MarkForUpdate
    /// <summary>
    /// Returns false at once for another device address. Otherwise every child is asked with no
    /// short-circuit, and the result is ORed into the flag, so it also returns true when the device
    /// was already marked earlier.
    /// </summary>
    public bool MarkForUpdate( uint deviceAdr, uint fblockID, uint instID, FBlockState fblockState )
    {
      if( mDeviceAdr != deviceAdr )
      {
        return false;
      }
      foreach( System.Windows.Forms.TreeNode fblockNode in mTreeNode.Nodes )
      {
        GDCFBlock fblock = fblockNode.Tag as GDCFBlock;
        mMarkedForUpdate |= fblock.MarkForUpdate( fblockID, instID, fblockState );
      }
      return mMarkedForUpdate;
    }// MarkForUpdate
    public void MarkForUpdateFromShadow()
    {
      foreach( System.Windows.Forms.TreeNode fblockNode in mTreeNode.Nodes )
      {
        GDCFBlock fblock = fblockNode.Tag as GDCFBlock;
        fblock.MarkForUpdateFromShadow();
      }
      mMarkedForUpdate = true;
    }// MarkForUpdateFromShadow
    /// <summary>
    /// Resets every child and sets the device to Unknown, then marks it so that the next Update
    /// redraws the colour and text.
    /// </summary>
    public void ResetState()
    {
      foreach( System.Windows.Forms.TreeNode fblockNode in mTreeNode.Nodes )
      {
        GDCFBlock fblock = fblockNode.Tag as GDCFBlock;
        fblock.ResetState();
      }
      mDeviceState = FBlockState.Unknown;
      mMarkedForUpdate = true;
    }//ResetState
    /// <summary>
    /// The font is refreshed before the child updates, so child nodes get the italic font in the
    /// same pass. State and strings are recomputed after the children's Update calls and read their
    /// FBlockState as it stands then. The flag is cleared only at the end, so a mark set during the
    /// child updates is lost.
    /// </summary>
    public void Update()
    {
      if( mMarkedForUpdate )
      {
        Update_NodeFont();
      }
      foreach( System.Windows.Forms.TreeNode fblockNode in mTreeNode.Nodes )
      {
        GDCFBlock fblock = fblockNode.Tag as GDCFBlock;
        fblock.Update();
      }
      if( mMarkedForUpdate )
      {
        mMarkedForUpdate = false;
        // The state must be computed before the strings, because Update_InfoString reads
        // mDeviceState.
        Update_DeviceState();
        Update_TreeNodeString();
      }
    }//Update
    #endregion
    #region private helpers
    /// <summary>
    /// Available wins and ends the scan; otherwise any MuteStatus child gives MuteStatus; otherwise
    /// the state is Unknown. For example, children [MuteStatus, Available] give Available and
    /// [MuteStatus, Unknown] give MuteStatus.
    /// </summary>
    private void Update_DeviceState()
    {
      mDeviceState = FBlockState.Unknown;
      foreach( System.Windows.Forms.TreeNode fblockNode in mTreeNode.Nodes )
      {
        GDCFBlock fblock = fblockNode.Tag as GDCFBlock;
        if( fblock.FBlockState == FBlockState.Available )
        {
          mDeviceState = FBlockState.Available;
          break;
        }
        else if( fblock.FBlockState == FBlockState.MuteStatus )
        {
          mDeviceState = FBlockState.MuteStatus;
        }
      }

      // Only an Available device is drawn in normal window text; every other state is drawn in
      // grey.
      if( mDeviceState == FBlockState.Available )
      {
        mTreeNode.ForeColor = System.Drawing.SystemColors.WindowText;
      }
      else
      {
        mTreeNode.ForeColor = System.Drawing.SystemColors.GrayText;
      }
    }//Update_DeviceState
    /// <summary>
    /// Service nodes and their child nodes get an italic copy of the TreeView font; other nodes go
    /// back to a null NodeFont, which means they inherit the TreeView font. Fonts are assigned only
    /// when they differ.
    /// </summary>
    private void Update_NodeFont()
    {
      if( mIsServiceNode )
      {
        // A node not yet in a TreeView has no font to copy, so nothing changes here. Because
        // Update clears the mark afterwards, the italic font is applied only on a later marked
        // Update.
        if( mTreeNode.TreeView != null )
        {
          System.Drawing.Font italicFont = new System.Drawing.Font( mTreeNode.TreeView.Font, System.Drawing.FontStyle.Italic );

          if( mTreeNode.NodeFont == null || !mTreeNode.NodeFont.Equals( italicFont ) )
          {
            mTreeNode.NodeFont = italicFont;
          }

          foreach( System.Windows.Forms.TreeNode fblockNode in mTreeNode.Nodes )
          {
            if( fblockNode.NodeFont == null || !fblockNode.NodeFont.Equals( italicFont ) )
            {
              fblockNode.NodeFont = italicFont;
            }
          }
        }
      }
      else
      {
        if( mTreeNode.NodeFont != null )
        {
          mTreeNode.NodeFont = null;
        }

        foreach( System.Windows.Forms.TreeNode fblockNode in mTreeNode.Nodes )
        {
          if( fblockNode.NodeFont != null )
          {
            fblockNode.NodeFont = null;
          }
        }
      }
    }
    private void Update_TreeNodeString()
    {
      // Formats the address as at least four uppercase hex digits, so 0x101 becomes "Device:
      // 0x0101".
      mTreeNodeString = "Device: 0x" + mDeviceAdr.ToString( "X4" );
      mTreeNode.Text = mTreeNodeString;

      // The info string is built from the tree text, so it must be rebuilt whenever that text
      // changes.
      Update_InfoString();
    }//Update_TreeNodeString
    private void Update_InfoString()
    {
      // Available adds nothing after the tree text. MuteStatus adds " : " and the not-available
      // resource text, and Unknown adds " : " and the unknown resource text. Any other state ends
      // in just " : ".
      mInfoString = mTreeNodeString;
      mInfoString += mDeviceState == FBlockState.Available ? String.Empty : " : ";
      mInfoString += mDeviceState == FBlockState.MuteStatus ? Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.FBlockState_NotAvailable : String.Empty;
      mInfoString += mDeviceState == FBlockState.Unknown ? Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.FBlockState_Unknown : String.Empty;
    }//Update_InfoString
    #endregion
    #region private data
    private uint mDeviceAdr;
    private FBlockState mDeviceState;
    private bool mIsServiceNode; 
    private string mInfoString;
    private string mTreeNodeString;
    private System.Windows.Forms.TreeNode mTreeNode;
    private bool mMarkedForUpdate;
    #endregion
  }//class GDCDevice
}//namespace Vector.CANalyzer.MOST.FBlockMonitor

namespace Vector.CANalyzer.MOST.FBlockMonitor.GUIDataClasses
{
  #region GDCFCat
  public class GDCFCat
  {
    #region constructor / destructor
    /// <summary>
    /// The names must be set before the fblock nodes are created, because each GDCFCatFBlock reads
    /// this object's Name for its info string. A null catalog node gives the unnamed label and no
    /// children.
    /// </summary>
    public GDCFCat( Vector.MOST.IFCatNode fcatNode )
    {
      mFCatNode = fcatNode;
      mTreeNode = new System.Windows.Forms.TreeNode();
      mTreeNode.Tag = this;
      Update_Strings();
      Create_FBlockNodes();
    }//constructor
    #endregion constructor / destructor

    #region public interface
    public System.Windows.Forms.TreeNode TreeNode { get { return mTreeNode; } }
    public string Name { get { return mFCatName; } }
    public string InfoString { get { return mInfoString; } }
    #endregion public interface

    #region private helpers

    private void Update_Strings()
    {
      mFCatName = String.Empty;
      if( mFCatNode != null )
      {
        // Reads the name into the field by ref. An empty or null result falls back to the unnamed
        // resource text below.
        mFCatNode.GetAttrString( Vector.MOST.FCatAttr.FCAT_ATTR_NAME, ref mFCatName );
      }
      if( String.IsNullOrEmpty( mFCatName ) )
      {
        mFCatName = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.FCat_UnnamedFCat;
      }

      mTreeNode.Text = mFCatName;
      mInfoString = mFCatName;
    }//Update_Strings
    private void Create_FBlockNodes()
    {
      // A null node or a missing sub-node list both end up as an empty list, so the loop below
      // adds no children.
      IList<Vector.MOST.IFCatNode> fblockList = null;
      if( mFCatNode != null )
      {
        mFCatNode.GetSubNodeList( Vector.MOST.FCatNodeType.FCAT_NT_FBLOCK, ref fblockList );
      }
      if( fblockList == null )
      {
        fblockList = new List<Vector.MOST.IFCatNode>();
      }
      foreach( Vector.MOST.IFCatNode fblockFCatNode in fblockList )
      {
        // Each wrapper gets this object as its parent. Only its tree node is kept here; the
        // wrapper stays reachable through that node's Tag.
        System.Windows.Forms.TreeNode fblockTreeNode = new GDCFCatFBlock( fblockFCatNode, this ).TreeNode;
        mTreeNode.Nodes.Add( fblockTreeNode );
      }
    }//Create_FBlockNodes
    #endregion private helpers

    #region private data
    private Vector.MOST.IFCatNode mFCatNode;
    private System.Windows.Forms.TreeNode mTreeNode;
    private string mFCatName;
    private string mInfoString;
    #endregion private data
  }//GDCFCat
  #endregion GDCFCat

  #region GDCFCatFBlock
  internal class GDCFCatFBlock
  {
    #region constructor / destructor
    public GDCFCatFBlock( Vector.MOST.IFCatNode fblock, GDCFCat fcat )
    {
      mFCat = fcat;

      mFBlockNode = fblock;
      mTreeNode = new System.Windows.Forms.TreeNode();
      mTreeNode.Tag = this;

      // The ID starts at 0 and stays 0 when there is no catalog node. It is then cast from int to
      // uint.
      int fblockId = 0;
      if( mFBlockNode != null )
      {
        mFBlockNode.GetAttrInt( Vector.MOST.FCatAttr.FCAT_ATTR_FBLK_ID, ref fblockId );
      }
      mFBlockID = ( uint )fblockId;
      // The strings must be set before the function list is built, because each GDCFCatFunction
      // reads this fblock's Name for its info string.
      Update_Strings();
      Create_FunctionList();
    }//constructor
    #endregion constructor / destructor

    #region public interface
    public GDCFCat FCat { get { return mFCat; } }
    public uint FBlockID { get { return mFBlockID; } }
    public string FBlockName { get { return mFBlockName; } }
    public System.Windows.Forms.TreeNode TreeNode { get { return mTreeNode; } }
    public string Name { get { return mFBlockName; } }
    public string InfoString { get { return mInfoString; } }
    public List<GDCFCatFunction> FunctionList { get { return mFunctionList; } }
    public string StatusBarHintText
    {
      get
      {
        // Gives "(0C) " for fblock 0x0C, followed by the helper's name or, when that name is
        // empty, the generic FBlockID resource text.
        string hint = "(" + mFBlockID.ToString( "X2" ) + ") "; //"(0C) "
        string fblockName = Helpers.GetFBlockNameOnly( mFBlockID );
        hint += ( fblockName.Length > 0 ) ? fblockName : Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.FBlockID;

        return hint;
      }
    }
    #endregion public interface

    #region private helpers

    private void Update_Strings()
    {
      mFBlockName = String.Empty;
      if( mFBlockNode != null )
      {
        mFBlockNode.GetAttrString( Vector.MOST.FCatAttr.FCAT_ATTR_FBLK_NAME, ref mFBlockName );
      }
      if( String.IsNullOrEmpty( mFBlockName ) )
      {
        // Falls back to the ID in two-digit hex, so fblock 0x0C with no name is shown as "0C".
        mFBlockName = mFBlockID.ToString( "X2" ); //"0C"
      }

      mTreeNode.Text = mFBlockName;
      // The info string is the dotted path "FCatName.FBlockName".
      mInfoString = mFCat.Name + "." + mFBlockName;
    }//Update_Strings
    private void Create_FunctionList()
    {
      // The functions sit under a list node held as an attribute, so two lookups are needed. If
      // either lookup yields nothing, the function list ends up empty but not null.
      Vector.MOST.IFCatNode fktListNode = null;
      if( mFBlockNode != null )
      {
        mFBlockNode.GetAttrNode( Vector.MOST.FCatAttr.FCAT_ATTR_FKT_LIST, ref fktListNode );
      }
      IList<Vector.MOST.IFCatNode> fktList = null;
      if( fktListNode != null )
      {
        fktListNode.GetSubNodeList( Vector.MOST.FCatNodeType.FCAT_NT_FKT, ref fktList );
      }
      if( fktList == null )
      {
        fktList = new List<Vector.MOST.IFCatNode>();
      }
      mFunctionList = new List<GDCFCatFunction>();
      foreach( Vector.MOST.IFCatNode fktFCatNode in fktList )
      {
        mFunctionList.Add( new GDCFCatFunction( fktFCatNode, this ) );
      }
    }//Create_FunctionList
    #endregion private helpers

    #region private data
    private GDCFCat mFCat;
    private Vector.MOST.IFCatNode mFBlockNode;
    private uint mFBlockID;
    private System.Windows.Forms.TreeNode mTreeNode;
    private string mFBlockName;
    private string mInfoString;
    private List<GDCFCatFunction> mFunctionList;
    #endregion private data
  }//GDCFCatFBlock
  #endregion GDCFCatFBlock

  #region GDCFCatFunction
  internal class GDCFCatFunction
  {
    #region constructor / destructor
    public GDCFCatFunction( Vector.MOST.IFCatNode function, GDCFCatFBlock fblock )
    {
      mFBlock = fblock;
      mFunctionNode = function;

      int functionId = 0;
      if( mFunctionNode != null )
      {
        mFunctionNode.GetAttrInt( Vector.MOST.FCatAttr.FCAT_ATTR_FKT_ID, ref functionId );
      }

      mFunctionID = ( uint )functionId;
      Update_Strings();
    }//constructor
    #endregion constructor / destructor

    #region public interface
    public uint FBlockID { get { return mFBlock.FBlockID; } }
    public string FBlockName { get { return mFBlock.FBlockName; } }
    public uint FunctionID { get { return mFunctionID; } }
    /// <summary>
    /// Each read builds a new row and replaces the one kept before, so rows handed out earlier are
    /// no longer the stored one.
    /// </summary>
    public Divelements.SandGrid.GridRow GridRow
    {
      get { Create_GridRow(); return mGridRow; }
    }
    public string Name { get { return mFunctionName; } }
    public string InfoString { get { return mInfoString; } }
    public string StatusBarHintText
    {
      get
      {
        // Builds a hint such as "(0C.03F) " using two hex digits for the fblock and three for the
        // function. Each name part falls back to a generic resource text when the helper returns
        // an empty string.
        string hint = "(" + mFBlock.FBlockID.ToString( "X2" ) + "." + mFunctionID.ToString( "X3" ) + ") "; //"(0C.03F) "
        string fblockName = Helpers.GetFBlockNameOnly( mFBlock.FBlockID );
        string functionName = Helpers.GetFunctionNameOnly( mFBlock.FBlockID, 0, mFunctionID );
        hint += ( fblockName.Length > 0 ) ? fblockName : Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.FBlockID;
        hint += ".";
        hint += ( functionName.Length > 0 ) ? functionName : Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.FunctionID;

        return hint;
      }
    }
    #endregion public interface

    #region private helpers

    private GDCFCat FCat { get { return mFBlock.FCat; } }
    private GDCFCatFBlock FBlock { get { return mFBlock; } }
    private void Update_Strings()
    {
      mFunctionName = String.Empty;
      if( mFunctionNode != null )
      {
        mFunctionNode.GetAttrString( Vector.MOST.FCatAttr.FCAT_ATTR_FKT_NAME, ref mFunctionName );
      }
      if( String.IsNullOrEmpty( mFunctionName ) )
      {
        // Falls back to three hex digits, so function 0x3F with no name is shown as "03F".
        mFunctionName = mFunctionID.ToString( "X3" );
      }

      // The info string is the dotted path "FCat.FBlock.Function", built from names that the
      // parents set before this object was created.
      mInfoString = mFBlock.FCat.Name + "." + mFBlock.Name + "." + mFunctionName;
    }//Update_Strings
    private void Create_GridRow()
    {
      mGridRow = new Divelements.SandGrid.GridRow();
      // Tagging the row with this object lets grid handlers get the function back from a row.
      mGridRow.Tag = this;

      // The row is six pixels taller than the height of the shared core font.
      mGridRow.Height = Core.Instance.Font.Height + 6;

      //create the cells
      mGridRow.Cells.Add( new Vector.CANalyzer.ExtendedSandGrid.GridExtendedCell() );
      // Each cell is written by MainWindow.PVC_ index right after it is added, so those indices
      // must refer to cells that already exist, in the same order as the Add calls.
      mGridRow.Cells[MainWindow.PVC_Supervise].Text = "";
      mGridRow.Cells.Add( new Vector.CANalyzer.ExtendedSandGrid.GridExtendedCell() );
      mGridRow.Cells[MainWindow.PVC_Get].Text = "";
      mGridRow.Cells.Add( new Vector.CANalyzer.ExtendedSandGrid.GridExtendedCell() );
      mGridRow.Cells[MainWindow.PVC_State].Text = "";
      mGridRow.Cells.Add( new Vector.CANalyzer.ExtendedSandGrid.GridExtendedCell() );
      mGridRow.Cells[MainWindow.PVC_FBlock].Text = mFBlock.Name;
      mGridRow.Cells.Add( new Vector.CANalyzer.ExtendedSandGrid.GridExtendedCell() );
      mGridRow.Cells[MainWindow.PVC_Function].Text = mFunctionName;
      mGridRow.Cells.Add( new Vector.CANalyzer.ExtendedSandGrid.GridExtendedCell() );
      mGridRow.Cells[MainWindow.PVC_Value].Text = "";
      mGridRow.Cells.Add( new Vector.CANalyzer.ExtendedSandGrid.GridExtendedCell() );
      // The unit stays empty when there is no catalog node.
      string unit = String.Empty;
      if( mFunctionNode != null )
      {
        mFunctionNode.GetAttrString( Vector.MOST.FCatAttr.FCAT_ATTR_UNIT_STRING, ref unit );
      }
      mGridRow.Cells[MainWindow.PVC_Unit].Text = unit;
      mGridRow.Cells.Add( new Vector.CANalyzer.ExtendedSandGrid.GridExtendedCell() );
      mGridRow.Cells[MainWindow.PVC_RawValue].Text = "";
      mGridRow.Cells.Add( new Vector.CANalyzer.ExtendedSandGrid.GridExtendedCell() );
      // Defaults to None and uses the catalog value only when the read returns FCAT_RC_OK.
      // ToString then shows the enum member's name, or the plain number if the value is not a
      // defined member.
      FunctionClass fct = FunctionClass.None;
      int tmpFct = 0;
      if( (mFunctionNode != null) &&
        ( mFunctionNode.GetAttrInt( Vector.MOST.FCatAttr.FCAT_ATTR_FUNCTION_CLASS, ref tmpFct ) == Vector.MOST.FCatResult.FCAT_RC_OK ) )
      {
        fct = ( FunctionClass )tmpFct;
      }
      mGridRow.Cells[MainWindow.PVC_FktClassPropType].Text = fct.ToString();
    }//Create_GridRow
    #endregion private helpers

    #region private data
    private GDCFCatFBlock mFBlock;
    private Vector.MOST.IFCatNode mFunctionNode;
    private uint mFunctionID;
    private Divelements.SandGrid.GridRow mGridRow;
    private string mFunctionName;
    private string mInfoString;
    #endregion private data
  }//GDCFCatFunction
  #endregion GDCFCatFunction
}//namespace Vector.CANalyzer.MOST.FBlockMonitor.GUIDataClasses
