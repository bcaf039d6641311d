/*
 * String constants for finding versioned data folders and for reading transition-table XML. The
 * two locations hold a {0} placeholder for composite formatting with a version. s_DirUp and
 * s_Backslash are path pieces, and s_EndOfXmlFiles is a file search pattern. The rest are element
 * and attribute names together with the values expected in them.
 */
namespace Siemens.MC.Drives.Edd.ChangeDevice.Constants
{
	static class ChangeDeviceConstants
	{
		public const char s_Backslash = '\\';
		public const string s_CvscriptLocation = @"data\Startdrive\sinamics\v{0}\cvscript";
		public const string s_XmlImportConversionLocation = @"data\Startdrive\sinamics\v{0}\";
		public const string s_DirUp = "..";
		public const string s_EndOfXmlFiles = "*.xml";
		public const string s_XmlLangAttributeValueXsl = "xsl";
		public const string s_XmlLangAttributeValueMdd = "mdd";
		public const string s_XmlTypeAttributeValueIConfig = "IConfig";
		public const string s_XmlTypeAttributeValueISymbol = "ISymbol";
		public const string s_XmlTypeAttributeValueObject = "Object";
		/// <summary>
		/// The leading slash makes this an absolute XPath from the document root, while the other
		/// node names are bare element names searched relative to a node.
		/// </summary>
		public const string s_XmlNodeTranstable = "/transtable";
		public const string s_XmlNodeTargetversion = "targetversion";
		public const string s_XmlNodeTranssteps = "transsteps";
		public const string s_XmlNodeTransstep = "transstep";
		public const string s_XmlNodeScript = "script";
		public const string s_XmlAttributeDevice = "device";
		public const string s_XmlAttributeMinver = "minver";
		public const string s_XmlAttributeTargetver = "targetver";
		public const string s_XmlAttributeSourcever = "sourcever";
		public const string s_XmlAttributeLang = "lang";
		public const string s_XmlAttributeType = "type";
		public const string s_XmlAttributeName = "name";
	}
}
