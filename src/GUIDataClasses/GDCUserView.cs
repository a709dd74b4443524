/*
 * Holds a named, user-defined list of functions shown as one tree node, and saves it through .NET
 * custom serialization. Only the name and the function list are written. The unique view ID and
 * the tree node are rebuilt after loading in OnDeserialization, so each loaded view gets a fresh
 * ID. Adding or removing a function marks the document as modified through Core.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Runtime.Serialization;
using Vector.CANalyzer.MOST.FBlockMonitor.Properties;
using Vector.MOST;
using Vector.CANalyzer.Serialization;

namespace Vector.CANalyzer.MOST.FBlockMonitor.GUIDataClasses
{
    [Serializable]
    [Versionable(1, 0, 0)]
    public class GDCUserView : IDeserializationCallback, ISerializable
    {
        #region fields

        private string mName;
        private List<GDCFunction> mFunctionList;
        private TreeNode mTreeNode;
        private uint mUniqueViewID;

        #endregion

        #region init/serialization

        // member fields serialization
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", mName);
            info.AddValue("FunctionList", mFunctionList, typeof(List<GDCFunction>));
        }

        // member fields deserialization
        public GDCUserView(SerializationInfo info, StreamingContext context)
        {
            // Fields are read only when the stored version is at least 1.0.0; otherwise mName and
            // mFunctionList keep their default null.
            SerializationVersion streamingFormatVersion = info.GetValue("SerializationVersion", typeof (SerializationVersion)) as SerializationVersion;
            if (streamingFormatVersion.IsGreaterOrEqualTo(1,0,0))
            {
                mName = info.GetString("Name");
                mFunctionList = (List<GDCFunction>)info.GetValue("FunctionList", typeof(List<GDCFunction>));
            }
        }

        // deserialization callback
        public void OnDeserialization(object sender)
        {
            // The ID must exist before the node is created, because the Name getter builds the
            // default name from it.
            mUniqueViewID = Core.Instance.NewUniqueViewID;
            mTreeNode = new TreeNode(Name);
            mTreeNode.Tag = this;
        }

        public GDCUserView()
        {
            mName           = string.Empty;
            mFunctionList   = new List<GDCFunction>();
            mUniqueViewID   = Core.Instance.NewUniqueViewID;
            mTreeNode       = new TreeNode(Name);
            mTreeNode.Tag   = this;
        }

        #endregion

        #region properties

        public string Name
        {
            get
            {    
                // An empty stored name yields the localised default plus the view ID, for example
                // "<default> 3" for ID 3. A stored name is returned as it is.
                if (mName.Length == 0)
                {
                    return Resources.UserView_DefaultName + " " + mUniqueViewID.ToString();
                }

                return mName;
            }

            set
            {
                // set default string only when the input string doesn't match with the default string
                // so when the language is changed you won't end up with a default string that is in the
                // wrong language
                if (value == Resources.UserView_DefaultName)
                {
                    // Only the exact default text is cleared. A value such as the default followed
                    // by " 3" is stored word for word.
                    mName = string.Empty;
                }
                else
                {
                    mName = value;
                }
                
                // Reads the getter rather than value, so a cleared name shows the generated
                // default.
                mTreeNode.Text  = Name;
            }
        }

        public TreeNode TreeNode
        {
            get { return mTreeNode; }
        }

        public List<GDCFunction> FunctionList
        {
            // Returns the live list, so changes made through it skip the duplicate check and do
            // not call SetModified.
            get { return mFunctionList; }
        }

        #endregion
        
        #region methods

        public void AddFunction(GDCFunction function)
        {
            if (function == null)
            {
                return;
            }

            // Runs before the duplicate check, so Supervise is cleared even when this list already
            // holds the function and nothing is added.
            if (!function.IsContainedInAnyUserView())
            {
                function.Supervise = false;
            }
            foreach (GDCFunction existingFunction in mFunctionList)
            {
                // Duplicates are matched by FBlock, instance and function ID, not by reference. A
                // duplicate leaves the modified flag untouched.
                if (existingFunction.Equals(function.FBlockID, function.InstID, function.FunctionID))
                {
                    return;
                }
            }
            mFunctionList.Add(function);
            Core.Instance.SetModified();
        }

        public void RemoveFunction(GDCFunction function)
        {
            // The modified flag is set only when an element was actually removed.
            if (mFunctionList.Remove(function))
            {
                Core.Instance.SetModified();
            }
        }

        #endregion
    }
}
