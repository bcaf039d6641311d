/*
 * Writes a plain-text report that compares two exported parameter documents. Execute turns both
 * XML documents into name-keyed parameter maps and stores them in fields. It then calls the
 * section writers in a fixed order: names found in only one file, SymbolClass/TypeSpec pairs for
 * each file, and value differences. Every writer appends to one shared StringBuilder. The finished
 * text is saved next to the given path.
 */
namespace Siemens.MC.Drives.Edd.ChangeDevice
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.IO;
    using System.Diagnostics;

    class Compare
    {
        /// <summary>
        /// Display names used only in the section headings of the report; Execute sets them before
        /// any section is written.
        /// </summary>
        string fileName1;
        string fileName2;
        /// <summary>
        /// Parameter maps of the source and target document, keyed by the name printed as
        /// "Parameter Name". Every private method reads them, so they hold valid data only after
        /// Execute has filled them.
        /// </summary>
        Dictionary<string, ExportParam> parameters1;
        Dictionary<string, ExportParam> parameters2;

        /// <summary>
        /// Report buffer shared by all section writers. Each writer appends in turn, so the call
        /// order in Execute is the order of sections in the file.
        /// </summary>
        StringBuilder sb;

        internal Compare()
        {
            sb = new StringBuilder();
        }

        /// <summary>
        /// Method for Comparing the Parameter between Exported Files and New Firmware Version
        /// </summary>
        internal void Execute(XmlDocument sourceXmlFile, XmlDocument targetXmlFile, string filePath, string filename1, string filename2)
        {
            // Clearing first stops a reused instance from carrying the previous report into the
            // new file.
            sb.Clear();
            ExportParamComposite getParam = new ExportParamComposite();
            
            try
            {
                parameters1 = getParam.Composite(sourceXmlFile);
                parameters2 = getParam.Composite(targetXmlFile);

                fileName1 = filename1;
                fileName2 = filename2;

                CompareSymbolNames();
                CollectClassAndTypePairs(parameters1, fileName1);
                CollectClassAndTypePairs(parameters2, fileName2);
                CollectParameterDifferences();

                // With filePath "C:\out", filename1 "A" and filename2 "B", the report goes to
                // "C:\out\A_B.txt"; an existing file of that name is overwritten.
                File.WriteAllText(filePath + "\\" + filename1 + "_" + filename2 + ".txt", sb.ToString());
            }
            catch (FormatException ex)
            {
                // Only FormatException is caught, and in that case no report file is written. Any
                // other exception passes to the caller.
                Trace.WriteLine("[SDR][ERROR] Compare.Execute: Error occurred while formatting the value. Message: " + ex.Message);
            }
            finally
            {
                if (getParam != null)
                {
                    getParam = null;
                }
            }
           
        }

        void CompareSymbolNames()
        {
            sb.AppendLine("################################################");
            sb.AppendLine("         Parameters which are only in"           );
            sb.AppendLine($"         File: {fileName1}");
            sb.AppendLine("################################################");

            // Names are matched exactly by dictionary key, so the two loops give the names unique
            // to each side; a name present in both files appears in neither list.
            foreach (var kv in parameters1.Where(x => !parameters2.ContainsKey(x.Key)))
            {
                sb.AppendLine($"Parameter Name: {kv.Key}");
            }

            sb.AppendLine("################################################");
            sb.AppendLine("         Parameters which are only in"           );
            sb.AppendLine($"         File: {fileName2}");
            sb.AppendLine("################################################");

            foreach (var kv in parameters2.Where(x => !parameters1.ContainsKey(x.Key)))
            {
                sb.AppendLine($"Parameter Name: {kv.Key}");
            }
        }

        void CollectClassAndTypePairs(Dictionary<string, ExportParam> parameters, string fileName)
        {
            sb.AppendLine("################################################");
            sb.AppendLine("         SYMBOLCLASS, TYPESPEC pairs for SIMPLE parameters");
            sb.AppendLine($"         File: {fileName}");
            sb.AppendLine("################################################");

            // A KeyValuePair of two strings compares by content, so each distinct (SymbolClass,
            // TypeSpec) pair is printed once per section, in first-seen order.
            HashSet<KeyValuePair<string, string>> pairs = new HashSet<KeyValuePair<string,string>>();

            foreach (KeyValuePair<string, ExportParam> kv in parameters)
            {
                // The simple section takes leaf parameters themselves and, for compound ones, the
                // pairs of their children instead of their own.
                if (kv.Value.Childs.Count <= 0)
                {
                    if (pairs.Add(new KeyValuePair<string, string>(kv.Value.SymbolClass, kv.Value.TypeSpec)))
                        sb.AppendLine($"Parameter SymbolClass:{kv.Value.SymbolClass}, TypeSpec:{kv.Value.TypeSpec}");
                }
                else
                {
                    foreach (var kvChild in kv.Value.Childs)
                    {
                        if (pairs.Add(new KeyValuePair<string, string>(kvChild.Value.SymbolClass, kvChild.Value.TypeSpec)))
                            sb.AppendLine($"Parameter SymbolClass:{kvChild.Value.SymbolClass}, TypeSpec:{kvChild.Value.TypeSpec}");
                    }
                }
            }

            sb.AppendLine("################################################");
            sb.AppendLine("         SYMBOLCLASS, TYPESPEC pairs for COMPOUND parameters");
            sb.AppendLine($"         File: {fileName}");
            sb.AppendLine("################################################");

            // Cleared so that a pair already printed for simple parameters can still be listed for
            // compound ones.
            pairs.Clear();

            foreach (KeyValuePair<string, ExportParam> kv in parameters)
            {
                if (kv.Value.Childs.Count > 0)
                {
                    if (pairs.Add(new KeyValuePair<string, string>(kv.Value.SymbolClass, kv.Value.TypeSpec)))
                        sb.AppendLine($"Parameter SymbolClass:{kv.Value.SymbolClass}, TypeSpec:{kv.Value.TypeSpec}");
                }
            }
        }

        void CollectParameterDifferences()
        {
            sb.AppendLine("################################################");
            sb.AppendLine("         PARAMETER DIFFERENCES");
            sb.AppendLine("################################################");

            sb.AppendLine("################################################");
            sb.AppendLine("         Parameter values");
            sb.AppendLine($"         File: {fileName1}");
            sb.AppendLine("################################################");

            HashSet<KeyValuePair<string, ExportParam>> kvSet = new HashSet<KeyValuePair<string, ExportParam>>();

            foreach (var kv in parameters1)
            {
                // Only names present in both maps are compared, and ExportParam.Equals decides
                // whether they differ. Each differing entry is printed with its own ToString text.
                if (parameters2.ContainsKey(kv.Key) && !parameters2[kv.Key].Equals(kv.Value))
                {
                    if (kvSet.Add(kv))
                        sb.AppendLine($"{kv.Value.ToString()}");
                }
            }

            kvSet.Clear();

            sb.AppendLine("################################################");
            sb.AppendLine("         Parameter values");
            sb.AppendLine($"         File: {fileName2}");
            sb.AppendLine("################################################");

            // The same test mirrored, so each differing name appears once in each file's block,
            // with that file's value.
            foreach (var kv in parameters2)
            {
                if (parameters1.ContainsKey(kv.Key) && !parameters1[kv.Key].Equals(kv.Value))
                {
                    if (kvSet.Add(kv))
                        sb.AppendLine($"{kv.Value.ToString()}");
                }
            }
        }

    }
}
