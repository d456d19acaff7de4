/*
 * Keeps string settings as key:value lines in a pref.ini file under the directory from
 * Env.getBaseDir. The constructor loads the file once into mTable. getValue reads only from
 * memory, while setValue updates the table and rewrites the whole file. Read and write errors are
 * swallowed silently.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.IO;

namespace FootageVideoConverter {
    public class Preference {
        Dictionary<string, string> mTable;
        string mPrefPath;

        public Preference() {
            mPrefPath = Env.getBaseDir() + "\\pref.ini";
            mTable = new Dictionary<string, string>();
            read();
        }

        void read() {
            try {
                string doc = File.ReadAllText(mPrefPath);
                // mTable is replaced only after a full parse, so a missing file or a duplicate
                // key, which makes Add throw, leaves the constructor's empty table.
                mTable = parsePage(doc);
            } catch (Exception) {

            }
        }

        void write() {
            try {
                string doc = generatePage(mTable);
                File.WriteAllText(mPrefPath, doc);
            } catch (Exception) {

            }
        }

        public string getValue(string key, string def) {
            string val = "";
            if (!mTable.TryGetValue(key, out val)) {
                val = def;
            }
            return val;
        }

        public void setValue(string key, string val) {
            if (mTable.ContainsKey(key)) {
                mTable[key] = val;
            } else {
                mTable.Add(key, val);
            }
            // Every call rewrites the file; a failed write is ignored, and the in-memory value
            // still changes.
            write();
        }

        static Dictionary<string, string> parsePage(string page) {
            Dictionary<string, string> table = new Dictionary<string, string>();
            string prefix = page;
            
            char[] del = new char[] { '\n' };
            string[] strs = prefix.Split(del);
            foreach (var s in strs) {
                // Splits at the first colon only, so values may contain colons; lines with no
                // colon or starting with one are skipped, and Trim drops a trailing \r from CRLF
                // files.
                int index = s.IndexOf(':');
                if (index > 0) {
                    string key = s.Substring(0, index).Trim();
                    string value = s.Substring(index + 1).Trim();
                    table.Add(key, value);
                }
            }
            return table;
        }

        static string generatePage(Dictionary<string, string> dict) {
            StringBuilder sb = new StringBuilder();
            Dictionary<string, string>.Enumerator enm = dict.GetEnumerator();
            while (enm.MoveNext()) {
                KeyValuePair<string, string> pair = enm.Current;
                // parsePage reads this back as written only if keys hold no colon and neither part
                // holds a newline.
                sb.Append(string.Format("{0}:{1}\n", pair.Key, pair.Value));
            }
            return sb.ToString();
        }
    }
}
