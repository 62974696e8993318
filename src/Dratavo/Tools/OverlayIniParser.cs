/*
 * Reads INI-style text into named sections that can inherit rows from parent sections, then
 * answers lookups through that inheritance. Parse reads line by line: a bracketed header opens
 * sections and names their parents, key=value lines go to every section of the latest header, and
 * a commented-out header closes them. The lookups walk from a section through its parents
 * breadth-first, so a section's own rows beat inherited ones. The GetValue helpers convert the
 * resulting strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dratavo.Tools {
    public class OverlayIniParser {
        /// <summary>
        /// One parsed section; a header listing several names creates a separate Section for each.
        /// </summary>
        public class Section {
            public string Name;
            public bool ClassOnly;
            public HashSet<string> Parents = new HashSet<string>();
            /// <summary>
            /// Row keys ignore case, and adding a key already present here throws.
            /// </summary>
            public Dictionary<string, string> Rows = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Section names ignore case, so "[Foo]" and "[foo]" collide.
        /// </summary>
        public Dictionary<string, Section> Sections = new Dictionary<string, Section>(StringComparer.OrdinalIgnoreCase);

        public OverlayIniParser() {
            
        }

        /// <summary>
        /// Parse from a stream representing an .ini or .cfg file
        /// </summary>
        /// <param name="s">The stream to parse</param>
        public OverlayIniParser(Stream s) {
            Parse(s);
        }

        public void Parse(Stream stream) {
            // Sections receiving the next rows; empty before the first header, so leading rows are
            // dropped.
            HashSet<Section> lastSections = new HashSet<Section>();
            var sr = new StreamReader(stream, true);
            while (!sr.EndOfStream) {
                string line = sr.ReadLine();
                // Only truly empty lines are skipped; a line of spaces reaches the final throw.
                if (String.IsNullOrEmpty(line)) continue;
                
                if (line.StartsWith("[") && line.EndsWith("]")) {
                    line = line.Substring(1, line.Length - 2);
                    string parent = "Root";
                    if (line.Contains(":")) {
                        // For "[a, b : p]", line becomes "a, b" and parent "p"; text after a
                        // second colon is ignored.
                        string[] split = line.Split(new char[] {':'}, StringSplitOptions.RemoveEmptyEntries);
                        line = split[0].Trim();
                        parent = split[1].Trim();
                    }

                    string[] sections = line.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    string[] parents = parent.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    lastSections = new HashSet<Section>();

                    foreach (string sectionName in sections) {
                        string modifiedName = sectionName.Trim();

                        bool classOnly = false;
                        // "(class)" is seven characters; what follows is used without a second
                        // trim.
                        if (modifiedName.StartsWith("(class)", StringComparison.OrdinalIgnoreCase)) {
                            modifiedName = modifiedName.Substring(7);
                            classOnly = true;
                        }

                        var s = new Section() { Name = modifiedName, ClassOnly = classOnly };
                        foreach (string asParent in parents) {
                            s.Parents.Add(asParent.Trim());
                        }
                        // Throws ArgumentException if the name exists already, ignoring case, from
                        // any header parsed so far.
                        Sections.Add(modifiedName, s);
                        lastSections.Add(s);
                    }

                } else if (line.StartsWith("#") || line.StartsWith("//")) {
                    // Plain comments keep the current sections open; only a commented-out header
                    // such as "#[old]" closes them, discarding rows until the next real header.
                    if (!line.StartsWith("#[") && !line.StartsWith("//[")) continue;
                    if (!line.EndsWith("]")) continue;

                    lastSections = new HashSet<Section>();

                    // no more lines for our section
                } else if (line.Contains("=")) {
                    // With empty parts removed, "a = b = c" gives key "a" and value "b".
                    string[] split = line.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    string key = split[0].Trim();
                    string value = (split.Length >= 2 ? split[1].Trim() : "");

                    // Every section of the current header gets the row; a repeated key throws.
                    foreach (Section s in lastSections) {
                        s.Rows.Add(key, value);
                    }
                    
                } else {
                    // Any other line, such as "[a" lacking its closing bracket, aborts the parse;
                    // sections added so far remain.
                    throw new Exception("invalid ini line: " + line);
                }
            }
        }

        /// <summary>
        /// Merges a section's rows with its ancestors' rows, first value found winning. Example:
        /// [child:base] with x=1 and [base] with x=2, y=3 gives x=1, y=3. An unknown start name
        /// gives an empty result.
        /// </summary>
        public Dictionary<string, string> GetVirtualRows(string SectionName) {
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Only names found in Sections are marked visited, which stops cycles such as a:b with
            // b:a.
            HashSet<string> visited = new HashSet<string>();
            Queue<string> toCheck = new Queue<string>();
            toCheck.Enqueue(SectionName);
            
            while (toCheck.Count > 0) {
                string sectName = toCheck.Dequeue();

                if (Sections.ContainsKey(sectName)) {
                    visited.Add(sectName);
                    Section section = Sections[sectName];

                    foreach (var kvp in section.Rows) {
                        string key = kvp.Key;
                        string value = kvp.Value;

                        // Nearer sections override farther ones; among siblings, the Parents set
                        // order decides.
                        if (!values.ContainsKey(key)) {
                            values.Add(key, value);
                        }
                    }

                    foreach (string otherSectName in section.Parents) {
                        if (!visited.Contains(otherSectName)) {
                            toCheck.Enqueue(otherSectName);
                        }
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Same breadth-first order as GetVirtualRows but stops at the first section holding Key,
        /// so it returns that key's merged value, or null if no reachable section has it.
        /// </summary>
        public string ReadVirtualRow(string SectionName, string Key) {
            HashSet<string> visited = new HashSet<string>();
            Queue<string> toCheck = new Queue<string>();
            toCheck.Enqueue(SectionName);

            while (toCheck.Count > 0) {
                string sectName = toCheck.Dequeue();

                if (Sections.ContainsKey(sectName)) {
                    visited.Add(sectName);
                    Section section = Sections[sectName];

                    if (section.Rows.ContainsKey(Key)) {
                        return section.Rows[Key];
                    } else {
                        foreach (string otherSectName in section.Parents) {
                            if (!visited.Contains(otherSectName)) {
                                toCheck.Enqueue(otherSectName);
                            }
                        }
                    }
                }
            }
            return null;
        }

        public string GetValue(Dictionary<string, string> Rows, string Key) {
            if (!Rows.ContainsKey(Key)) return null;

            return Rows[Key];
        }

        /// <summary>
        /// Null gives 0; non-numeric text, including the empty value stored for "key=", throws
        /// FormatException.
        /// </summary>
        public Int32 GetValueInt(string value) {
            if (value == null) return 0;

            return Convert.ToInt32(value);
        }

        public Int32 GetValueInt(Dictionary<string, string> Rows, string Key) {
            string value = GetValue(Rows, Key);
            return GetValueInt(value);
        }

        public Boolean GetValueBool(string value) {
            if (value == null) return false;

            // Only "true" in any case counts; "1" or "yes" give false.
            return value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public Boolean GetValueBool(Dictionary<string, string> Rows, string Key) {
            string value = GetValue(Rows, Key);
            return GetValueBool(value);
        }
    }
}
