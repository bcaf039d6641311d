/*
 * Rebuilds parameters from a transformed parameter XML document into a dictionary keyed by name.
 * Simple parameters come from one XPath query: the matched node's parent gives name, symbol class
 * and type spec, the parent's previous sibling gives the value, and the node itself gives the type
 * name. Array parameters come from a second query on member lists: the list's parent gives the
 * name, its previous sibling the symbol class and type spec, and each member child becomes a child
 * parameter keyed by its own name.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Siemens.MC.Drives.Edd.ChangeDevice.Constants;

namespace Siemens.MC.Drives.Edd.ChangeDevice
{
    class ExportParamComposite
    {
        public Dictionary<string, ExportParam> Composite(XmlDocument doc)
        {
            Dictionary<string, ExportParam> composit = new Dictionary<string, ExportParam>();
            XmlNodeList symbols = doc.SelectNodes(ExportImportConstants.s_XmlSimpleVarInitDefValNodePath);
            foreach (XmlNode symbol in symbols)
            {
                ExportParam param = new ExportParam(symbol.ParentNode.Attributes[ExportImportConstants.s_XmlAttributeName].Value,
                symbol.ParentNode.Attributes[ExportImportConstants.s_XmlAttributeSymbolClass].Value,
                symbol.ParentNode.Attributes[ExportImportConstants.s_XmlAttributeTypeSpec].Value,
                symbol.ParentNode.PreviousSibling.Attributes[ExportImportConstants.s_XmlAttributeValue].Value,
                symbol.Attributes[ExportImportConstants.s_XmlAttributeType].Value);
                // Both passes share one dictionary, so a repeated name, even across simple and
                // array entries, makes Add throw ArgumentException.
                composit.Add(param.Name, param);
            }
            XmlNodeList arrSymbols = doc.SelectNodes(ExportImportConstants.s_XmlMembersPath);
            foreach (XmlNode arrSymbol in arrSymbols)
            {
                // The array entry keeps an empty value and type name; only its children carry
                // values.
                ExportParam param = new ExportParam(arrSymbol.ParentNode.Attributes[ExportImportConstants.s_XmlAttributeName].Value,
                arrSymbol.PreviousSibling.Attributes[ExportImportConstants.s_XmlAttributeSymbolClass].Value,
                arrSymbol.PreviousSibling.Attributes[ExportImportConstants.s_XmlAttributeTypeSpec].Value);
                foreach (XmlNode member in arrSymbol.ChildNodes)
                {
                    ExportParam subParam = new ExportParam(member.Attributes[ExportImportConstants.s_XmlAttributeName].Value,
                    member.SelectSingleNode(ExportImportConstants.s_XmlNodeESSymbolDescrFromActualNode).Attributes[ExportImportConstants.s_XmlAttributeSymbolClass].Value,
                    member.SelectSingleNode(ExportImportConstants.s_XmlNodeESSymbolDescrFromActualNode).Attributes[ExportImportConstants.s_XmlAttributeTypeSpec].Value,
                    member.SelectSingleNode(ExportImportConstants.s_XmlNodeValueFromActualNode).Attributes[ExportImportConstants.s_XmlAttributeValue].Value,
                    member.SelectSingleNode(ExportImportConstants.s_XmlNodeValueFromActualNode).Attributes[ExportImportConstants.s_XmlAttributeType].Value);
                    param.Childs.Add(subParam.Name, subParam);
                }
                composit.Add(param.Name, param);
            }
            return composit;
        }
    }
}
