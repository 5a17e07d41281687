/*
 * Scans a text file for brace-wrapped alphanumeric tokens, resolves each one through
 * ScalarManager2 and VariablesManager, and writes the resolved entries as ScalarVarRec elements to
 * an XML file next to the input. It also reads such an XML file back into a dictionary.
 * ScalarVarRec holds one entry and has two constructors. One is built from a scalar string by
 * lookup and is used on the write path, where WriteXML serializes it. The other parses from an
 * XmlReader on the read path. ReadScalarRefList keys the parsed entries by the variable id that
 * FindScalarVariableId resolves from each entry's name.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using CalroVex.CommonComponents.Variables;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.General;
using System.Collections.Generic;
using System.Xml;

namespace CalroVex.CommonComponents.FormHelper
{
    public class ScalarRefHelper
    {
        #region ScalarVariableRec
        internal class ScalarVarRec
        {
            #region constants
            internal const string ElementName = "ScalarVarRec";
            internal const string NameAttr = "name";
            internal const string FldIdAttr = "FldId";
            #endregion
            #region internal members
            /// <summary>
            /// An unknown string makes Lookup return Guid.Empty, which leaves every other property
            /// unassigned, SwitchText included, and makes IsValid false. Callers check IsValid
            /// before WriteXML, because WriteSwitchText reads SwitchText.Count.
            /// </summary>
            public ScalarVarRec(string scalarString, IVariablePreferences prefs)
            {
                ScalarId = ScalarManager2.Instance.Lookup(scalarString);
                if (ScalarId != Guid.Empty)
                {
                    ScalarName = scalarString;
                    SwitchText = new List<string>();
                    ScalarDefinition def = ScalarManager2.Instance.GetScalarDefinition(ScalarId);
                    IVariableDisplay variable = VariablesManager.Instance.FindVariable(def.VariableId);
                    ScalarText = variable.GetCurrentName(prefs, null, null);
                    if (variable.IsSwitchText)
                    {
                        // The switch texts are copied in array order, so each text's position in
                        // the list becomes its index attribute when written.
                        string[] list = variable.GetSwitchText(prefs, null);
                        foreach (string txt in list)
                            SwitchText.Add(txt);
                    }
                }
            }
            /// <summary>
            /// Expects the reader to be on a ScalarVarRec start element, and advances it through
            /// the matching end element. ScalarId is never set here, so IsValid is false for these
            /// records. A missing or non-numeric FldId leaves FldId at 0. With no attributes, the
            /// reader is not advanced at all.
            /// </summary>
            public ScalarVarRec(XmlReader r)
            {
                if (r.HasAttributes)
                {
                    ScalarName = r.GetAttribute(NameAttr);
                    string val = r.GetAttribute(FldIdAttr);
                    int idx = 0;
                    if (Int32.TryParse(val, out idx))
                        FldId = idx;
                    // Remembers the latest start element so the next text node can be routed to
                    // ScalarText or FldText. Any end element resets it.
                    string parentElement = "";

                    while (r.Read())
                    {
                        if (r.NodeType == XmlNodeType.Element)
                        {
                            // handleSwitchText consumes the list up to its own end tag, so its
                            // SwitchText children never reach this loop.
                            if (r.Name == "SwitchTextList")
                                handleSwitchText(r);
                            else
                                parentElement = r.Name;
                        }
                        else if (r.NodeType == XmlNodeType.EndElement)
                        {
                            parentElement = "";
                            if (r.Name == ElementName)
                            {
                                // Stopping on the record's own end tag lets the caller's Read loop
                                // continue with the next sibling record.
                                break; // end of element
                            }
                        }
                        else if (r.NodeType == XmlNodeType.Text)
                        {
                            if (parentElement == "RefText")
                                ScalarText = r.Value;
                            else if (parentElement == "FldText")
                                FldText = r.Value;
                        }
                    }
                }
            }
            /// <summary>
            /// Collects SwitchText children into a dictionary keyed by their index attribute. A
            /// text node is stored only while an index is pending, and the pending index is cleared
            /// afterwards. A repeated index makes Dictionary.Add throw.
            /// </summary>
            private void handleSwitchText(XmlReader r)
            {
                Dictionary<int, string> dic = new Dictionary<int, string>();
                int index = -1;
                do
                {
                    if (r.NodeType == XmlNodeType.Element && r.Name == "SwitchText")
                    {
                        string val = r.GetAttribute("index");
                        if (val != null)
                            Int32.TryParse(val, out index);
                    }
                    else if (r.NodeType == XmlNodeType.Text && index != -1)
                    {
                        dic.Add(index, r.Value);
                        index = -1;
                    }
                    else if (r.NodeType == XmlNodeType.EndElement)
                    {
                        if (r.Name == "SwitchText")
                            index = -1;
                        else if (r.Name == "SwitchTextList")
                        {
                            break;
                        }
                    }
                } while (r.Read());
                // check to make sure all indexes are there
                int len = dic.Count;
                bool hasAllIndexes = true;
                // Keys must run from 0 to Count-1 with no gaps. Keys {0,1,2} pass. Keys {0,2}
                // fail, because key 1 is missing, and then SwitchText is left as it was.
                for (int idx = 0; idx < dic.Count; idx++)
                {
                    if (!dic.ContainsKey(idx))
                        hasAllIndexes = false;
                }
                if (hasAllIndexes)
                {
                    SwitchText = new List<string>(len);
                    for (int idx = 0; idx < dic.Count; idx++)
                        SwitchText.Add(dic[idx]);
                }
            }
            /// <summary>
            /// Writes the name attribute, a fixed FldId of "0", RefText, and FldText. FldText is
            /// ScalarText with "DEU" prepended, so "Speed" becomes "DEUSpeed". The explicit
            /// whitespace calls lay out the nested elements.
            /// </summary>
            public void WriteXML(XmlWriter w)
            {
                w.WriteStartElement(ElementName);
                w.WriteAttributeString(NameAttr, ScalarName);
                w.WriteAttributeString(FldIdAttr, "0");

                w.WriteWhitespace("\n\t\t");
                w.WriteStartElement("RefText");
                w.WriteValue(ScalarText);
                w.WriteEndElement();
                w.WriteWhitespace("\n\t\t");
                w.WriteStartElement("FldText");
                w.WriteValue("DEU" + ScalarText);
                w.WriteEndElement();
                WriteSwitchText(w);
                w.WriteWhitespace("\n\t");
                w.WriteEndElement();
                w.WriteWhitespace("\n\n");
            }
            /// <summary>
            /// Index attributes run 0, 1, 2… in list order, which is the contiguous sequence that
            /// handleSwitchText requires when reading them back.
            /// </summary>
            public void WriteSwitchText(XmlWriter w)
            {
                if (SwitchText.Count > 0)
                {
                    w.WriteWhitespace("\n\t\t");
                    w.WriteStartElement("SwitchTextList");
                    int index = 0;
                    foreach (string s in SwitchText)
                    {
                        w.WriteWhitespace("\n\t\t\t");
                        w.WriteStartElement("SwitchText");
                        w.WriteAttributeString("index", index.ToString());
                        w.WriteValue(s);
                        w.WriteEndElement();
                        index++;
                    }
                    w.WriteWhitespace("\n\t\t\t");
                    w.WriteEndElement();
                }
            }
            /// <summary>
            /// True only when the string constructor's lookup found the scalar.
            /// </summary>
            public bool IsValid
            {
                get
                {
                    return ScalarId != Guid.Empty;
                }
            }
            public Guid ScalarId { get; set; }
            public string ScalarName { get; set; }
            public string ScalarText { get; set; }
            public string FldText { get; set; }
            public int FldId { get; set; }
            public List<string> SwitchText { get; private set; }
            #endregion
        }
        #endregion
        #region members
        string fileNameIn;
        #endregion
        #region ctor
        public ScalarRefHelper(string fileName)
        {
            fileNameIn = fileName;
        }
        #endregion
        #region publics
        /// <summary>
        /// Regex.Match returns only the first token on each line, so "a {Temp1} b {Temp2}" yields
        /// just "Temp1". The braces are stripped, duplicates are dropped, and the list is sorted
        /// with the default string comparer. The XML is written to the same path with an .xml
        /// extension. If the input file does not exist, nothing is written.
        /// </summary>
        public static void BuildScalarRefList(string fileName, IVariablePreferences varPrefs)
        {
            #region Build List of Scalar Strings
            List<string> scalarStrings = new List<string>();

            if (File.Exists(fileName))
            {
                using (StreamReader reader = new StreamReader(fileName))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Each {1} requires exactly one brace, and the body allows only ASCII
                        // letters and digits, so "{Temp_1}" does not match.
                        Match match = Regex.Match(line, @"({){1}[A-Za-z0-9]+(}){1}", RegexOptions.Compiled);
                        if (!match.Success)
                            continue;

                        string val = match.Value.Replace("{", "").Replace("}", "");
                        if (!scalarStrings.Contains(val))
                            scalarStrings.Add(val);
                    }
                }
                scalarStrings.Sort();
                XmlWriterSettings settings = new XmlWriterSettings()
                {
                    Indent = true,
                    IndentChars = "\t",
                    NewLineOnAttributes = true
                };
                // "forms/main.txt" becomes "forms/main.xml".
                string xmlFile = Path.ChangeExtension(fileName, "xml");
                using (XmlWriter w = XmlWriter.Create(xmlFile, settings))
                {
                    w.WriteStartDocument();
                    w.WriteStartElement("ScalarVarRecSet");
                    w.WriteWhitespace("\n\t");

                    foreach (string s in scalarStrings)
                    {
                        // Tokens that ScalarManager2 cannot resolve produce invalid records, which
                        // are left out of the output.
                        ScalarVarRec rec = new ScalarVarRec(s, varPrefs);
                        if (rec.IsValid)
                            rec.WriteXML(w);
                    }
                    w.WriteEndElement();
                    w.WriteEndDocument();
                }
            }

            #endregion
        }

        /// <summary>
        /// Returns an empty dictionary when the file is missing. Entries are assigned through the
        /// indexer, so a later record replaces an earlier one with the same key. Names that do not
        /// resolve all share the key Guid.Empty.
        /// </summary>
        internal static Dictionary<Guid, ScalarVarRec> ReadScalarRefList(string fileName)
        {
            Dictionary<Guid, ScalarVarRec> rtnList = new Dictionary<Guid, ScalarVarRec>();
            if (File.Exists(fileName))
            {
                using (TextReader reader = new StreamReader(fileName))
                {
                    XmlReader r = XmlReader.Create(reader);
                    while (r.Read())
                    {
                        if (r.NodeType == XmlNodeType.Element
                            && r.Name == ScalarVarRec.ElementName)
                        {
                            ScalarVarRec rec = new ScalarVarRec(r);
                            {
                                Guid id = FindScalarVariableId(rec.ScalarName);
                                rtnList[id] = rec;
                            }
                        }
                    }
                }
            }
            return rtnList;
        }

        /// <summary>
        /// Returns the VariableId of the scalar's definition rather than the scalar id itself, or
        /// Guid.Empty when the string is unknown.
        /// </summary>
        internal static Guid FindScalarVariableId(string scalarString)
        {
            Guid scalarID = ScalarManager2.Instance.Lookup(scalarString);
            if (scalarID != Guid.Empty)
            {
                {
                    ScalarDefinition sd = ScalarManager2.Instance.GetScalarDefinition(scalarID);
                    return sd.VariableId;
                }
            }
            return Guid.Empty;
        }
        #endregion
    }
}
