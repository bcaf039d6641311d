using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace Siemens.MC.Drives.Edd.ChangeDevice
{
    /// <summary>
    /// Builds the exported parameters from the transformed ISymbol document, keyed by Name. A
    /// duplicate name throws ArgumentException from Dictionary.Add.
    /// </summary>
    class ExportParamComposite
    {
        public Dictionary<string, ExportParam> Composite(XmlDocument doc)
        {
            Dictionary<string, ExportParam> composit = new Dictionary<string, ExportParam>();
            // For simple symbols, the value comes from the element just before ESSymbolDescr, and
            // the type comes from VarInitDefVal.
            XmlNodeList symbols = doc.SelectNodes("ISymbol/Default_Symbols/Symbol/ESSymbolDescr/VarInitDefVal");
            foreach (XmlNode symbol in symbols)
            {
                ExportParam param = new ExportParam(symbol.ParentNode.Attributes["Name"].Value,
                symbol.ParentNode.Attributes["SymbolClass"].Value,
                symbol.ParentNode.Attributes["TypeSpec"].Value,
                symbol.ParentNode.PreviousSibling.Attributes["Value"].Value,
                symbol.Attributes["Type"].Value);
                composit.Add(param.Name, param);
            }
            // For array symbols, the element before Members supplies SymbolClass and TypeSpec.
            // Each member becomes a child with its own value and type. A missing node or attribute
            // throws NullReferenceException.
            XmlNodeList arrSymbols = doc.SelectNodes("ISymbol/Default_Symbols/Symbol/Members");
            foreach (XmlNode arrSymbol in arrSymbols)
            {
                ExportParam param = new ExportParam(arrSymbol.ParentNode.Attributes["Name"].Value,
                arrSymbol.PreviousSibling.Attributes["SymbolClass"].Value,
                arrSymbol.PreviousSibling.Attributes["TypeSpec"].Value);
                foreach (XmlNode member in arrSymbol.ChildNodes)
                {
                    ExportParam subParam = new ExportParam(member.Attributes["Name"].Value,
                    member.SelectSingleNode(".//ESSymbolDescr").Attributes["SymbolClass"].Value,
                    member.SelectSingleNode(".//ESSymbolDescr").Attributes["TypeSpec"].Value,
                    member.SelectSingleNode(".//Value").Attributes["Value"].Value,
                    member.SelectSingleNode(".//Value").Attributes["Type"].Value);
                    param.Childs.Add(subParam.Name, subParam);
                }
                composit.Add(param.Name, param);
            }
            return composit;
        }
    }
}
