/*
 * Keeps an INI-style text file as an array of lines in Data, read once by the constructor and
 * written back only by Save, so every ReadKey and WriteKey works on that in-memory copy. Reads go
 * through GetKeyValueString and writes through SetKeyValueString; both trim spaces, match section
 * and key names regardless of case, and look only in the first section whose name matches. A write
 * either rewrites the matching line in place or adds lines through InsertString, leaving other
 * lines untouched. Integers are stored as decimal text and booleans as 1 or 0, and each public
 * read or write swallows its exceptions.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;

namespace Config
{
    internal class IniFile
    {
        private string FileName;
        /// <summary>
        /// One element per file line, without line endings. InsertString and Clear replace the
        /// whole array, so a reference taken earlier goes stale after a write that adds lines.
        /// </summary>
        public string[] Data = new string[0];

        public IniFile(string FileName)
        {
            this.FileName = FileName;

            // A missing file is not created here; Data stays empty, and the first Save creates the
            // file.
            if (!File.Exists(FileName)) return;
            
            FileStream fs   =new FileStream(FileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite);
            byte[] buffer =new byte[fs.Length];
            fs.Read(buffer, 0, (int)(fs.Length));
            // Carriage returns are stripped so that both CRLF and LF files split into the same
            // lines; Save writes CRLF back. The empty piece after the last line break is no line,
            // so a load and a save leave the file as it was.
            Data=Encoding.UTF8.GetString(buffer, 0, (int)(fs.Length)).Replace("\r", "").Split('\n');
            // A zero-length file splits into a single empty string, which the length guard keeps,
            // so Data is one blank line and Save writes back one CRLF.
            if (Data.Length > 1 && Data[Data.Length - 1] == "") Array.Resize(ref Data, Data.Length - 1);
            
            fs.Close();
        }

        /// <summary>
        /// Returns the trimmed text after the first '=' of the first matching key line, or "" when
        /// the section or key is absent. For example, in "[Main]" the line "  Width = 640 " gives
        /// "640" for ("main", "WIDTH").
        /// </summary>
        private string GetKeyValueString(string SectionName, string KeyName)
        {
            int i;
            string keyValue = "";

            try
            {
                string line = "";
                string keyLine = "";
                string key = "";
                int index = -1;
                char[] trimChars = new char[] { ' ' };

                // Only spaces are trimmed, so tabs stay part of a name. A null name throws here,
                // and the catch turns that into "".
                SectionName = SectionName.TrimEnd(trimChars).TrimStart(trimChars);
                KeyName = KeyName.TrimEnd(trimChars).TrimStart(trimChars);

                for (i = 0; i < Data.Length; i++)
                {
                    line = Data[i];
                    line = line.TrimStart(trimChars).TrimEnd(trimChars);

                    if (line.Length == 0) continue;
                    if ((line[0].ToString() == "[") && (line[line.Length - 1].ToString() == "]"))
                    {
                        line = line.Substring(1, (line.Length - 2)).TrimEnd(trimChars).TrimStart(trimChars);
                        if (SectionName.ToLower() == line.ToLower())
                        {
                            // Поиск ключа
                            for (int j = (i + 1); j < (Data.Length); j++)
                            {
                                keyLine = Data[j].TrimStart(trimChars).TrimEnd(trimChars);
                                if (keyLine == "") continue;
                                // Any line starting with '[' ends the section, even one with no
                                // closing bracket.
                                if (keyLine[0].ToString() == "[") break;

                                // Only the first '=' splits the line, so "url = a=b" yields key
                                // "url" and value "a=b". Lines without '=' are skipped.
                                index = keyLine.IndexOf("=");
                                if (index == -1) continue;
                                key = keyLine.Substring(0, index);
                                key = key.TrimStart(trimChars).TrimEnd(trimChars);
                                if (key.ToLower() == KeyName.ToLower())
                                {
                                    keyValue = keyLine.Substring(index + 1, (keyLine.Length - index - 1));
                                    keyValue = keyValue.TrimStart(trimChars).TrimEnd(trimChars);
                                    break;
                                }
                            }
                            // Later sections with the same name are never searched.
                            break;
                        }
                    }
                }
            }
            catch { }

            return keyValue;
        }

        /// <summary>
        /// pos may be 0 through lines.Length, and lines.Length appends at the end. Any other pos
        /// makes ArrayList.Insert throw, and the caller's catch absorbs it.
        /// </summary>
        private void InsertString(ref string[] lines, string Value, int pos)
        {
            ArrayList list = new ArrayList(lines.Length + 1);
            foreach (string line in lines) list.Add(line);
            
            list.Insert(pos, Value);
            lines= new string[list.Count];

            for (int i = 0; i < list.Count; i++) { lines[i]= (string)list[i]; }
            list.Clear();
        }

        /// <summary>
        /// Updates the first matching key in place, else inserts it at the end of the first
        /// matching section, else appends a new section holding the key.
        /// </summary>
        private void SetKeyValueString(string SectionName, string KeyName, string Value)
        {
            try
            {
                string line = "";
                string keyLine = "";
                string key = "";
                int index = -1;
                char[] trimChars = new char[]{' '};

                SectionName = SectionName.TrimEnd(trimChars).TrimStart(trimChars);
                KeyName = KeyName.TrimEnd(trimChars).TrimStart(trimChars);
                
                // newSectionPos ends up equal to Data.Length when no section matches, because it counts every
                // line, including skipped blank ones.
                bool SectionIsFinded=false;
                int newSectionPos=0;
                for (int i = 0; i < Data.Length; i++)
                {
                    newSectionPos++;
                    line = Data[i];
                    line = line.TrimStart(trimChars).TrimEnd(trimChars);

                    if (line.Length==0) continue;
                    if ((line[0].ToString() == "[") && (line[line.Length - 1].ToString() == "]"))
                    {
                        line = line.Substring(1, (line.Length - 2)).TrimEnd(trimChars).TrimStart(trimChars);
                        if (SectionName.ToLower() == line.ToLower())
                        {
                            SectionIsFinded = true;
                            // Поиск ключа
                            bool KeyIsFinded = false;
                            // newKeyPos starts at the header index and gains one per scanned line, so it
                            // points just past the last line scanned; on hitting the next header
                            // it is moved back to that header's index.
                            int newKeyPos = i;
                            // The scan starts on the header itself so newKeyPos counts it; the j >
                            // i test keeps that header from ending the section.
                            for (int j = i; j < (Data.Length); j++)
                            {
                                newKeyPos++;
                                keyLine = Data[j].TrimStart(trimChars).TrimEnd(trimChars);
                                if (keyLine == "") continue;
                                if ((j > i) && (keyLine[0].ToString() == "[")) { newKeyPos--; break; }

                                index = keyLine.IndexOf("=");
                                if (index == -1) continue;
                                key = keyLine.Substring(0, index);
                                key = key.TrimStart(trimChars).TrimEnd(trimChars);
                                if (key.ToLower() == KeyName.ToLower())
                                {
                                    KeyIsFinded = true;
                                    // The line is rebuilt in one fixed form using the caller's
                                    // spelling, so "  WIDTH=1" written as ("x", "width", "2")
                                    // becomes "width = 2".
                                    Data[j] = KeyName + " = " + Value;
                                    return;
                                }
                            }

                            
                            if (!KeyIsFinded)
                            {
                                try
                                {
                                    // If the section ends with a blank line, the new key goes
                                    // before it so the blank line keeps separating sections. The
                                    // try guards newKeyPos of zero.
                                    if (Data[newKeyPos - 1].TrimStart(trimChars).TrimEnd(trimChars) == "") newKeyPos--;
                                }
                                catch { }

                                // Example: Data ["[A]","x = 1","","[B]"], writing A.y=2. newKeyPos
                                // reaches 4 at "[B]" and drops to 3, then to 2 because Data[2] is
                                // blank. Data becomes ["[A]","x = 1","y = 2","","[B]"].
                                InsertString(ref Data, KeyName + " = " + Value, newKeyPos);
                                return;
                            }

                            break;
                        }
                    }
                }

                // Example: Data ["[A]","x = 1",""], writing B.z=3. newSectionPos is 3, and the
                // trailing blank lowers it to 2. A separator goes in at 2, the header at 3 and the
                // key at 4, giving ["[A]","x = 1","","[B]","z = 3",""]. A loaded empty file [""]
                // gives ["[B]","z = 3",""].
                if (!SectionIsFinded)
                {
                    try
                    {
                        if (Data[newSectionPos - 1].TrimStart(trimChars).TrimEnd(trimChars) == "") newSectionPos--;
                    }
                    catch { }


                    // With existing lines, a blank separator is inserted first. With an empty
                    // file, newSectionPos becomes -1 so the header lands at index 0 and the key at index 1.
                    if (newSectionPos > 0) InsertString(ref Data, "", newSectionPos); else newSectionPos--;
                    InsertString(ref Data, "[" + SectionName + "]", (newSectionPos + 1));
                    InsertString(ref Data, KeyName + " = " + Value, (newSectionPos + 2));
                }
            }
            catch {}
        }

        /// <summary>
        /// Only the in-memory lines are dropped; a later Save truncates the file to zero bytes.
        /// </summary>
        public void Clear()
        {
            Data = new string[0];
        }

        /// <summary>
        /// FileMode.Create truncates or creates the file, and the whole of Data is written as
        /// UTF-8. Returns false instead of throwing when the file cannot be opened or written.
        /// </summary>
        public bool Save()
        {
            try
            {
                FileStream fs = new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                string text = "";
                
                // A CRLF follows every line, the last included, which matches how the constructor
                // discards the empty piece after the final line break.
                for (int i = 0; i < Data.Length; i++) text = text + Data[i] + "\r\n";
                
                byte[] buffer = Encoding.UTF8.GetBytes(text);
                fs.Write(buffer,0,buffer.Length);
                
                fs.Close();
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// A missing key gives "", which Convert.ToInt32 rejects with a FormatException. That, any
        /// non-numeric text and any out-of-range number all return DefaultValue.
        /// </summary>
        public int ReadKey(string SectionName, string KeyName, int DefaultValue)
        {
            int Value = DefaultValue;
            try
            {
                string keyText = GetKeyValueString(SectionName, KeyName);
                Value = Convert.ToInt32(keyText);
            }
            catch { }
            return Value;
        }

        /// <summary>
        /// The value must be an integer: "0" gives false, and any other integer such as "5" gives
        /// true. Text like "true" fails to parse, so DefaultValue is returned.
        /// </summary>
        public bool ReadKey(string SectionName, string KeyName, bool DefaultValue)
        {
            bool Value = DefaultValue;
            try
            {
                string keyText = GetKeyValueString(SectionName, KeyName);
                Value = Convert.ToBoolean(Convert.ToInt32(keyText));
            }
            catch { }
            return Value;
        }

        public string ReadKey(string SectionName, string KeyName, string DefaultValue)
        {
            string Value = DefaultValue;
            try
            {
                // As with the numeric overloads, a missing or empty key returns DefaultValue.
                Value = GetKeyValueString(SectionName, KeyName);
                if (Value == "") Value = DefaultValue;
            }
            catch { }
            return Value;
        }

        /// <summary>
        /// Only Data changes; nothing reaches the disk until Save.
        /// </summary>
        public void WriteKey(string SectionName, string KeyName, string Value)
        {
            try
            {
                SetKeyValueString(SectionName, KeyName, Value);
            }
            catch { }
        }

        public void WriteKey(string SectionName, string KeyName, bool Value)
        {
            try
            {
                // true is stored as "1" and false as "0", the form the bool ReadKey parses.
                SetKeyValueString(SectionName, KeyName, Convert.ToInt32(Value).ToString());
            }
            catch { }
        }

        public void WriteKey(string SectionName, string KeyName, int Value)
        {
            try
            {
                SetKeyValueString(SectionName, KeyName, Value.ToString());
            }
            catch { }
        }
    }
}
