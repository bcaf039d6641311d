/*
 * Holds one exported parameter as strings (name, value, type name, symbol class, type spec), with
 * child parameters keyed by name for array entries. Equals and the hash look only at name, value
 * and children, while isDeepEqual also compares type name, symbol class and type spec. Child
 * values are compared after GetValueFormatForTest strips a trailing ".0", so "5.0" and "5" match.
 * The class serves both as the item and as its own IEqualityComparer.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Siemens.MC.Drives.Edd.ChangeDevice
{
    class ExportParam : System.IEquatable<ExportParam>, IEqualityComparer<ExportParam>
    {
        private string m_Name;
        private string m_TypeName;
        private string m_Value;
        private string m_SymbolClass;
        private string m_TypeSpec;
        private Dictionary<string, ExportParam> m_Childs;
        public string SymbolClass { get { return m_SymbolClass; } set { m_SymbolClass = value; } }
        public string TypeSpec { get { return m_TypeSpec; } set { m_TypeSpec = value; } }
        public string Name { get { return m_Name; } set { m_Name = value; } }
        public string TypeName { get { return m_TypeName; } set { m_TypeName = value; } }
        public string Value { get { return m_Value; } set { m_Value = value; } }

        public Dictionary<string, ExportParam> Childs { get { return m_Childs; } set { m_Childs = value; } }
        /// <summary>
        /// value and typeName default to empty strings and Childs starts empty.
        /// </summary>
        public ExportParam(string name, string symbolClass, string typeSpec, string value = "", string typeName = "")
        {
            m_Name = name;
            m_Value = value;
            m_TypeName = typeName;
            m_SymbolClass = symbolClass;
            m_TypeSpec = typeSpec;
            m_Childs = new Dictionary<string, ExportParam>();
        }
        /// <summary>
        /// Check is parameter simple or compound
        /// </summary>
        /// <returns>true if Childs contain other parameters</returns>
        public bool IsCompound()
        {
            // The result depends only on the symbol class, not on Childs: DDC_ARRAY is compound,
            // DDC_VARIABLE and DDC_FUNCTION_INPUT are simple, and any other class is traced and
            // treated as simple.
            if (m_SymbolClass.Equals("DDC_VARIABLE"))
            {
                return false;
            }
            if (m_SymbolClass.Equals("DDC_FUNCTION_INPUT"))
            {
                return false;
            }
            if (m_SymbolClass.Equals("DDC_ARRAY"))//a[0],..
            {
                return true;
            }
            Trace.TraceInformation("Its not defined by us is it simple parameter or not");
            return false;
        }
        /// <summary>
        /// Children are still compared only by name and normalized value, not by their own type
        /// fields or grandchildren.
        /// </summary>
        public bool isDeepEqual(ExportParam other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            if (m_Name.Equals(other.Name)
                && m_Value.Equals(other.Value)
                && m_TypeName.Equals(other.TypeName)
                && m_SymbolClass.Equals(other.SymbolClass)
                && m_TypeSpec.Equals(other.TypeSpec)
                && HasSameChildren(other.Childs))
                return true;
            return false;
        }

        /// <summary>
        /// Compares name, value and children of the parameters
        /// </summary>
        public bool Equals(ExportParam other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // The top-level value is compared exactly, while child values are normalized, so "5.0"
            // and "5" differ here but not as children.
            if (m_Name.Equals(other.Name)
                && m_Value.Equals(other.Value)
                && HasSameChildren(other.Childs))
                return true;
            return false;
        }

        /// <summary>
        /// Summary for compare other array
        /// </summary>
        /// <param name="other">Compare with array</param>
        /// <returns>true if all children have the same names and values</returns>
        public bool HasSameChildren(Dictionary<string, ExportParam> other)
        {
            bool ret = true;
            // With equal counts and every key of this parameter present in other, both share the
            // same key set; grandchildren are not compared.
            if (m_Childs.Count != other.Count)
            {
                return false;
            }
            foreach (var child in m_Childs)
            {
                if (!other.ContainsKey(child.Key))
                {
                    return false;
                }
                if (!child.Value.Name.Equals(other[child.Key].Name) ||
                    !GetValueFormatForTest(child.Value.Value).Equals(GetValueFormatForTest(other[child.Key].Value)))
                {
                    return false;
                }
            }
            return ret;
        }
        /// <summary>
        /// Removes a trailing ".0" from a value, so that double values
        /// compare equal to their integer representation.
        /// </summary>
        public string GetValueFormatForTest(string paramValue)
        {
            //value is DOUbLE , don't show this to the user.
            if (paramValue.EndsWith(".0", true, System.Globalization.CultureInfo.CurrentCulture))
            {
                // The cut is at the last ".0" found: "12.0" becomes "12" and "1.00" becomes "1",
                // while "3.5" is returned unchanged.
                return paramValue.Substring(0, paramValue.LastIndexOf(".0"));
            }
            return paramValue;
        }
        /// <summary>
        /// Name (null counted as 0) and value hashes are XORed; children are left out, so
        /// parameters that Equals accepts always share a hash.
        /// </summary>
        public int GetHashCode(ExportParam param)
        {
            if (param == null)
                return 0;
            int hashv1 = param.Name == null ? 0 : param.Name.GetHashCode();
            int hashv2 = param.Value.GetHashCode();
            return hashv1 ^ hashv2;
        }
        public override int GetHashCode()
        {
            int hashv1 = Name == null ? 0 : Name.GetHashCode();
            int hashv2 = Value.GetHashCode();
            return hashv1 ^ hashv2;
        }
        /// <summary>
        /// Same reference or both null is equal, one null is not; otherwise the instance Equals
        /// decides.
        /// </summary>
        public bool Equals(ExportParam x, ExportParam y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return x.Equals(y);
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Each child gets its own line; grandchildren appear only as a count.
            if (Childs.Count > 0)
            {
                sb.AppendLine(string.Format("Compound parameter:{0}", Name));
                foreach (var child in Childs)
                {
                    sb.AppendLine(
                    string.Format(
                    "       Name:{0}, Value:{1}, TypeName:{2}, " +
                    "SymbolClass:{3}, TypeSpec:{4}, ChildCount:{5}",
                    child.Value.Name, child.Value.Value,
                    child.Value.TypeName, child.Value.SymbolClass,
                    child.Value.TypeSpec, child.Value.Childs.Count));
                }
                return sb.ToString();
            }
            return string.Format(
                "Name:{0}, Value:{1}, TypeName:{2}, " +
                "SymbolClass:{3}, TypeSpec:{4}, ChildCount:{5}",
                m_Name, m_Value,
                m_TypeName, m_SymbolClass,
                m_TypeSpec, Childs.Count);
        }
    }
}
