/*
 * Static helpers for the monitor. They turn catalogue function entries into cached function
 * objects after asking the user for an instance ID. They decode string parameters by their leading
 * encoding byte, check whether a function-ID request may be sent, and look up names and classes in
 * the function catalogue database. The name lookups come in pairs: the ...Only variant returns an
 * empty string when nothing is found, and the plain variant falls back to the hex ID.
 * InstanceID_Dialog is the small modal form that takes a hex instance ID from 00 to FE and places
 * itself around the mouse cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Vector.MOST;
using Vector.CANalyzer.MOST.FBlockMonitor.GUIDataClasses;
using Vector.CANalyzer.MOST.FBlockMonitor.Properties;

namespace Vector.CANalyzer.MOST.FBlockMonitor
{
    class Helpers
    {
        /// <summary>
        /// Empty input returns an empty list without showing the dialog. Otherwise one instance ID
        /// is asked for once and used for every entry, with the first entry's FBlock name as the
        /// label. Cancelling returns an empty list.
        /// </summary>
        public static List<GDCFunction> GetFunctionListFromFCatFunctionList(List<GDCFCatFunction> fcatFunctionList)
        {
            List<GDCFunction> gdcFunctionList = new List<GDCFunction>();
            if (fcatFunctionList.Count == 0)
            {
                return gdcFunctionList;
            }

            InstanceID_Dialog diag = new InstanceID_Dialog();
            diag.FBlockName = fcatFunctionList[0].FBlockName;
            uint instID = 1;
            if (DialogResult.OK == diag.ShowDialog())
            {
                instID = diag.InstID;
                diag.Dispose();
            }
            else // cancel => return empty list
            {
                diag.Dispose();
                return gdcFunctionList;
            }

            FunctionCache fcCache = Core.Instance.FunctionCache;
            foreach (GDCFCatFunction fcatFunction in fcatFunctionList)
            {
                // Each function object comes from the shared cache, keyed by the entry's FBlock
                // ID, the chosen instance ID and the function ID.
                gdcFunctionList.Add(fcCache.GetFunction(fcatFunction.FBlockID, instID, fcatFunction.FunctionID));
            }

            return gdcFunctionList;
        }

        public static string GetString(IParamShadow paramShadow)
        {
            // The first byte of the dump names the encoding, so an empty dump returns before that
            // byte is read.
            if (paramShadow.ValueDump.Length == 0)
            {
                return (string.Empty);
            }
            
            byte[] valueDump = paramShadow.ValueDump;
            StringCode encoding = (StringCode)valueDump[0];

            System.Text.Decoder dec = null;
            char[] characters = new char[valueDump.Length];
            int bytesUsed = 0, charUsed = 0;
            bool complete = false;
            string outString = string.Empty;

            switch (encoding)
            {
                case StringCode.SC_ISO:
                    // ISO-coded values use the shadow's own string value, not the dump.
                    return (paramShadow.ValueString);
                case StringCode.SC_UTF8:
                    dec = System.Text.Encoding.UTF8.GetDecoder();
                    // Decoding starts after the encoding byte, and the loop copies every decoded
                    // character except the last. Example: the encoding byte followed by 'A', 'B'
                    // and 0x00 decodes to three chars and returns "AB".
                    dec.Convert(valueDump, 1, valueDump.Length - 1, characters, 0, characters.Length, true, out bytesUsed, out charUsed, out complete);
                    for (int i = 0; i < charUsed - 1; i++)
                    {
                        outString += characters[i].ToString();
                    }
                    return outString;
                case StringCode.SC_UTF16:
                    // UTF-16 values are decoded as big-endian, and the last decoded character is
                    // dropped the same way.
                    dec = System.Text.Encoding.BigEndianUnicode.GetDecoder();
                    dec.Convert(valueDump, 1, valueDump.Length - 1, characters, 0, characters.Length, true, out bytesUsed, out charUsed, out complete);
                    for (int i = 0; i < charUsed - 1; i++)
                    {
                        outString += characters[i].ToString();
                    }
                    return outString;
                case StringCode.SC_SHIFT_JIS:
                    // Code page 932 is the Windows Shift-JIS code page.
                    dec = System.Text.Encoding.GetEncoding(932).GetDecoder();
                    dec.Convert(valueDump, 1, valueDump.Length - 1, characters, 0, characters.Length, true, out bytesUsed, out charUsed, out complete);
                    for (int i = 0; i < charUsed - 1; i++)
                    {
                        outString += characters[i].ToString();
                    }
                    return outString;
                case StringCode.SC_RDS:
                case StringCode.SC_DAB_0001:
                case StringCode.SC_DAB_0010:
                case StringCode.SC_DAB_0011:
                    // These codings are copied byte for byte as chars, skipping the encoding byte
                    // at the start and the final byte.
                    for (int i = 1; i < valueDump.Length - 1; i++)
                    {
                        outString += (char)valueDump[i];
                    }
                    return outString;
                default:
                    // An encoding byte that matches no case returns an error text instead of a
                    // value.
                    return Resources.Error_UnknownStringEncoding;
            }
        }

        /// <summary>
        /// Returns true only when a function-ID request may be sent. text is filled before the
        /// checks, so a failure reports both the request description and the reason. Only a null
        /// block leaves text empty.
        /// </summary>
        public static bool Send_FktIDsGet(GDCFBlock fblock, out string text, out string errorText)
        {
            text = string.Empty;
            errorText = string.Empty;

            if (fblock == null)
            {
                errorText = Resources.Error_NoFBlockSelected;
                return false;
            }

            text = Resources.Send +
                    (fblock.FBlockName.Length > 0 ? fblock.FBlockName : fblock.FBlockID.ToString("X2")) +
                    "." + fblock.InstID.ToString("X2") +
                    Resources.Send_FunctionIDsGet;

            // FBlock ID 1 is refused with the NetBlock error before the measurement and node
            // checks run.
            if (fblock.FBlockID == 1)
            {
                errorText = Resources.Error_NetBlock;
                return false;
            }

            // The checks run in order, so only the first failing reason is reported.
            if (!Core.Instance.MeasurementIsRunning)
            {
                errorText = Resources.Error_SendingNotPossible + " " + Resources.Error_MeasurementNotRunning;
                return false;
            }

            if (!Core.Instance.CanSendMessages)
            {
                errorText = Resources.Error_SendingNotPossible + " " + Resources.Error_NodeConfiguration;
                return false;
            }

            return true;
        }

        public static string GetFBlockName(uint fblockID)
        {
            string fblockName = GetFBlockNameOnly(fblockID);

            // Example: FBlock 0x22 with no catalogue name becomes "22".
            if (fblockName.Length > 0)
            {
                return fblockName;
            }
            else
            {
                return fblockID.ToString("X2");
            }
        }

        public static string GetFBlockNameOnly(uint fblockID)
        {
            string fblockName = string.Empty; 
            
            IFCatNode fblockNode = Core.Instance.FCatDatabase.GetFBlockNode(fblockID);
            // With no node the name stays empty. A node whose short-name read does not return OK
            // also gives an empty name.
            if (fblockNode != null &&
                fblockNode.GetAttrString(FCatAttr.FB_PRIVATE_SHORTNAME, ref fblockName) != FCatResult.FCAT_RC_OK)
			{
				fblockName = string.Empty;
			}

			return fblockName;
        }

        public static string GetFunctionName(uint fblockID, uint instID, uint funcionID)
        {
            string functionName = GetFunctionNameOnly(fblockID, instID, funcionID);

            if (functionName.Length > 0)
            {
                return functionName;
            }
            else
            {
                // Three hex digits; for example, function 0xC2 becomes "0C2".
                return funcionID.ToString("X3");
            }
            
        }

        public static string GetFunctionNameOnly(uint fblockID, uint instID, uint funcionID)
        {
            string functionName = string.Empty;

            IFCatNode functionNode = Core.Instance.FCatDatabase.GetFunctionNode(fblockID, instID, funcionID);
            if (functionNode != null &&
                functionNode.GetAttrString(FCatAttr.FUNCTION_PRIVATE_NAME, ref functionName) != FCatResult.FCAT_RC_OK)
            {
                functionName = string.Empty;
            }
            
            return functionName;
        }

        public static string GetFunctionClass(uint fblockID, uint instID, uint funcionID)
        {
            int functionClass = 0;
            IFCatNode functionNode = Core.Instance.FCatDatabase.GetFunctionNode(fblockID, instID, funcionID);
            // A missing node or a failed read gives class 0. The enum's ToString returns the
            // member name, or the number when no member has that value.
            if (functionNode != null &&
                functionNode.GetAttrInt(FCatAttr.FUNCTION_CLASS, ref functionClass) != FCatResult.FCAT_RC_OK)
            {
                functionClass = 0;
            }

            return ((FunctionClass)functionClass).ToString();
        }
    }

    /// <summary>
    /// Modal prompt for one hex instance ID. Callers read InstID after ShowDialog returns OK and
    /// then dispose the form.
    /// </summary>
    public class InstanceID_Dialog : Form
    {
        #region fields

        /// <summary>
        /// Holds the last value parsed from the text box, even when it is out of range. OK is
        /// disabled in that case, so only a valid ID can be confirmed.
        /// </summary>
        private int mInstID;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox TB_InstID;
        private System.Windows.Forms.Button BTN_OK;
        private System.Windows.Forms.Button BTN_Cancel;
        private System.Windows.Forms.Label Label_Text;
        private System.Windows.Forms.Label Label_FBlock;

        #endregion

        public InstanceID_Dialog()
        {
            InitializeComponent();

            mInstID = 1;
            // Two hex digits at most, so the largest value that can be typed is FF, which the
            // range check rejects.
            TB_InstID.MaxLength = 2;
            TB_InstID.Text = mInstID.ToString("X2");

            Label_Text.Text    = Resources.InstanceIDDialog_Text;
            BTN_Cancel.Text    = Resources.BTN_Cancel;

            //-------------------
            //    Events
            //-------------------

            TB_InstID.TextChanged       += new EventHandler(TB_InstID_TextChanged);

            // Called once by hand so that OK is enabled for the initial "01", because the designer
            // leaves OK disabled.
            TB_InstID_TextChanged(null, null);

            //-------------------
            //       OK
            //-------------------

            BTN_OK.Click                += new EventHandler(BTN_OK_Click);

            //-------------------
            //       Cancel
            //-------------------

            BTN_Cancel.Click            += new EventHandler(BTN_Cancel_Click);

            //-------------------
            // resize and reposition dialog
            //-------------------

            ResizeAndRepositionDialog();
        }

        #region properties

        public uint InstID
        {
            get { return (uint)mInstID; }
        }

        public string FBlockName
        {
            set 
            { 
                // The label ends with the 0x prefix for the text box, which is then moved to the
                // label's right.
                Label_FBlock.Text = value + " . 0x";
                ResizeAndRepositionDialog();
            }
        }

        #endregion

        #region event handlers

        private void TB_InstID_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Parsed as hex: "1A" gives 26 and enables OK, "FF" gives 255 and disables it, and
                // text that fails to parse throws and disables it.
                mInstID = Convert.ToInt32(TB_InstID.Text, 16);
                if (mInstID < 0 || mInstID > 254)
                {
                    BTN_OK.Enabled = false;
                }
                else
                {
                    BTN_OK.Enabled = true;
                }
            }
            catch (Exception)
            {
                BTN_OK.Enabled = false;
                return;
            }
        }

        private void BTN_OK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void BTN_Cancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        #endregion

        private void ResizeAndRepositionDialog()
        {
            // Runs again after the label text changes, because the label auto-sizes and the text
            // box must follow its right edge.
            TB_InstID.Left = Label_FBlock.Right;

            // Workaround for SuspendLayout bug
            int width = Math.Max(Label_Text.Right, TB_InstID.Right) + 21;
            this.Width = width;
            
            // Centres the form on the mouse cursor, clamped so that the left and top edges never
            // go below 0.
            this.Left = Math.Max(0, Cursor.Position.X - (this.Right - this.Left) / 2);
            this.Top  = Math.Max(0, Cursor.Position.Y - (this.Bottom - this.Top ) / 2);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Label_Text = new System.Windows.Forms.Label();
            this.TB_InstID = new System.Windows.Forms.TextBox();
            this.BTN_OK = new System.Windows.Forms.Button();
            this.BTN_Cancel = new System.Windows.Forms.Button();
            this.Label_FBlock = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Label_Text
            // 
            this.Label_Text.AutoSize = true;
            this.Label_Text.Location = new System.Drawing.Point(12, 9);
            this.Label_Text.Name = "Label_Text";
            this.Label_Text.Size = new System.Drawing.Size(202, 13);
            this.Label_Text.TabIndex = 0;
            this.Label_Text.Text = "InstanceID für ausgewählten Funktionen:";
            // 
            // TB_InstID
            // 
            this.TB_InstID.Location = new System.Drawing.Point(91, 30);
            this.TB_InstID.Name = "TB_InstID";
            this.TB_InstID.Size = new System.Drawing.Size(30, 20);
            this.TB_InstID.TabIndex = 1;
            this.TB_InstID.Text = "1";
            // 
            // BTN_OK
            // 
            this.BTN_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BTN_OK.Enabled = false;
            this.BTN_OK.Location = new System.Drawing.Point(56, 63);
            this.BTN_OK.Name = "BTN_OK";
            this.BTN_OK.Size = new System.Drawing.Size(75, 23);
            this.BTN_OK.TabIndex = 2;
            this.BTN_OK.Text = "OK";
            this.BTN_OK.UseVisualStyleBackColor = true;
            // 
            // BTN_Cancel
            // 
            this.BTN_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BTN_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BTN_Cancel.Location = new System.Drawing.Point(137, 63);
            this.BTN_Cancel.Name = "BTN_Cancel";
            this.BTN_Cancel.Size = new System.Drawing.Size(75, 23);
            this.BTN_Cancel.TabIndex = 3;
            this.BTN_Cancel.Text = "Abbrechen";
            this.BTN_Cancel.UseVisualStyleBackColor = true;
            // 
            // Label_FBlock
            // 
            this.Label_FBlock.AutoSize = true;
            this.Label_FBlock.Location = new System.Drawing.Point(12, 33);
            this.Label_FBlock.Name = "Label_FBlock";
            this.Label_FBlock.Size = new System.Drawing.Size(73, 13);
            this.Label_FBlock.TabIndex = 4;
            this.Label_FBlock.Text = "(FBlock: XYZ)";
            this.Label_FBlock.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // InstanceID_Dialog
            // 
            this.AcceptButton = this.BTN_OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.BTN_Cancel;
            this.ClientSize = new System.Drawing.Size(224, 98);
            this.ControlBox = false;
            this.Controls.Add(this.Label_FBlock);
            this.Controls.Add(this.BTN_Cancel);
            this.Controls.Add(this.BTN_OK);
            this.Controls.Add(this.TB_InstID);
            this.Controls.Add(this.Label_Text);
            this.Name = "InstanceID_Dialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Instance ID";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
