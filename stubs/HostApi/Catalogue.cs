// Stand-in for the host's function catalogue database (IFCatManager, IFCatNode): reads the
// catalogues, FBlocks, functions and parameters from a small XML file (stubs/data/catalogue.xml).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Vector.CANalyzer.MOST;
using Vector.MOST;

namespace HostStandIn
{
    /// <summary>
    /// The catalogue file: Catalogue elements holding FBlock elements, each with a Functions
    /// element of Function elements, each with its Parameter elements.
    /// </summary>
    public class Catalogue : IFCatManager
    {
        private List<IFCatNode> mCatalogues = new List<IFCatNode>();

        public Catalogue(string fileName)
        {
            Load(fileName);
        }

        public event EventHandler FCatDatabaseChanged;

        public IList<IFCatNode> FCatList
        {
            get { return mCatalogues; }
        }

        /// <summary>
        /// Reads the catalogue file again and tells that the catalogue changed.
        /// </summary>
        public void Load(string fileName)
        {
            mCatalogues = XDocument.Load(fileName).Root.Elements("Catalogue").Select(element => (IFCatNode)new CatalogueNode(element)).ToList();
            FCatDatabaseChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The first FBlock of that ID in any catalogue, or null.
        /// </summary>
        public IFCatNode GetFBlockNode(uint fblockID)
        {
            return mCatalogues.Cast<CatalogueNode>().SelectMany(catalogue => catalogue.Element.Elements("FBlock"))
                .Where(fblock => CatalogueNode.ParseNumber((string)fblock.Attribute("id")) == fblockID)
                .Select(fblock => new CatalogueNode(fblock)).FirstOrDefault();
        }

        /// <summary>
        /// The function of that FBlock, whatever the instance, or null.
        /// </summary>
        public IFCatNode GetFunctionNode(uint fblockID, uint instID, uint functionID)
        {
            CatalogueNode fblock = (CatalogueNode)GetFBlockNode(fblockID);
            return fblock?.Element.Elements("Functions").Elements("Function")
                .Where(function => CatalogueNode.ParseNumber((string)function.Attribute("id")) == functionID)
                .Select(function => new CatalogueNode(function)).FirstOrDefault();
        }
    }

    /// <summary>
    /// One element of the catalogue file; its attributes answer the FCatAttr that they stand for.
    /// </summary>
    public class CatalogueNode : IFCatNode
    {
        private static readonly Dictionary<FCatAttr, string> sAttributes = new Dictionary<FCatAttr, string>
        {
            { FCatAttr.FCAT_ATTR_NAME, "name" },
            { FCatAttr.FCAT_ATTR_FBLK_ID, "id" },
            { FCatAttr.FCAT_ATTR_FBLK_NAME, "name" },
            { FCatAttr.FB_PRIVATE_SHORTNAME, "shortname" },
            { FCatAttr.FCAT_ATTR_FKT_ID, "id" },
            { FCatAttr.FCAT_ATTR_FKT_NAME, "name" },
            { FCatAttr.FUNCTION_PRIVATE_NAME, "name" },
            { FCatAttr.FCAT_ATTR_FUNCTION_CLASS, "class" },
            { FCatAttr.FUNCTION_CLASS, "class" },
            { FCatAttr.FCAT_ATTR_UNIT_STRING, "unit" },
            { FCatAttr.FCAT_ATTR_TYPE, "type" },
            { FCatAttr.FCAT_ATTR_PARAMTYPE, "type" },
            { FCatAttr.FCAT_ATTR_LEVEL, "level" },
            { FCatAttr.FCAT_ATTR_CONVSCALE, "scale" },
            { FCatAttr.FCAT_ATTR_CONVUNIT, "unit" },
            { FCatAttr.FCAT_ATTR_PRECISION, "precision" }
        };

        public CatalogueNode(XElement element)
        {
            Element = element;
        }

        public XElement Element { get; }

        /// <summary>
        /// Reads "0x1F" as hexadecimal and anything else as decimal.
        /// </summary>
        public static int ParseNumber(string text)
        {
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? Convert.ToInt32(text.Substring(2), 16)
                : int.Parse(text, CultureInfo.InvariantCulture);
        }

        public FCatResult GetAttrString(FCatAttr attr, ref string value)
        {
            string text = Attribute(attr);
            if (text == null)
            {
                return FCatResult.FCAT_RC_NOT_FOUND;
            }
            value = text;
            return FCatResult.FCAT_RC_OK;
        }

        /// <summary>
        /// Numbers, and the names of the function classes and parameter types.
        /// </summary>
        public FCatResult GetAttrInt(FCatAttr attr, ref int value)
        {
            string text = Attribute(attr);
            if (text == null)
            {
                return FCatResult.FCAT_RC_NOT_FOUND;
            }
            if (Enum.TryParse(text, out FunctionClass functionClass))
            {
                value = (int)functionClass;
            }
            else if (Enum.TryParse(text, out ParameterType parameterType))
            {
                value = (int)parameterType;
            }
            else
            {
                value = ParseNumber(text);
            }
            return FCatResult.FCAT_RC_OK;
        }

        /// <summary>
        /// The function list of an FBlock.
        /// </summary>
        public FCatResult GetAttrNode(FCatAttr attr, ref IFCatNode value)
        {
            XElement functions = attr == FCatAttr.FCAT_ATTR_FKT_LIST ? Element.Element("Functions") : null;
            if (functions == null)
            {
                return FCatResult.FCAT_RC_NOT_FOUND;
            }
            value = new CatalogueNode(functions);
            return FCatResult.FCAT_RC_OK;
        }

        public FCatResult GetSubNodeList(FCatNodeType type, ref IList<IFCatNode> value)
        {
            string name = type == FCatNodeType.FCAT_NT_FBLOCK ? "FBlock" : "Function";
            value = Element.Elements(name).Select(element => (IFCatNode)new CatalogueNode(element)).ToList();
            return FCatResult.FCAT_RC_OK;
        }

        private string Attribute(FCatAttr attr)
        {
            return sAttributes.TryGetValue(attr, out string name) ? (string)Element.Attribute(name) : null;
        }
    }
}
