/*
 * Element names, attribute names and path expressions for reading and writing exported symbol and
 * configuration XML, plus parameter keys. Names are grouped by use: element names, attributes read
 * from a selected value node, and full paths rooted at ISymbol or IConfig.
 */
namespace Siemens.MC.Drives.Edd.ChangeDevice.Constants
{
	static class ExportImportConstants
	{
		#region Values to use in any XmlNode

		public const string s_XmlNodeVarInitDefVal = "VarInitDefVal";
		public const string s_XmlNodeISymbol = "ISymbol";
		public const string s_XmlNodeIConfig = "IConfig";
		public const string s_XmlNodeSymbol = "Symbol";
		public const string s_XmlNodeConfiguration = "Configuration";
		public const string s_XmlNodeMembers = "Members";
		public const string s_XmlNodeValue = "Value";
		public const string s_XmlNodeESSymbolDescr = "ESSymbolDescr";
		public const string s_XmlNodeDefault_Symbols = "Default_Symbols";

		#endregion

		#region Values to use in SingleSelectValue

		public const string s_XmlAttributeName = "Name";
		public const string s_XmlAttributeValue = "Value";
		public const string s_XmlAttributeType = "Type";
		public const string s_XmlAttributeProperties = "Properties";
		public const string s_XmlAttributeRetain = "Retain";
		public const string s_XmlAttributeSymbolClass = "SymbolClass";
		public const string s_XmlAttributeTypeSpec = "TypeSpec";
		public const string s_XmlAttributeConfiguration = "Configuration";
		public const string s_XmlAttributeDescription = "Description";
		/// <summary>
		/// The ".//" prefix searches all descendants of the current node, not just its direct
		/// children.
		/// </summary>
		public const string s_XmlNodeValueFromActualNode = ".//Value";
		public const string s_XmlNodeESSymbolDescrFromActualNode = ".//ESSymbolDescr";

		#endregion

		#region Full path of single elements in XML-File

		/// <summary>
		/// Paths are relative to the node they are evaluated on and contain no leading slash; the
		/// compound path goes one level below Members to its Symbol children.
		/// </summary>
		public const string s_XmlMembersPath = "ISymbol/Default_Symbols/Symbol/Members";
		public const string s_XmlSimpleSymbolValuePath = "ISymbol/Default_Symbols/Symbol/Value";
		public const string s_XmlCompoundSymbolNodePath = "ISymbol/Default_Symbols/Symbol/Members/Symbol";
		public const string s_XmlSimpleVarInitDefValNodePath = "ISymbol/Default_Symbols/Symbol/ESSymbolDescr/VarInitDefVal";
		public const string s_XmlIConfigConfigurationNodePath = "IConfig/Configuration";
		#endregion

		#region Components for changing
		public const string s_parameterFunctionModuleVector = "p108";
		/// <summary>
		/// Same parameter key as above, with the [0] suffix addressing its first index.
		/// </summary>
		public const string s_parameterFunctionModuleVectorFirstIndex = "p108[0]";
		public const string s_parameterPowerModuleKeyParameterCodeNumber = "r203";
		#endregion
	}
}
